using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PDFCourier
{
    /// <summary>
    /// Asks, before a mail with a file attachment goes out, whether to send it through PDF Courier.
    /// OK stores the attachment preferences that sendCurrentEmails reads next and sends it through
    /// PDF Courier; Cancel sends it as it is.
    /// </summary>
    sealed class frmSend : Form
    {
        private CheckBox chkTracking = new CheckBox();
        private CheckBox chkFormat = new CheckBox();
        private CheckBox chkEmbedOriginals = new CheckBox();
        private CheckBox chkSentBox = new CheckBox();

        public frmSend()
        {
            this.Text = "Send through PDF Courier?";
            AddControl(this, chkTracking, "chkTracking", "Tracking", 10);
            AddControl(this, chkFormat, "chkFormat", "Print the attachments", 40);
            AddControl(this, chkEmbedOriginals, "chkEmbedOriginals", "Embed the original attachments", 70);
            AddControl(this, chkSentBox, "chkSentBox", "Keep the sent copy in \"SentBox for PDF Courier\"", 100);
            AddButtons(this, 140).Click += new EventHandler(this.btnOK_Click);
        }

        /// <summary>
        /// Places a control with its text at the given height, the width of the dialog.
        /// </summary>
        internal static void AddControl(Form form, Control control, string name, string text, int top)
        {
            control.Name = name;
            control.Text = text;
            control.SetBounds(10, top, 360, 24);
            form.Controls.Add(control);
        }

        /// <summary>
        /// Adds the OK and Cancel buttons at the given height and sizes the dialog to them.
        /// </summary>
        /// <returns>
        /// The OK button.
        /// </returns>
        internal static Button AddButtons(Form form, int top)
        {
            Button btnOK = new Button();
            btnOK.DialogResult = DialogResult.OK;
            AddControl(form, btnOK, "btnOK", "OK", top);
            Button btnCancel = new Button();
            btnCancel.DialogResult = DialogResult.Cancel;
            AddControl(form, btnCancel, "btnCancel", "Cancel", top);
            btnOK.SetBounds(200, top, 80, 28);
            btnCancel.SetBounds(290, top, 80, 28);
            form.AcceptButton = btnOK;
            form.CancelButton = btnCancel;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ClientSize = new System.Drawing.Size(380, top + 40);
            return btnOK;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            List<String> info = new List<string>();
            info.Add(chkTracking.Checked ? "1" : "0");
            info.Add(chkFormat.Checked ? "1" : "0");
            info.Add(chkEmbedOriginals.Checked ? "1" : "0");
            // 0 keeps the sent copy in "SentBox for PDF Courier", 1 leaves it in Sent Items.
            info.Add(chkSentBox.Checked ? "0" : "1");
            new CDIRegistry().writeAttachmentsInfo(info);
        }
    }
}
