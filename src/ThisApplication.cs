using System;

namespace PDFCourier
{
    /// <summary>
    /// The add-in's start: the Outlook application that loads it. On Startup it makes the PDF Courier
    /// folders, then keeps the mail events wired for as long as it lives.
    /// </summary>
    public sealed class ThisApplication : Microsoft.Office.Interop.Outlook.Application
    {
        private CDIOutlookEvents _outlookEvents;

        public ThisApplication()
        {
            this.Startup += new EventHandler(this.ThisApplication_Startup);
        }

        private void ThisApplication_Startup(object sender, EventArgs e)
        {
            new CDIStartUpFolders(this);
            this._outlookEvents = new CDIOutlookEvents(this);
        }
    }
}
