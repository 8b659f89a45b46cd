// The example of the add-in's start. It does Outlook's part and no more: it starts the add-in on
// the stand-in mailbox, sends one mail built from its command line, then delivers a reply.
using System;
using Microsoft.Office.Interop.Outlook;
using PDFCourier;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // Exactly four arguments are expected: a comma-separated To list, a comma-separated CC
        // list, the subject and the path of the file to attach; any other count prints the usage
        // and exits with 2.
        if (args.Length != 4)
        {
            Console.Error.WriteLine("usage: Example.exe TO[,TO...] CC[,CC...] SUBJECT FILE");
            return 2;
        }
        ThisApplication app = new ThisApplication();
        // Startup must be raised first, because the add-in's Startup handler is where it builds
        // its folder and event objects; the folder listing and the send below only reflect the
        // add-in after this call.
        app.RaiseStartup();
        // The mailbox root is reached as Inbox's parent, so the loop lists every top-level folder,
        // including any made beside Inbox at Startup.
        MAPIFolder root = (MAPIFolder)app.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox).Parent;
        Console.WriteLine("Folders:");
        for (int i = 1; i <= root.Folders.Count; i++)
        {
            Console.WriteLine("  " + root.Folders[i].Name);
        }

        MailItem mail = (MailItem)app.CreateItem(OlItemType.olMailItem);
        // RemoveEmptyEntries drops blank pieces, so "a,,b," adds two recipients and an empty
        // argument adds none.
        foreach (string to in args[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            mail.Recipients.Add(to);
        }
        foreach (string cc in args[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Add makes every recipient To (Type 1), so CC recipients are switched to Type 2
            // afterwards.
            mail.Recipients.Add(cc).Type = 2;
        }
        mail.Subject = args[2];
        mail.Body = "";
        // The file is read when it is attached, so the path must exist at this point.
        mail.Attachments.Add(args[3]);
        // Send raises ItemSend for the add-in first; if a handler cancels it, nothing is
        // transmitted and the mail is never filed.
        mail.Send();

        // Transmitted records what actually went out, which can differ from the mail's own
        // recipients if a handler changed them before sending.
        foreach (Transmission sent in app.Transmitted)
        {
            Console.WriteLine("Transmitted to: " + string.Join(", ", sent.Recipients));
            foreach (var header in sent.Headers)
            {
                Console.WriteLine("  " + header.Key + ": " + header.Value);
            }
        }
        Show("Sent copy", mail);

        MailItem reply = (MailItem)app.CreateItem(OlItemType.olMailItem);
        reply.Subject = "RE: " + args[2];
        // Deliver sets the header text and files the reply in Inbox, which raises ItemAdd, where
        // the add-in may move the reply or change it.
        app.Deliver(reply, "x-pdfc-id: 1\r\nSubject: " + reply.Subject + "\r\n");
        Show("Reply", reply);
        return 0;
    }

    static void Show(string what, MailItem item)
    {
        // A cancelled send never reaches Move, so Parent stays null.
        if (item.Parent == null)
        {
            Console.WriteLine(what + ": none, the send was cancelled");
            return;
        }
        Console.WriteLine(what + " in \"" + ((MAPIFolder)item.Parent).Name + "\": " + item.Subject);
        foreach (Recipient recipient in item.Recipients)
        {
            // Type indexes this array (1 To, 2 CC, 3 BCC), and index 0 is never used.
            Console.WriteLine("  " + new[] { "", "To", "CC", "BCC" }[recipient.Type] + ": " + recipient.Address);
        }
    }
}
