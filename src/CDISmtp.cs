/*
 * Mails a single file, named by MsgFileLocation, as an attachment to a fixed address over SMTP
 * with explicit credentials; sendEmail is the only entry point.
 */
using System;
using System.Net;
using System.Net.Mail;
using Microsoft.Win32;


namespace PDFCourier
{
	sealed class CDISmtp
	{
	   	string _recipient = "followup@mailhost.example";
	   	private string _msgFileLocation;

	   	public string MsgFileLocation
	   	{
	   		set { _msgFileLocation = value; }
	   	}

		public void sendEmail()
		{
			sendMailToPDFCourierServer();
		}

		private void sendMailToPDFCourierServer()
		{
			string subject = "Cyritra PDF Trial Follow-up";
			MailAddress fromAdd = new MailAddress("trial@mailhost.example", "Cyritra Technologies");
			MailAddress toAdd = new MailAddress(_recipient, "");
			// Any failure, such as an unset or missing file path or a refused connection, is
			// caught and discarded, so the caller cannot tell whether the message went out.
			try
			{
				// create mail
				MailMessage mail = new MailMessage(fromAdd, toAdd);
				mail.Subject = subject;		
				mail.Body = "";

				Attachment attfile = new Attachment(_msgFileLocation);
				mail.Attachments.Add(attfile);
				
			   	// change it to whatever SMTP or use Outlook settings
				SmtpClient SmtpServer = new SmtpClient("smtp.mailhost.example");
				NetworkCredential nc = new NetworkCredential("<SMTP_USER>", "<SMTP_PASSWORD>");
				SmtpServer.UseDefaultCredentials = false;
				SmtpServer.Credentials = nc;
				// send
				SmtpServer.Send(mail);
			}
			catch (System.Exception)
			{
			}
		}

	}
}
