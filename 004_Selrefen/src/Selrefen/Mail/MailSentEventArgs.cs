/*
 * Carries one send's outcome to MailSent handlers: the Mail, whether it succeeded, and a warning
 * on success or the error text on failure.
 */
using System;

namespace Selrefen.Mail
{
	public class MailSentEventArgs : System.EventArgs
	{
		Mail _Mail;
		string _Message;
		bool _Successful;

		public MailSentEventArgs(Mail mail, bool successful, string message)
		{
			_Mail = mail;
			_Message = message;
			_Successful = successful;
		}

		public Mail Mail
		{
			get
			{
				return _Mail;
			}
		}

		public string Message
		{
			get
			{
				return _Message;
			}
		}

		public bool Successful
		{
			get
			{
				return _Successful;
			}
		}
	}
}
