// Stand-in for Redemption, the library that reads and writes the MAPI properties of Outlook's items:
// it works on the Outlook stand-in's items and their property stores. Only the members that the
// add-in calls.
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class SafeMailItem
    {
        /// <summary>The Outlook item that this wraps.</summary>
        public object Item { get; set; }

        private MailItem Mail => (MailItem)Item;

        public Attachments Attachments => new Attachments(Mail.Attachments);

        public PropertyStore Fields => Mail.MAPIOBJECT;

        /// <summary>The tag of a named property, with no type in its low word.</summary>
        public int GetIDsFromNames(string GUID, string Name)
        {
            return NamedProperties.GetId(GUID, Name);
        }
    }

    public class SafeMailItemClass : SafeMailItem { }

    public class Attachments
    {
        private readonly Microsoft.Office.Interop.Outlook.Attachments _attachments;

        internal Attachments(Microsoft.Office.Interop.Outlook.Attachments attachments)
        {
            _attachments = attachments;
        }

        public int Count => _attachments.Count;

        public Attachment this[int Index] => new Attachment(_attachments[Index]);
    }

    public class Attachment
    {
        private readonly Microsoft.Office.Interop.Outlook.Attachment _attachment;

        internal Attachment(Microsoft.Office.Interop.Outlook.Attachment attachment)
        {
            _attachment = attachment;
        }

        public PropertyStore Fields => _attachment.Properties;

        public object get_Fields(int PropTag)
        {
            return Fields[PropTag];
        }
    }

    public class MAPIUtils
    {
        public object HrGetOneProp(object MAPIProp, int PropTag)
        {
            return ((PropertyStore)MAPIProp)[PropTag];
        }
    }
}
