// Stand-in for Outlook, the host program that loads the add-in (Microsoft.Office.Interop.Outlook):
// a small in-memory Outlook with one mailbox, its folders, its mail and the events that the add-in
// handles. Only the members that the add-in, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6 }

    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2 }

    public enum OlItemType { olMailItem = 0 }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);

    public class Inspectors { }

    public class InspectorClass { }

    public class Application
    {
        private readonly NameSpace _session;

        /// <summary>Every message that went out, oldest first.</summary>
        public readonly List<Transmission> Transmitted = new List<Transmission>();

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public event EventHandler Startup;

        public Application()
        {
            _session = new NameSpace();
        }

        public NameSpace GetNamespace(string Type)
        {
            return _session;
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(this);
        }

        /// <summary>What Outlook does when it starts: it raises Startup for the add-in.</summary>
        public void RaiseStartup()
        {
            Startup(this, EventArgs.Empty);
        }

        /// <summary>
        /// An incoming message arrives in Inbox with the internet header text that it came with.
        /// </summary>
        public void Deliver(MailItem item, string headers)
        {
            item.MAPIOBJECT[NamedProperties.PR_TRANSPORT_MESSAGE_HEADERS] = headers;
            item.Move(_session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        internal bool RaiseItemSend(MailItem item)
        {
            bool cancel = false;
            Raise(() => ItemSend?.Invoke(item, ref cancel));
            return cancel;
        }

        /// <summary>Like Outlook, a handler of the add-in that fails does not stop the host.</summary>
        internal static void Raise(Action handlers)
        {
            try
            {
                handlers();
            }
            catch (System.Exception e)
            {
                Console.Error.WriteLine("Outlook: an add-in handler failed: " + e);
            }
        }
    }

    public class NameSpace
    {
        private readonly MAPIFolder _root = new MAPIFolder("Mailbox", null);

        internal NameSpace()
        {
            _root.Folders.Add("Inbox", null);
            _root.Folders.Add("Outbox", null);
            _root.Folders.Add("Sent Items", null);
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            string name = FolderType == OlDefaultFolders.olFolderInbox ? "Inbox"
                : FolderType == OlDefaultFolders.olFolderOutbox ? "Outbox" : "Sent Items";
            for (int i = 1; i <= _root.Folders.Count; i++)
            {
                if (_root.Folders[i].Name == name)
                {
                    return _root.Folders[i];
                }
            }
            return null;
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name, MAPIFolder parent)
        {
            Name = name;
            Parent = parent;
            Folders = new Folders(this);
            Items = new Items();
        }

        public string Name { get; }

        public object Parent { get; }

        public Folders Folders { get; }

        public Items Items { get; }
    }

    public class Folders
    {
        private readonly MAPIFolder _parent;
        private readonly List<MAPIFolder> _folders = new List<MAPIFolder>();

        internal Folders(MAPIFolder parent)
        {
            _parent = parent;
        }

        public int Count => _folders.Count;

        public MAPIFolder this[int Index] => _folders[Index - 1];

        public MAPIFolder Add(string Name, object Type)
        {
            MAPIFolder folder = new MAPIFolder(Name, _parent);
            _folders.Add(folder);
            return folder;
        }
    }

    /// <summary>A folder's items; it raises the add-in's item events.</summary>
    public class Items
    {
        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        internal void Added(MailItem item)
        {
            Application.Raise(() => ItemAdd?.Invoke(item));
        }

        internal void Changed(MailItem item)
        {
            Application.Raise(() => ItemChange?.Invoke(item));
        }
    }

    public class MailItem
    {
        private readonly Application _app;

        internal MailItem(Application app)
        {
            _app = app;
        }

        public Recipients Recipients { get; } = new Recipients();

        public Attachments Attachments { get; } = new Attachments();

        /// <summary>The item's MAPI properties.</summary>
        public PropertyStore MAPIOBJECT { get; } = new PropertyStore();

        public string Subject { get; set; }

        public string Body { get; set; }

        public string HTMLBody { get; set; }

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatPlain;

        public MAPIFolder SaveSentMessageFolder { get; set; }

        /// <summary>The folder that holds the item; null until it is filed.</summary>
        public object Parent { get; private set; }

        public void Save()
        {
            if (Parent != null)
            {
                ((MAPIFolder)Parent).Items.Changed(this);
            }
        }

        public object Move(MAPIFolder DestFldr)
        {
            Parent = DestFldr;
            DestFldr.Items.Added(this);
            return this;
        }

        /// <summary>
        /// ItemSend first; unless it is cancelled, the message goes out and its sent copy is filed.
        /// </summary>
        public void Send()
        {
            if (_app.RaiseItemSend(this))
            {
                return;
            }
            _app.Transmitted.Add(new Transmission(this));
            Move(SaveSentMessageFolder ?? _app.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }
    }

    /// <summary>A message as it went out: its recipients' addresses and its internet headers.</summary>
    public class Transmission
    {
        public readonly List<string> Recipients = new List<string>();

        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

        internal Transmission(MailItem item)
        {
            foreach (Recipient recipient in item.Recipients)
            {
                Recipients.Add(recipient.Address);
            }
            foreach (KeyValuePair<int, object> property in item.MAPIOBJECT)
            {
                string header = NamedProperties.NameOf(property.Key, NamedProperties.PS_INTERNET_HEADERS);
                if (header != null)
                {
                    Headers[header] = property.Value.ToString();
                }
            }
        }
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> _recipients = new List<Recipient>();

        public int Count => _recipients.Count;

        /// <summary>A new recipient is a To recipient (Type 1).</summary>
        public Recipient Add(string Name)
        {
            Recipient recipient = new Recipient(Name);
            _recipients.Add(recipient);
            return recipient;
        }

        public void Remove(int Index)
        {
            _recipients.RemoveAt(Index - 1);
        }

        /// <summary>Every recipient here is an SMTP address, which resolves as it is.</summary>
        public bool ResolveAll()
        {
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return _recipients.GetEnumerator();
        }
    }

    public class Recipient
    {
        internal Recipient(string address)
        {
            Address = address;
            Type = 1;
        }

        public string Address { get; }

        /// <summary>1 To, 2 CC, 3 BCC.</summary>
        public int Type { get; set; }
    }

    public class Attachments
    {
        private readonly List<Attachment> _attachments = new List<Attachment>();

        public int Count => _attachments.Count;

        public Attachment this[int Index] => _attachments[Index - 1];

        /// <summary>Attaches a copy of the file by value, as a file attachment that is not inline.</summary>
        public Attachment Add(string Source)
        {
            Attachment attachment = new Attachment(Source);
            attachment.Properties[0x7FFD000B] = false;
            _attachments.Add(attachment);
            return attachment;
        }

        public void Remove(int Index)
        {
            _attachments.RemoveAt(Index - 1);
        }
    }

    public class Attachment
    {
        private readonly byte[] _data;

        internal readonly PropertyStore Properties = new PropertyStore();

        internal Attachment(string path)
        {
            FileName = Path.GetFileName(path);
            _data = File.ReadAllBytes(path);
        }

        public string FileName { get; }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, _data);
        }
    }

    /// <summary>A MAPI property store: values by property tag; a missing property reads null.</summary>
    public class PropertyStore : IEnumerable<KeyValuePair<int, object>>
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public object this[int tag]
        {
            get
            {
                object value;
                _values.TryGetValue(tag, out value);
                return value;
            }
            set { _values[tag] = value; }
        }

        public IEnumerator<KeyValuePair<int, object>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The mailbox's map of named properties: each (property set, name) gets a stable id from 0x8000
    /// up, which is the high word of its tag.
    /// </summary>
    internal static class NamedProperties
    {
        internal const int PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E;

        internal const string PS_INTERNET_HEADERS = "{00020386-0000-0000-C000-000000000046}";

        private static readonly List<string> _names = new List<string>();

        internal static int GetId(string propertySet, string name)
        {
            string key = propertySet.ToUpperInvariant() + name;
            int index = _names.IndexOf(key);
            if (index < 0)
            {
                index = _names.Count;
                _names.Add(key);
            }
            return (0x8000 + index) << 16;
        }

        internal static string NameOf(int tag, string propertySet)
        {
            int index = ((tag >> 16) & 0xFFFF) - 0x8000;
            if (index < 0 || index >= _names.Count || !_names[index].StartsWith(propertySet))
            {
                return null;
            }
            return _names[index].Substring(propertySet.Length);
        }
    }
}
