using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;


namespace PDFCourier
{
    /// <summary>
    /// Routes outgoing mail through the service. It records the original recipients in headers and
    /// readdresses the message to the service address. The item-added handlers later put the
    /// original recipients back.
    /// </summary>
    sealed class CDIOutlookEvents
    {
        #region CONSTANTS


        private const string INBOX_NAME = "Inbox for PDF Courier";

        private const string SENTBOX_NAME = "SentBox for PDF Courier";

        /// <summary>
        /// After sendCurrentEmails, this is the only recipient the outgoing message keeps.
        /// </summary>
        private const string PDFCOURIER_EMAIL_SERVER_USER = "relay@mailhost.example";
        #endregion

        # region Variables
        #region PRIVATE HELPER VARIABLES


        private Microsoft.Office.Interop.Outlook.Items _inboxItems;

        private Microsoft.Office.Interop.Outlook.Items _outboxItems;

        private Microsoft.Office.Interop.Outlook.Items _sentboxItems;


        private Microsoft.Office.Interop.Outlook.Items _pdfCourierInboxItems;
        private Microsoft.Office.Interop.Outlook.Items _pdfCourierSentItems;
        private Microsoft.Office.Interop.Outlook.NameSpace _mapiNamespace;

        private Microsoft.Office.Interop.Outlook.MAPIFolder _inbox;

        private Microsoft.Office.Interop.Outlook.MAPIFolder _outbox;

        private Microsoft.Office.Interop.Outlook.MAPIFolder _sentbox;

        private Microsoft.Office.Interop.Outlook.MAPIFolder _pdfCourierInbox;
        private Microsoft.Office.Interop.Outlook.MAPIFolder _pdfCourierSentbox;

        /// <summary>
        /// sendCurrentEmails adds the service address through this field, not its parameter, so
        /// both must refer to the same item.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.MailItem _mailItem;
        private Microsoft.Office.Interop.Outlook.Inspectors inspectors;
        private ThisApplication _app;
        private Microsoft.Office.Interop.Outlook.InspectorClass currentInspector;
        /// <summary>
        /// Maps each original address to its recipient Type. It is null until the first send passes
        /// through sendCurrentEmails, and each send replaces it. The restore handlers therefore use
        /// the most recent send's recipients, and leave items as they are while it is null.
        /// </summary>
        private System.Collections.Hashtable _emailTableSettings;
        #endregion
        # endregion

        #region HANDLERS FOR OUTLOOK ITEMS EVENTS
        /// <summary>
        /// The _items_ item add.
        /// </summary>
        /// <param name="addedItem">
        /// The added item.
        /// </param>
        private void InboxFolderItemAdded(object addedItem)
        {
            if (addedItem is MailItem)
            {
                MailItem item = (MailItem)addedItem;
                CDIParseText parse = new CDIParseText();
                parse.getHeader(item);
                if (parse.IsPDFCourierEmail())
                {
                    // 1 and 2 select different destinations inside moveEmail. sendCurrentEmails
                    // passes 2.
                    parse.moveEmail(item, _mapiNamespace, 1);
                }
            }
        }

        private void SentboxFolderItemAdded(object addedItem)
        {
            if (addedItem is MailItem)
            {

                MailItem item = (MailItem)addedItem;
                Microsoft.Office.Interop.Outlook.Recipients Recip = item.Recipients;
                CDIParseText parse = new CDIParseText();
                bool check = false;
                // Only a sent copy addressed to the service is rewritten, and only while this session
                // holds the recipients of a send. Other sent mail is left as is.
                foreach (Microsoft.Office.Interop.Outlook.Recipient oRecip in Recip)
                {
                    string address=oRecip.Address.ToString();
                    if (parse.CheckRecipient(address))
                    {
                        check = true;
                        break;
                    }
                }

                if (check && _emailTableSettings != null)
                {
                    // Removing from the last index down keeps the indexes still to visit from
                    // shifting.
                    for (int i = Recip.Count; i >= 1; i--)
                    {
                        item.Recipients.Remove(i);
                    }

                    item.Recipients.ResolveAll();

                    System.Collections.IDictionaryEnumerator valEnum = _emailTableSettings.GetEnumerator();

                    while (valEnum.MoveNext())
                   {
                       // Each original address is restored with its original To, CC or BCC type.
                       Recipient recip=item.Recipients.Add(valEnum.Key.ToString());
                       recip.Type = (int)valEnum.Value;
                   }
                    item.Recipients.ResolveAll();
                    // Subject must be non-null here, since ToString is called on it.
                    string subject = item.Subject.ToString();
                    item.Subject = subject + " - Sent by Cyritra PDF Courier";
                    item.Save();

                }

            }
        }

        /// <summary>
        /// Same restoration as the sent copy, without the subject suffix.
        /// </summary>
        private void PdfCourierInboxItemAdded(object addedItem)
        {
           
            if (addedItem is MailItem && _emailTableSettings != null)
            {
                MailItem item = (MailItem)addedItem;

                Microsoft.Office.Interop.Outlook.Recipients Recip = item.Recipients;

                for (int i = Recip.Count; i >= 1; i--)
                {
                    item.Recipients.Remove(i);
                }
                
                item.Recipients.ResolveAll();

                System.Collections.IDictionaryEnumerator valEnum = _emailTableSettings.GetEnumerator();

                while (valEnum.MoveNext())
                {
                    Recipient recip=item.Recipients.Add(valEnum.Key.ToString());
                    recip.Type = (int)valEnum.Value;
                }


                item.Recipients.ResolveAll();
                item.Save();

            }
        }

        private void PdfCourierInboxItemsItemChange(object changedItem)
        {
        }
        private void OutboxFolderItemAdded(object addedItem)
        {
            
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Initializes a new instance of the CDIOutlookEvents class.
        /// </summary>
        /// <param name="app">
        /// The app.
        /// </param>
        internal CDIOutlookEvents(ThisApplication app)
        {
            _app = app;
            _mapiNamespace = app.GetNamespace("MAPI");
            _inbox = _mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            _outbox = _mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
            _sentbox = _mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            _pdfCourierInbox = GetPdfCourierFolder();
            _pdfCourierSentbox = GetPdfCourierOutboxFolder();

            _inboxItems = _inbox.Items;
            _outboxItems = _outbox.Items;
            _sentboxItems = _sentbox.Items;
            _pdfCourierInboxItems = _pdfCourierInbox.Items;
            _pdfCourierSentItems = _pdfCourierSentbox.Items;

            _inboxItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(InboxFolderItemAdded);
            _outboxItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(OutboxFolderItemAdded);
            _sentboxItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(SentboxFolderItemAdded);
            _pdfCourierInboxItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(PdfCourierInboxItemAdded);
            _pdfCourierInboxItems.ItemChange += new ItemsEvents_ItemChangeEventHandler(PdfCourierInboxItemsItemChange);
            // A sent copy filed in "SentBox for PDF Courier" is restored like one in Sent Items.
            _pdfCourierSentItems.ItemAdd += new ItemsEvents_ItemAddEventHandler(SentboxFolderItemAdded);
            _app.ItemSend += new ApplicationEvents_11_ItemSendEventHandler(OutlookApplication_ItemSend);
        }

        /// <summary>
        /// The get pdf courier folder.
        /// </summary>
        /// <returns>
        /// The PDFCourier folder.
        /// </returns>
        public Microsoft.Office.Interop.Outlook.MAPIFolder GetPdfCourierFolder()
        {
            // Get Default Inbox
            Microsoft.Office.Interop.Outlook.MAPIFolder FolderObject = _mapiNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
            
            // Get highest level account
            Microsoft.Office.Interop.Outlook.MAPIFolder Mailbox = (MAPIFolder)FolderObject.Parent;

            // Run through list of folders in mailbox
            for (int l = 1; l < Mailbox.Folders.Count + 1; l++)
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = Mailbox.Folders[l];

                // Look for the folder, PDFCourier, in mailbox
                if (folder.Name.Equals(CDIOutlookEvents.INBOX_NAME))
                {
                    // When the folder is missing, this returns the mailbox root rather than null,
                    // so callers always receive a folder.
                    return Mailbox.Folders[l];
                }
            }

            // Return the mailbox if the folder can not be found
            return Mailbox;
        }

        /// <summary>
        /// The get pdf courier outbox folder.
        /// </summary>
        /// <returns>
        /// The PDFCourier outbox folder.
        /// </returns>
        public Microsoft.Office.Interop.Outlook.MAPIFolder GetPdfCourierOutboxFolder()
        {
            // Get Default Inbox
            Microsoft.Office.Interop.Outlook.MAPIFolder FolderObject = _mapiNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderInbox);
            
            
            // Get highest level account
            Microsoft.Office.Interop.Outlook.MAPIFolder Mailbox = (MAPIFolder)FolderObject.Parent;

            // Run through all subfolders
            for (int l = 1; l < Mailbox.Folders.Count + 1; l++)
            {
                Microsoft.Office.Interop.Outlook.MAPIFolder folder = Mailbox.Folders[l];

                // If the folder is found, return it
                if (folder.Name.Equals(CDIOutlookEvents.SENTBOX_NAME))
                {
                    return Mailbox.Folders[l];
                }
            }

            return Mailbox;
        }

        /// <summary>
        /// The is new mail.
        /// </summary>
        /// <param name="mail">
        /// The mail.
        /// </param>
        /// <returns>
        /// True if email is new
        /// </returns>
        private bool isNewMail(MailItem mail)
        {
            if (mail.Subject == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The _outlook application_ item send.
        /// </summary>
        /// <param name="Item">
        /// The item.
        /// </param>
        /// <param name="Cancel">
        /// The cancel.
        /// </param>
        private void OutlookApplication_ItemSend(object Item, ref bool Cancel)
        {

            // Only a mail item without a file attachment, whose frmSend dialog returns OK, is
            // routed through the service. Otherwise Cancel is untouched and the item sends
            // unchanged.
            if (Item is Microsoft.Office.Interop.Outlook.MailItem)
            {
                // Store mail
                this._mailItem = (MailItem)Item;

                CDISendEmail SendEmail = new CDISendEmail();
                SendEmail.Mail = _mailItem;

                // If the email doesn't have a file attachment
                if (!SendEmail.isFileAttachment())
                {
                    using (frmSend frm = new frmSend())
                    {
                        DialogResult result = frm.ShowDialog();

                        if (result == DialogResult.OK)
                        {
                            CDIRegistry regAcc = new CDIRegistry();
                            List<String> account = regAcc.readAccountInfo();

                            // If the account information was not set by the user, ask for it before sending the email
                            if (account[0] == "")
                            {
                                frmSignUp newFrm = new frmSignUp();
                                newFrm.ShowDialog();

                                if (newFrm.DialogResult == DialogResult.OK)
                                {
                                    Cancel = false;
                                    account.Clear();
                                    account = regAcc.readAccountInfo();
                                    this.sendCurrentEmails(this._mailItem, account[0], account[1]);

                                }
                                else
                                {
                                    // Closing sign-up without OK cancels the send entirely.
                                    Cancel = true;
                                }
                            }
                            // If the account info was already set, simply send the email normally
                            else
                            {
                                Cancel = false;
                                this.sendCurrentEmails(this._mailItem, account[0], account[1]);
                            }

                            account.Clear();
                        }

                    }
                }


            }
        }

        /// <summary>
        /// Order matters: headers are written from the recipients before the recipients are
        /// removed.
        /// </summary>
        private void sendCurrentEmails(MailItem oItem, string user_email, string user_id)
        {
            int i = 1;
            CDIParseText parse = new CDIParseText();

            _emailTableSettings = new Hashtable();

            Microsoft.Office.Interop.Outlook.Recipients Recip = oItem.Recipients;
            foreach (Recipient oRecip in Recip)
            {
                // A duplicate address keeps only its last Type. Example: a second recipient of
                // Type 2 (CC) produces the header "X-PDFCourierRecipient_2_2".
                _emailTableSettings[oRecip.Address.ToString()] = oRecip.Type;
                parse.SetHeader(oItem, "X-PDFCourierRecipient_" + i + "_" + oRecip.Type.ToString(), oRecip.Address.ToString());
                if (i == 1)
                {
                    // Sender and account headers are written once, with the first recipient. A
                    // message with no recipients gets neither.
                    parse.SetHeader(oItem, "x-pdfcourierfrom", user_email);
                    parse.SetHeader(oItem, "x-pdfcourieracc", user_id);
                }

                i++;
            }

            for (int j = Recip.Count; j >= 1; j--)
            {
                // Removing index 1 Count times empties the collection.
                oItem.Recipients.Remove(1);
            }

            oItem.Recipients.ResolveAll();

            CDIRegistry regAcc = new CDIRegistry();
            List<String> info = regAcc.readAccountInfo();

            // readAccountInfo always returns three entries, so this branch always runs.
            if (info.Count != 0)
            {
                this._mailItem.Recipients.Add(CDIOutlookEvents.PDFCOURIER_EMAIL_SERVER_USER);
                oItem.Recipients.ResolveAll();
                oItem.Save();
            }
            info.Clear();

            info = regAcc.readAttachmentsInfo();

            // print prefs
            if (info.Count != 0)
            {
                // Indexes follow readAttachmentsInfo. [1] Format equal to 1 prints attachments,
                // using [2] EmbedOriginals. [3] SentBoxforPDFCourier equal to 0 moves the mail.
                if (int.Parse(info[1]) == 1)
                {
                    CDIPrint print = new CDIPrint();
                    print.PrintEmailAttachment(oItem,int.Parse(info[2]));
                }
                if (int.Parse(info[3]) == 0)
                {
                    parse.moveEmail(oItem, _mapiNamespace, 2);
                }
            }

            // Saved again because moveEmail and printing may follow the first save.
            oItem.Save();
        }

        private bool checkAttachments()
        {
            // Return false if any attachment of the email is flagged as not inline
            Redemption.SafeMailItem safeMail = new Redemption.SafeMailItemClass();
            safeMail.Item = this._mailItem;

            // Returns false at the first attachment whose field is false. Attachments where the
            // field is absent (null) are skipped.
            for (int i = safeMail.Attachments.Count; i > 0; i--)
            {
                Redemption.Attachment attach = safeMail.Attachments[i];
                Object o = attach.get_Fields(2147352587); 
                if (o != null)
                {
                    Boolean isInlineText = (Boolean)o;
                    if (!isInlineText)
                    {
                        return isInlineText;
                    }
                }
            }

            return true;
        }
        #endregion

    }

  }
