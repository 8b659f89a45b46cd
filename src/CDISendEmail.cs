/*
 * Prepares an outgoing Outlook item after Mail has been set: it prepends a fixed notice to the
 * body and checks a boolean MAPI property on each attachment.
 */
using System.Text;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace PDFCourier
{
	class CDISendEmail
	{
		private MailItem _mail;
		public MailItem Mail
		{
			set { _mail = value; }
		}

		/*
		* Find the plain text body format and
		* add the customized text to the body
		*/
		public void addText()
		{
			StringBuilder sb;	
			// Only HTML gets the marked-up notice. Every other body format takes the plain-text
			// branch.
			if(_mail.BodyFormat == OlBodyFormat.olFormatHTML)
			{
				sb = new StringBuilder();
				sb.Append("<font size='2' color='blue'><b>This email was sent by Cyritra PDFCourier</b></font><br>");
				sb.Append("<hr width='75%'><br>");
				sb.Append(_mail.HTMLBody.ToString());
				_mail.HTMLBody = sb.ToString();
			}
			else
			{		
				sb = new StringBuilder();
				sb.Append("This email was sent by Cyritra PDFCourier");
				sb.Append("\n\n");
				sb.Append(_mail.Body.ToString());			
				_mail.Body = sb.ToString();
			}
		}
		
		public bool isFileAttachment()
		{
			SafeMailItem sMail = new SafeMailItem(); 
			// The item is saved first so that the wrapper sees its current attachments.
			_mail.Save();
			sMail.Item = _mail;
			for (int i = sMail.Attachments.Count; i > 0; i--) {
				Redemption.Attachment a = sMail.Attachments[i];
				object property = a.Fields[0x7FFD000B];
				
				// The first attachment whose flag is false gives false. Missing flags, or no
				// attachments at all, give true.
				if (property != null) {
					bool b = (bool)property;
					if (!b) {
						return b;
					}
				}
			}
			return true;
		}
	}
}
