using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Garrilin.Remote
{
	/// <summary>
	/// The remembered connection settings for one server.
	/// </summary>
	[NonRoot]
	public class ServerPreferences : SerializableObject
	{
		protected ServerPreferences()
		{
		}
		public ServerPreferences(string serverAddress, string userName, byte[] password, string soundFile, bool connect)
		{
			_ServerAddress = serverAddress;
			_UserName = userName;
			if(password != null && password.Length > 0)
				_Password = Convert.ToBase64String(password);
			else
				_Password = "";

			_SoundFile = soundFile;
			_AutoConnect = connect;
		}
		/// <summary>
		/// Indicates whether or not Garrilin Remote should go ahead and connect to this server without pestering the user.
		/// </summary>
		private bool _AutoConnect;
		public bool AutoConnect
		{
			get { return _AutoConnect; }
			set
			{
				_AutoConnect = value;
				MarkDirty();
			}
		}
		/// <summary>
		/// The address to use for connecting.
		/// </summary>
		private string _ServerAddress;
		public string ServerAddress
		{
			get { return _ServerAddress; }
			set
			{
				_ServerAddress = value;
				MarkDirty();
			}
		}
		/// <summary>
		/// The username for the connection to _ServerAddress
		/// </summary>
		private string _UserName;
		public string UserName
		{
			get { return _UserName; }
			set
			{
				_UserName = value;
				MarkDirty();
			}
		}
		/// <summary>
		/// The encoded password.
		/// </summary>
		private string _Password;
		public string Password
		{
			get { return _Password; }
			set
			{
				_Password = value;
				MarkDirty();
			}
		}
		/// <summary>
		/// If empty, no sound is generated when notifications arrive from this server.
		/// </summary>
		private string _SoundFile = "";
		public string SoundFile
		{
			get { return _SoundFile; }
			set
			{
				_SoundFile = value;
				MarkDirty();
			}
		}
	}

	/// <summary>
	/// A collection of ServerPreferences objects owned by the Preferences object.
	/// </summary>
	/// <seealso cref="ServerPreferences"/>
	public class ServerPreferencesCollection : SerializableObjectCollection
	{
		public ServerPreferencesCollection(Preferences owner) : base(owner, typeof(ServerPreferences))
		{
			_Owner = owner;
		}
		public ServerPreferences Add(string serverAddress, string userName, byte[] password, string soundFile, bool connect)
		{
			ServerPreferences server = new ServerPreferences(serverAddress, userName, password, soundFile, connect);
			Add(server);
			return server;
		}
		public void Remove(string serverAddress)
		{
			for(int i = Count - 1; i >=0; i--)
				if(((ServerPreferences)InnerList[i]).ServerAddress == serverAddress)
				{
					RemoveAt(i);
					return;
				}
		}
		private Preferences _Owner;
	}
}
