/*
 * Tests three parts of the courier: parsing attachment headers into name#data pairs, prefixing a
 * notice to mail bodies, and sending a follow-up by SMTP. The first test works on a plain header
 * string. The second creates real Outlook mail items through COM. The third compares the maildir's
 * file listing before and after each send.
 */
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace PDFCourier.Tests
{
    /// <summary>The parts that need no start.</summary>
    public class PartsTests
    {
        [Fact]
        public void GetFileLocationsPairsEachNameWithItsOtherHeader()
        {
            // ATT1 lists name before data and ATT2 data before name. ATT3's name is folded onto a
            // continuation line. ATT4 has no data and ATT5 no name, so three pairs and a count of
            // 3 are expected.
            string header = "Received: from relay\r\n"
                + "X-PDFC-ATT1_NAME: a.pdf\r\nX-PDFC-ATT1_DATA: c.dat\r\n"
                + "X-PDFC-ATT2_DATA: d.dat\r\nX-PDFC-ATT2_NAME: b.pdf\r\n"
                + "X-PDFC-ATT3_NAME:\r\n e.pdf\r\nX-PDFC-ATT3_DATA: f.dat\r\n"
                + "X-PDFC-ATT4_NAME: g.pdf\r\nX-PDFC-ATT5_DATA: h.dat\r\n";
            int count;
            Assert.Equal(new[] { "a.pdf#c.dat", "b.pdf#d.dat", "e.pdf#f.dat" }, new CDIParseText().getFileLocations(header, out count));
            Assert.Equal(3, count);
        }

        [Fact]
        public void AddTextPrefixesTheHtmlOrThePlainBody()
        {
            // Constructing the COM Application object needs Outlook installed on the test machine.
            var app = new Microsoft.Office.Interop.Outlook.Application();
            MailItem html = (MailItem)app.CreateItem(OlItemType.olMailItem);
            html.BodyFormat = OlBodyFormat.olFormatHTML;
            html.HTMLBody = "<p>hi</p>";
            MailItem plain = (MailItem)app.CreateItem(OlItemType.olMailItem);
            plain.Body = "hi";
            // Each mail gets its own CDISendEmail, and the asserts then check both items.
            foreach (MailItem mail in new[] { html, plain })
            {
                CDISendEmail send = new CDISendEmail();
                send.Mail = mail;
                send.addText();
            }
            Assert.StartsWith("<font size='2' color='blue'><b>This email was sent by Cyritra PDFCourier", html.HTMLBody);
            Assert.EndsWith("<hr width='75%'><br><p>hi</p>", html.HTMLBody);
            Assert.Equal("This email was sent by Cyritra PDFCourier\n\nhi", plain.Body);
        }

        /// <summary>The README's test command serves smtp.mailhost.example into this maildir.</summary>
        [Fact]
        public void SmtpDeliversTheFollowUpWithItsFileAndNothingWithoutIt()
        {
            string maildir = "/tmp/pdfcourier-mail/new";
            string[] before = Directory.GetFiles(maildir);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "trial log");

            CDISmtp smtp = new CDISmtp();
            // A file that does not exist must yield no message, so the maildir listing must stay
            // exactly as before.
            smtp.MsgFileLocation = file + ".missing";
            smtp.sendEmail();
            Assert.Equal(before, Directory.GetFiles(maildir));

            smtp.MsgFileLocation = file;
            smtp.sendEmail();
            // Except drops the files that were already there, and Single requires exactly one new
            // message from the second send.
            string message = File.ReadAllText(Assert.Single(Directory.GetFiles(maildir).Except(before)));
            Assert.Contains("X-MailFrom: trial@mailhost.example", message);
            Assert.Contains("X-RcptTo: followup@mailhost.example", message);
            Assert.Contains("Subject: Cyritra PDF Trial Follow-up", message);
            Assert.Contains(Path.GetFileName(file), message);
        }
    }
}
