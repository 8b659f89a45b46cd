/*
 * Collects the account details in three text boxes, laid out with frmSend's shared placement
 * helpers, and on OK passes them as one list to CDIRegistry.writeAccountInfo; the buttons'
 * DialogResult closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PDFCourier
{
    /// <summary>
    /// Asks for the PDF Courier account: the email, the account number and the password. OK stores
    /// them; Cancel stores nothing, and the send is cancelled.
    /// </summary>
    sealed class frmSignUp : Form
    {
        private TextBox txtEmail = new TextBox();
        private TextBox txtAccountNumber = new TextBox();
        private TextBox txtPassword = new TextBox();

        public frmSignUp()
        {
            this.Text = "PDF Courier account";
            frmSend.AddControl(this, new Label(), "lblEmail", "Email", 10);
            // Each text box sits 24 below its label, and each label/box pair sits 54 below the
            // previous pair.
            frmSend.AddControl(this, txtEmail, "txtEmail", "", 34);
            frmSend.AddControl(this, new Label(), "lblAccountNumber", "Account number", 64);
            frmSend.AddControl(this, txtAccountNumber, "txtAccountNumber", "", 88);
            frmSend.AddControl(this, new Label(), "lblPassword", "Password", 118);
            frmSend.AddControl(this, txtPassword, "txtPassword", "", 142);
            txtPassword.PasswordChar = '*';
            // AddButtons returns the OK button only, so only OK writes; the dialog's client height
            // becomes 180 + 40 = 220.
            frmSend.AddButtons(this, 180).Click += new EventHandler(this.btnOK_Click);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The values go in by position: email, account number, then password.
            List<String> info = new List<string>();
            info.Add(txtEmail.Text);
            info.Add(txtAccountNumber.Text);
            info.Add(txtPassword.Text);
            new CDIRegistry().writeAccountInfo(info);
        }
    }
}
