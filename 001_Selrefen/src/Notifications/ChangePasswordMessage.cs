/*
 * Carries a user name with the current and new password strings for a password change. The class
 * stores the strings exactly as passed and does no encryption or comparison itself.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
	[Serializable]
	[CreationDate("4/14/2005")]
	[Author(Authors.LorraRel)]
	[NonCached]
	public class ChangePasswordMessage:SerializableObject
	{
		/// <summary>
		/// These fields have no access modifier, so they are private.
		/// </summary>
		string _Name;
		string _EncryptedPassword;
		string _NewEncryptedPassword;

		protected ChangePasswordMessage()
		{

		}

		
		public ChangePasswordMessage(string name, string encryptedPassword, string newEncryptedPassword)
		{
			_Name = name;
			_EncryptedPassword = encryptedPassword;
			_NewEncryptedPassword = newEncryptedPassword;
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

		public string EncryptedPassword
		{
			get
			{
				return _EncryptedPassword;
			}
			set
			{
				_EncryptedPassword = value;
			}
		}

		public string NewEncryptedPassword
		{
			get
			{
				return _NewEncryptedPassword;
			}
			set
			{
				_NewEncryptedPassword = value;
			}
		}

	}
}
