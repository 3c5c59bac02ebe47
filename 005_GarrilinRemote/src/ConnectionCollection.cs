/*
 * Keeps the connections that belong to one ConnectionManager. New connections come either from a
 * login dialog or from explicit details. Removing a connection disconnects it, drops its host from
 * the saved server preferences and notifies the owner.
 */
namespace Garrilin.Remote
{
	using System;

	public class ConnectionCollection : System.Collections.CollectionBase
	{
		private ConnectionManager _Owner;

		public ConnectionCollection(ConnectionManager owner)
		{
			_Owner = owner;
		}

		public Connection this[int index]{get{return (Connection)InnerList[index];}}

		public Connection Add()
		{
			// a special form will be placed over the window, requesting for login info.
			string host = "";
			string userName = "";
			string password = "";

			// If the dialog is cancelled, this returns null and adds nothing. Otherwise the
			// password is encrypted before the overload below receives it.
			if(LoginForm.ShowDialog(null, ref host, ref userName, ref password) == false)
				return null;

			return Add(host, userName, Selrefen.Common.Utils.EncryptedPassword(password), true);
		}
			
		public Connection Add(string host, string userName, string password, bool autoConnect)
		{
			Connection conn = new Connection(_Owner);

			conn.AutoReconnect = autoConnect;

			// With autoConnect the connection connects at once; without it, the details are only
			// stored.
			if(autoConnect)
				conn.ConnectEncryptedTo(host, userName, password);
			else
				conn.SetConnectionEncrypted(host, userName, password);

			InnerList.Add(conn);

			return conn;
		}

		public void Remove(Connection conn)
		{
			Startup.StartupMain.Preferences.Servers.Remove(conn.Host);
			conn.Disconnect();
			InnerList.Remove(conn);

			// The owner is told only after the connection has left the list.
			_Owner.OnStatusChanged(conn);
			_Owner.OnConnectionRemoved(conn, EventArgs.Empty);
		}
	}
}
