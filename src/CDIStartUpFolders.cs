using System;
using Microsoft.Office.Interop.Outlook;


namespace PDFCourier
{
    /// <summary>
    /// The cdi start up folders.
    /// </summary>
    sealed class CDIStartUpFolders
    {
        #region CONSTANTS

        /// <summary>
        /// The inbox name.
        /// </summary>
        private const string INBOX_NAME = "Inbox for PDF Courier";

        /// <summary>
        /// The sentbox name.
        /// </summary>
        private const string SENTBOX_NAME = "SentBox for PDF Courier";

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Initializes a new instance of the CDIStartUpFolders class.
        /// </summary>
        /// <param name="app">
        /// The app.
        /// </param>
        internal CDIStartUpFolders(ThisApplication app)
        {
            // Get NameSpace
            Microsoft.Office.Interop.Outlook.NameSpace oNS = app.GetNamespace("MAPI");

            // Get Default Inbox
            MAPIFolder FolderObject = oNS.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            
            // Get highest level account
            MAPIFolder Mailbox = (MAPIFolder)FolderObject.Parent;

            // Check if inbox folder is in mailbox and if not, create it
            if (!this.CheckAllFoldersForFolder(Mailbox, CDIStartUpFolders.INBOX_NAME))
            {
                // The parent of the default Inbox is the mailbox root, so both folders sit beside
                // Inbox rather than inside it. Each is created as a mail folder, and only when its
                // name is not found.
                Mailbox.Folders.Add(CDIStartUpFolders.INBOX_NAME, OlDefaultFolders.olFolderInbox);
            }

            // Check if sent box folder is in mailbox and if not, create it
            if (!this.CheckAllFoldersForFolder(Mailbox, CDIStartUpFolders.SENTBOX_NAME))
            {
                Mailbox.Folders.Add(CDIStartUpFolders.SENTBOX_NAME, OlDefaultFolders.olFolderInbox);
            }
        }

        /// <summary>
        /// The check all folders for folder.
        /// </summary>
        /// <param name="Folder">
        /// The folder.
        /// </param>
        /// <param name="FOLDER_NAME">
        /// The name of the folder to look for.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public bool CheckAllFoldersForFolder(MAPIFolder Folder, string FOLDER_NAME)
        {
            // Outlook collections are 1-based, so the loop index runs from 1 to Count.
            bool found = false;

            // Loop through all folders in mailbox
            for (int l = 1; l < Folder.Folders.Count + 1; l++)
            {
                MAPIFolder folder = Folder.Folders[l];

                // The name match is exact and case-sensitive, so a folder renamed only in case is
                // not found and a second one is created.
                if (folder.Name.Equals(FOLDER_NAME))
                {
                    found = true;
                    return true;
                }
                // Does item have sub folders
                else if (folder.Folders.Count > 0 && !found)
                {
                    this.CheckAllFoldersForFolder(folder, FOLDER_NAME);
                }
            }

            return false;
        }

        #endregion
    }
}
