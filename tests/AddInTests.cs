/*
 * Runs the add-in end to end through the Outlook object model. Each test gets a new application,
 * deletes the add-in's registry key and raises Startup, in that order. A Windows Forms timer
 * answers whatever dialog a send opens by filling its controls and clicking a named button. The
 * tests then check what was transmitted, which folder holds the sent copy, its recipients and
 * subject, and what the registry holds. Parallel runs are disabled because every test shares the
 * registry key, the process-wide named property list and the folder that printing writes into.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFCourier.Tests
{
    /// <summary>
    /// The add-in started as the example starts it, on a new mailbox with no settings stored.
    /// </summary>
    public class AddInTests
    {
        /// <summary>
        /// This suffix is expected on a sent copy's subject after the mail has gone through the
        /// service.
        /// </summary>
        private const string SUFFIX = " - Sent by Cyritra PDF Courier";
        private readonly ThisApplication app = new ThisApplication();
        private readonly MAPIFolder root;
        /// <summary>
        /// Each entry is a Type digit, a space and an address. Mail splits these entries to build
        /// recipients, and Recipients formats them the same way, so sorted results compare directly
        /// with this array.
        /// </summary>
        private readonly string[] original = { "1 ann@x.example", "2 bob@x.example", "3 cy@x.example" };

        public AddInTests()
        {
            // Passing false makes a missing key no error. Every test starts with no account and no
            // preferences stored, and that decides whether the sign-up dialog appears.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Cyritra Technologies", false);
            app.RaiseStartup();
            root = (MAPIFolder)app.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
        }

        /// <summary>
        /// Every matching top-level folder is returned, so a folder made twice shows up as a count
        /// of two.
        /// </summary>
        private List<MAPIFolder> Folders(string name)
        {
            var found = new List<MAPIFolder>();
            for (int i = 1; i <= root.Folders.Count; i++)
            {
                if (root.Folders[i].Name == name)
                {
                    found.Add(root.Folders[i]);
                }
            }
            return found;
        }

        /// <summary>A mail to ann (To), bob (CC) and cy (BCC) with the given files attached.</summary>
        private MailItem Mail(params string[] files)
        {
            MailItem mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
            foreach (string recipient in original)
            {
                // Subtracting '0' turns the digit into the Type, so an entry starting "2 " becomes
                // a CC recipient.
                mail.Recipients.Add(recipient.Substring(2)).Type = recipient[0] - '0';
            }
            mail.Subject = "Report";
            // With no files given, DefaultIfEmpty attaches one empty temporary file, so every mail
            // has a file attachment and the send dialog opens.
            foreach (string file in files.DefaultIfEmpty(Path.GetTempFileName()))
            {
                mail.Attachments.Add(file);
            }
            return mail;
        }

        private static string[] Recipients(MailItem mail)
        {
            // Sorting makes the comparison independent of the order in which the add-in restores
            // recipients.
            return mail.Recipients.Cast<Recipient>().Select(r => r.Type + " " + r.Address).OrderBy(r => r).ToArray();
        }

        private static void StoreAccount()
        {
            new CDIRegistry().writeAccountInfo(new List<string> { "me@x.example", "A-1001", "pw" });
        }

        /// <summary>
        /// Sends the mail while a timer answers each dialog that opens: the controls named in set that
        /// it holds are filled (a checkbox checked, a text box given the text after '='), then the
        /// button named for its kind is pressed.
        /// </summary>
        private void Send(MailItem mail, string sendButton, string signUpButton, params string[] set)
        {
            using (var timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // Until a dialog is visible the tick does nothing and waits for the next one.
                    // Once it is, its controls are filled, then the send dialog gets sendButton
                    // and any other dialog gets signUpButton; null is passed only where that
                    // dialog is not expected.
                    Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                    {
                        return;
                    }
                    foreach (string value in set)
                    {
                        // Text before '=' is the control name. Names with no control on this form
                        // are skipped, so one list can serve both dialogs, and a checkbox is
                        // checked whatever follows it.
                        Control control = form.Controls[value.Split('=')[0]];
                        if (control is CheckBox)
                        {
                            ((CheckBox)control).Checked = true;
                        }
                        else if (control != null)
                        {
                            control.Text = value.Split('=')[1];
                        }
                    }
                    ((Button)form.Controls[form is frmSend ? sendButton : signUpButton]).PerformClick();
                };
                // The timer is already running before Send, because Send does not return while a
                // dialog waits for an answer.
                timer.Start();
                mail.Send();
            }
        }

        [Fact]
        public void StartupMakesBothFoldersBesideInboxOnce()
        {
            // Startup already ran in the constructor, so this second call checks that the folders
            // are not made again.
            app.RaiseStartup();
            Assert.Single(Folders("Inbox for PDF Courier"));
            Assert.Single(Folders("SentBox for PDF Courier"));
        }

        [Fact]
        public void FirstSendSignsUpAndGoesToTheServiceAlone()
        {
            MailItem mail = Mail();
            // With no account stored, the sign-up dialog follows the send dialog and its text
            // boxes are filled from the list. Checking chkSentBox keeps the copy in the add-in's
            // sent folder.
            Send(mail, "btnOK", "btnOK", "chkSentBox", "txtEmail=me@x.example", "txtAccountNumber=A-1001", "txtPassword=pw");

            Assert.Equal(new[] { "me@x.example", "A-1001", "pw" }, new CDIRegistry().readAccountInfo());
            // The stored password must differ from the plain text, yet readAccountInfo still
            // returns it as it was entered.
            Assert.NotEqual("pw", Registry.CurrentUser.OpenSubKey(@"Software\Cyritra Technologies\Cyritra PDFCourier\Account").GetValue("Password"));
            Transmission sent = Assert.Single(app.Transmitted);
            // The message goes to the relay alone. Each original recipient travels in a header
            // named by its position and Type, so the second recipient, a CC, gives _2_2, beside
            // the sender and account headers.
            Assert.Equal(new[] { "relay@mailhost.example" }, sent.Recipients);
            Assert.Equal(new Dictionary<string, string>
            {
                { "X-PDFCourierRecipient_1_1", "ann@x.example" },
                { "X-PDFCourierRecipient_2_2", "bob@x.example" },
                { "X-PDFCourierRecipient_3_3", "cy@x.example" },
                { "x-pdfcourierfrom", "me@x.example" },
                { "x-pdfcourieracc", "A-1001" },
            }, sent.Headers);
            // The sent copy, kept in "SentBox for PDF Courier", gets the original recipients back.
            Assert.Same(Folders("SentBox for PDF Courier")[0], mail.Parent);
            Assert.Equal(original, Recipients(mail));
            Assert.Equal("Report" + SUFFIX, mail.Subject);
        }

        [Fact]
        public void ChosenPreferencesAreReadAndTheCopyInSentItemsIsRestored()
        {
            StoreAccount();
            MailItem mail = Mail();
            // Tracking and embed-originals are checked and chkSentBox is not, so the stored list
            // is 1,0,1,1. The last value is inverted, and 1 means the copy stays in Sent Items.
            Send(mail, "btnOK", null, "chkTracking", "chkEmbedOriginals");

            Assert.Equal(new[] { "1", "0", "1", "1" }, new CDIRegistry().readAttachmentsInfo());
            Assert.Equal("Sent Items", ((MAPIFolder)mail.Parent).Name);
            Assert.Equal(original, Recipients(mail));
            Assert.Equal("Report" + SUFFIX, mail.Subject);
        }

        [Fact]
        public void CancelOnSendSendsUnchangedAndCancelOnSignUpCancels()
        {
            MailItem mail = Mail();
            // Cancel on the send dialog sends the mail as it is: to its own recipients, with no
            // headers and no subject suffix.
            Send(mail, "btnCancel", null);
            Transmission sent = Assert.Single(app.Transmitted);
            Assert.Equal(new[] { "ann@x.example", "bob@x.example", "cy@x.example" }, sent.Recipients);
            Assert.Empty(sent.Headers);
            Assert.Equal("Sent Items", ((MAPIFolder)mail.Parent).Name);
            Assert.Equal("Report", mail.Subject);

            MailItem cancelled = Mail();
            // OK on the send dialog followed by Cancel on sign-up cancels the whole send. Nothing
            // more is transmitted, the mail is never filed and no account is stored.
            Send(cancelled, "btnOK", "btnCancel");
            Assert.Single(app.Transmitted);
            Assert.Null(cancelled.Parent);
            // With nothing stored, readAccountInfo returns three empty strings.
            Assert.Equal(new[] { "", "", "" }, new CDIRegistry().readAccountInfo());
        }

        [Fact]
        public void ReplyWithIdGetsTheLastSendsRecipientsBackAndOtherMailStays()
        {
            StoreAccount();
            // Before any send of this session, as after a restart, service mail is left as it came.
            MailItem queued = (MailItem)app.CreateItem(OlItemType.olMailItem);
            queued.Recipients.Add("relay@mailhost.example");
            queued.Send();
            Assert.Equal(new[] { "1 relay@mailhost.example" }, Recipients(queued));
            MailItem early = (MailItem)app.CreateItem(OlItemType.olMailItem);
            early.Recipients.Add("me@x.example");
            // Even with an id header, this delivery before any send is only moved to the add-in's
            // inbox, and its recipient is kept.
            app.Deliver(early, "x-pdfc-id: 6\r\n");
            Assert.Same(Folders("Inbox for PDF Courier")[0], early.Parent);
            Assert.Equal(new[] { "1 me@x.example" }, Recipients(early));

            // This send uses the stored account, so no sign-up dialog opens, and it is the send
            // that later replies are matched against.
            Send(Mail(), "btnOK", null);

            MailItem reply = (MailItem)app.CreateItem(OlItemType.olMailItem);
            reply.Recipients.Add("me@x.example");
            // The id header is found among the other headers. The reply is moved and its recipient
            // is replaced by the original recipients of the last send.
            app.Deliver(reply, "Received: from relay\r\nx-pdfc-id: 7\r\nSubject: RE: Report\r\n");
            Assert.Same(Folders("Inbox for PDF Courier")[0], reply.Parent);
            Assert.Equal(original, Recipients(reply));

            MailItem other = (MailItem)app.CreateItem(OlItemType.olMailItem);
            other.Recipients.Add("me@x.example");
            // Mail without the id header stays in Inbox with its own recipient.
            app.Deliver(other, "Received: from elsewhere\r\nSubject: Hello\r\n");
            Assert.Equal("Inbox", ((MAPIFolder)other.Parent).Name);
            Assert.Equal(new[] { "1 me@x.example" }, Recipients(other));
        }

        [Fact]
        public void FormatPrintsEachAttachmentToPdfAndEmbedOriginalsKeepsThem()
        {
            StoreAccount();
            // The count is taken before the sends because earlier runs can leave PDFs in this
            // folder.
            string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PDF");
            Func<int> printed = () => Directory.Exists(pdfs) ? Directory.GetFiles(pdfs, "*.pdf").Length : 0;
            int before = printed();
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "Quarterly numbers");
            // A real PNG goes beside the text file, so one attachment is drawn as an image and the
            // other as text.
            string image = Path.ChangeExtension(Path.GetTempFileName(), ".png");
            using (var bitmap = new Bitmap(40, 20))
            {
                bitmap.Save(image);
            }

            // Without embed-originals, each printed attachment is removed, so two go in and none
            // remain.
            MailItem removed = Mail(text, image);
            Send(removed, "btnOK", null, "chkFormat");
            Assert.Equal(0, removed.Attachments.Count);
            MailItem kept = Mail(text, image);
            // With embed-originals both attachments stay.
            Send(kept, "btnOK", null, "chkFormat", "chkEmbedOriginals");
            Assert.Equal(2, kept.Attachments.Count);

            // CUPS prints in the background into cups-pdf's folder.
            for (int i = 0; i < 60 && printed() < before + 4; i++)
            {
                // Printing finishes in the background, so this waits up to 60 half-second rounds
                // (30 s) for four new files: two attachments from each of the two mails.
                Thread.Sleep(500);
            }
            Assert.Equal(before + 4, printed());
        }
    }
}
