/*
 * Identifies and routes mail for the add-in by matching sender and recipient prefixes, moving
 * items into named folders beside the Inbox, and reading or writing Internet header fields as MAPI
 * named properties. getHeader caches an item's transport headers in _header, and IsPDFCourierEmail
 * scans that cached text, so getHeader must run first for each item. getFileLocations passes
 * attachment header lines to ParseHeader and pairs the results by number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace PDFCourier
{
	class CDIParseText
	{

		string _emailSender = "sender@mailhost.example";
	   	string _emailRecipient = "relay@mailhost.example";
	   	const string INBOX_NAME = "Inbox for PDF Courier";
	   	const string SENTBOX_NAME = "SentBox for PDF Courier";
	   	const string ATTACHMENT_NAME = "X-PDFC-ATT";	   	
	   	const string IS_PDF_COURIER_EMAIL = "x-pdfc-id";
	   	private string _header = "";

	   	public string Header
	   	{
	   		get { return _header;}
	   		set { _header = value;}
	   	}
		public bool CheckRecipient(string emailRecipient)
		{
			
			if (emailRecipient.StartsWith(_emailRecipient))
			{
				return true;
			}
			return false;
		}

		public bool CheckSender(string emailSender)
		{
			if (emailSender.StartsWith(_emailSender))
			{
				return true;
			}
			return false;
		}

		public void moveEmail(MailItem oItem, NameSpace mapiNamespace, int box)
		{
			
			// The dedicated folders are searched among the children of the Inbox's parent, so they
			// must sit beside the default Inbox in the same store.
			MAPIFolder inbox = mapiNamespace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
			MAPIFolder mailbox = (MAPIFolder) inbox.Parent;

			for (int i = 1; i < mailbox.Folders.Count+1; i++)
			{
				MAPIFolder folder = mailbox.Folders[i];
				
				// A box value of 1 moves a received item at once. Any other value only changes
				// where the sent copy is saved once the item is sent. If no folder has the name,
				// nothing happens.
				if (box ==1)
				{
					// moving received emails to "Inbox for PDF Courier" box
					if (folder.Name.Equals(INBOX_NAME))
					{
						oItem.Move(mailbox.Folders[i]);
						break;
					}
				}	
				else 
				{
					// moving sent emails to "SentBox for PDF Courier" box
					if (folder.Name.Equals(SENTBOX_NAME))
					{
						oItem.SaveSentMessageFolder = mailbox.Folders[i];
						break;
					}
				}
			}
		} 
	   		   	
	   	public void getHeader(object changedItem)
	   	{
	   		if(changedItem is MailItem)
			{
				MailItem email = (MailItem)changedItem;					
				MAPIUtils ut = new MAPIUtils();
				//PR_TRANSPORT_MESSAGE_HEADERS is SmtpArrivalHeaders		
				int prop = 0x7D001E;
				
				// A null result means the property is absent, and _header then keeps the value
				// from the previous item.
				object _val = ut.HrGetOneProp(email.MAPIOBJECT, prop);
				if(_val != null)
				{
					_header = _val.ToString();
				}
			}
	   	}

	   	public void SetHeader(object itemObj, string headerName, string _value)
		{
			if (itemObj as MailItem != null)
			{
				MailItem _mailItem = itemObj as MailItem;
				SafeMailItem sMail = new SafeMailItem();
				sMail.Item = _mailItem;
				int id = sMail.GetIDsFromNames(
				"{00020386-0000-0000-C000-000000000046}", // Internet Headers
				headerName);
				//PT_STRING8 = 0x001E ;  PT_UNICODE = 0x001F;          
				id = (id | 0x1E);		        
				// The value is written as a string property through the adjusted tag. This method
				// does not save the item.
				sMail.Fields[id] = _value;
			}		
		} 

		public void setHeaderPDFCourierEmail(ref SafeMailItem sMail, string headerName, string _value)
		{
			int id = sMail.GetIDsFromNames(
			"{00020386-0000-0000-C000-000000000046}", // Internet Headers
			headerName);
			//PT_STRING8 = 0x001E ;  PT_UNICODE = 0x001F;          
			id = (id | 0x1E);
			sMail.Fields[id] = _value;	        
		}

		/// <summary>
		/// Prefixed lines are taken two at a time. When both lines carry the same number, they are
		/// joined as NAME value, '#', other value. For example, X-PDFC-ATT1_NAME: a.pdf followed by
		/// X-PDFC-ATT1_FILE: b.bin gives a.pdf#b.bin.
		/// </summary>
		public List<string> getFileLocations(string oString, out int numOfFiles)
		{	
			List<string> fileLocationList = new List<string>();
			List<string> header = new List<string>();
			List<string> header2 = new List<string>();
			// Carriage returns are dropped first, so splitting on newline characters gives one
			// entry per line.
			oString = oString.Replace("\r", "");
			string[] lines = oString.Split(Environment.NewLine.ToCharArray());	
			char[] Colsep = { ':' };
			int count = 0;
			int lineNumber = 0;
			int newLine = 0;
		
			foreach (string s in lines)
			{
				lineNumber++;
				newLine = 0;			
				if (s.Trim() != "")
				{					
					if (s.StartsWith(ATTACHMENT_NAME))
					{
						string joined = "";
						// An empty value after the colon means the value continues on the next
						// line. lines[lineNumber] is that next line because lineNumber was already
						// incremented.
						if(s.Split(Colsep)[1].Length ==0)
						{
							joined = s + " " + lines[lineNumber];
							newLine = 1;							
						}							
						if (count == 0)
						{
							if (newLine == 0)
							{
								header = ParseHeader(s);
							}
							else
							{
								header = ParseHeader(joined);
								newLine = 0;
							}														
							count = 1;
						}
						else
						{
							if (newLine == 0)
							{
								header2 = ParseHeader(s);
							}
							else
							{
								header2 = ParseHeader(joined);
								newLine = 0;
							}
							
							count = 0;
							// A pair whose numbers differ is dropped, and pairing restarts with
							// the next prefixed line.
							if(Convert.ToInt32(header2[0]) == Convert.ToInt32(header[0]))
							{
								// Type 1 marks the NAME line, which always goes before the '#'
								// whichever line came first.
								if (Convert.ToInt32(header2[1]) == 1)
								{
									fileLocationList.Add(header2[2] + "#" + header[2]);  
								}
								else
								{
									fileLocationList.Add(header[2] + "#" + header2[2]); 				                   
								}
							}
							header2.Clear();
							header.Clear();
						}
					}
				}
			}
			numOfFiles = fileLocationList.Count;
			return fileLocationList;
		}
		
		public List<string> ParseHeader(string header)
		{
			List<string> _finalHeader = new List<string>();
			
			int type = 0;
			string cipherFile = "";
			string pdfFile = "";
			List<string> tmpHdr = new List<string>(header.Split(" ".ToCharArray()));			
			StringBuilder sb;
			int j, len;
			// A value containing spaces splits into extra tokens. Those tokens are rejoined with
			// single spaces and trimmed, so tmpHdr becomes exactly name and value.
			if (tmpHdr.Count != 2)
			{
				sb = new StringBuilder();
				len = tmpHdr.Count;
				for (j = 1; j < len; j++)
				{
					sb.Append(tmpHdr[j]);
					sb.Append(" ");
				}										
				string name = tmpHdr[0];
				string value = sb.ToString().Trim();
				tmpHdr.Clear();
				tmpHdr.Add(name);
				tmpHdr.Add(value);
			}
			
			string[] _tmp = tmpHdr[0].Split("_".ToCharArray());		
			// Split treats "ATT" as the separate characters A and T, so X-PDFC-ATT1 becomes
			// X-PDFC-, two empty strings and 1. Index 3 is therefore the attachment number.
			string[] _number = _tmp[0].Split("ATT".ToCharArray());

			if(_tmp[1].CompareTo("NAME:") == 0)
			{
				type = 1;
				cipherFile = tmpHdr[1].Trim();
				pdfFile = "";
			}
			else
			{
				type = 2;
				cipherFile = tmpHdr[1].Trim();
			}			
			
			_finalHeader.Add(_number[3]);
			_finalHeader.Add(type.ToString());
			_finalHeader.Add(cipherFile);
			_finalHeader.Add(pdfFile);
			
			return _finalHeader;
		}
		
		/// <summary>
		/// The test is a case-sensitive substring match on each space-separated token of _header,
		/// so the marker can sit inside a longer token.
		/// </summary>
		public bool IsPDFCourierEmail()
		{
			foreach (string m in _header.Split(" ".ToCharArray()))
			{
				if (m.Contains(IS_PDF_COURIER_EMAIL))
				{
					return true;
				}
			}			
			return false;
		}
		   	
	}
}
