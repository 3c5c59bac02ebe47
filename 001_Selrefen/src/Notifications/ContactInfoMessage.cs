/*
 * Holds one contact's alert settings: a name, a cell phone number with its provider, an email
 * address, an attachment type, an attachment limit and whether email and cell notifications are on
 * (on when constructed). Every value comes from the constructor or a public setter and is stored as
 * given, with no checks.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
	[Serializable]
	[Author(Authors.LorraRel)]
	[CreationDate("1/6/2005")]
	[NonCached]
	public class ContactInfoMessage: SerializableObject
	{
		private string _Name;
		private string _CellPhone;
		/// <summary>
		/// A plain string that is not checked against any provider list.
		/// </summary>
		private string _Provider;
		private string _EmailAddress;
		private EmailAttachmentType _Attachment;
		/// <summary>
		/// Stored as given, and nothing here bounds it, so zero or negative values pass through
		/// unchanged.
		/// </summary>
		private int _AttachmentLimit;
		private bool _NotificationEnabled;

		/// <summary>
		/// Leaves every field at its default: null strings, a zero limit and the enum's zero value.
		/// </summary>
		protected ContactInfoMessage()
		{

		}

		public ContactInfoMessage(string name, string cellPhone, string provider, string emailAddress, EmailAttachmentType attachments, int attachmentLimit)
		{
			_Name = name;
			_CellPhone = cellPhone;
			_Provider = provider;
			_EmailAddress = emailAddress;
			_Attachment = attachments;
			_AttachmentLimit = attachmentLimit;
			_NotificationEnabled = true;
		}

		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}

		public string CellPhone
		{
			get
			{
				return _CellPhone;
			}
			set
			{
				_CellPhone = value;
			}
		}

		public string Provider
		{
			get
			{
				return _Provider;
			}
			set
			{
				_Provider = value;
			}
		}

		public string EmailAddress
		{
			get
			{
				return _EmailAddress;
			}
			set
			{
				_EmailAddress = value;
			}
		}

		public EmailAttachmentType Attachment
		{
			get
			{
				return _Attachment;
			}
			set
			{
				_Attachment = value;
			}
		}
		public int AttachmentLimit
		{
			get
			{
				return _AttachmentLimit;
			}
			set
			{
				_AttachmentLimit = value;
			}
		}

		public bool NotificationEnabled
		{
			get
			{
				return _NotificationEnabled;
			}
			set
			{
				_NotificationEnabled = value;
			}
		}

	
	}
}
