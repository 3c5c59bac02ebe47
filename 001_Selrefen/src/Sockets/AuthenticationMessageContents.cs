/*
 * The client's log-on: the user name and the encrypted password.
 */
using System.IO;

namespace Selrefen.Sockets
{
	public class AuthenticationMessageContents : MessageContents
	{
		private string _UserName;
		private string _Password;

		public AuthenticationMessageContents(string userName, string password) : base(MessageType.Authenticate)
		{
			_UserName = userName;
			_Password = password;
		}

		public string UserName
		{
			get
			{
				return _UserName;
			}
		}

		public string Password
		{
			get
			{
				return _Password;
			}
		}

		protected override void WriteBody(BinaryWriter writer)
		{
			WriteString(writer, _UserName);
			WriteString(writer, _Password);
		}

		protected override void ReadBody(BinaryReader reader)
		{
			_UserName = reader.ReadString();
			_Password = reader.ReadString();
		}
	}
}
