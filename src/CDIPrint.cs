using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using Microsoft.Office.Interop.Outlook;

namespace PDFCourier
{
    /// <summary>
    /// Prints a mail's attachments on the default printer, one document for each, named after its
    /// file.
    /// </summary>
    class CDIPrint
    {
        /// <summary>
        /// With embedOriginals 1 the attachments stay in the mail; with 0 each printed one is removed.
        /// </summary>
        public void PrintEmailAttachment(MailItem oItem, int embedOriginals)
        {
            // Counting down keeps the indexes still to visit from shifting when one is removed.
            for (int i = oItem.Attachments.Count; i >= 1; i--)
            {
                Attachment attach = oItem.Attachments[i];
                string file = Path.GetTempFileName();
                attach.SaveAsFile(file);

                using (PrintDocument document = new PrintDocument())
                {
                    document.DocumentName = attach.FileName;
                    document.PrintPage += delegate(object sender, PrintPageEventArgs e) { drawFile(file, e); };
                    document.Print();
                }
                File.Delete(file);

                if (embedOriginals == 0)
                {
                    oItem.Attachments.Remove(i);
                }
            }
        }

        /// <summary>
        /// Draws an image as an image, and any other file as its text.
        /// </summary>
        private void drawFile(string file, PrintPageEventArgs e)
        {
            Image image;
            try
            {
                image = Image.FromFile(file);
            }
            catch (System.Exception)
            {
                using (Font font = new Font(FontFamily.GenericMonospace, 10))
                {
                    e.Graphics.DrawString(File.ReadAllText(file), font, Brushes.Black, e.MarginBounds);
                }
                return;
            }
            using (image)
            {
                e.Graphics.DrawImage(image, e.MarginBounds);
            }
        }
    }
}
