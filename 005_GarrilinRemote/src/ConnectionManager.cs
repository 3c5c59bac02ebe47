/*
 * Keeps one connection per saved server and passes their events on to the viewer. The constructor
 * adds a connection for each server in the startup preferences. Stop disconnects each connection,
 * writes its settings back into those same preferences and disposes it, so it belongs at shutdown
 * after all other use. State and ConnectedCount are worked out afresh on every read from the
 * current connection states. Each internal On method raises its public event and does nothing when
 * there are no subscribers.
 */
using System;

using Selrefen.Common;
using Selrefen.Notifications;

namespace Garrilin.Remote
{
	[CreationDate("12/11/2004")]
	[Author(Authors.Jimmy)]
	public class ConnectionManager
	{
		#region Members

		private ConnectionCollection _Connections;

		#endregion

		#region Constructors

		public ConnectionManager()
		{
			this._Connections = new ConnectionCollection( this );

			foreach ( ServerPreferences s in Startup.StartupMain.Preferences.Servers )
			{
				Connection c = this._Connections.Add( s.ServerAddress, s.UserName, s.Password, s.AutoConnect );
				c.SoundFile = s.SoundFile;
			}
		}

		public void Stop()
		{
			ServerPreferencesCollection serverPrefs = Startup.StartupMain.Preferences.Servers;

			// Cleared first so that afterwards the saved list holds exactly the connections
			// present now, with no entries left over from startup.
			serverPrefs.Clear();

			foreach ( Connection connection in _Connections )
			{
				connection.Disconnect();
				serverPrefs.Add( connection.Host, connection.UserName, connection.PasswordBytes, connection.SoundFile, connection.AutoReconnect );
				connection.Dispose();
			}

			// Drops the disposed connections so that Connections, State and ConnectedCount no
			// longer see them.
			_Connections.Clear();
		}

		#endregion

		#region Public Properties

		public ConnectionCollection Connections
		{
			get { return _Connections; }
		}

		public AllConnectionState State
		{
			get
			{
				// A connection in Error with AutoReconnect counts as an error; one without
				// AutoReconnect counts as a manual disconnect.
				int connected = 0, disconnected = 0, manual = 0, errors = 0, count = _Connections.Count ;

				foreach ( Connection c in _Connections )
					switch ( c.State )
					{
						case ConnectionState.Error:
							if ( c.AutoReconnect )
								++errors ;
							else
								++manual ;
							break;
						case ConnectionState.Connected:
							++connected ;
							break;
						case ConnectionState.ManualDisconnect:
							++manual ;
							break;
						case ConnectionState.Disconnected:
							++disconnected ;
							break;
						// A single connection that is still resolving or authenticating makes the
						// whole result Connecting, whatever the other connections are doing.
						case ConnectionState.Resolving:
						case ConnectionState.Authenticating:
							return AllConnectionState.Connecting;
						default:
							break;
					}

				// Checked in order: all errors gives Errors; all disconnected, or all manual,
				// gives Disconnected; all connected, or (with more than one server) every server
				// connected or manual, gives Connected; anything else gives Connecting. For
				// example, with two connected servers and one manual server, 2+1 equals 3, which
				// gives Connected, while a single manual server gives Disconnected. With no
				// connections, count is 0, errors equals count, and the result is Errors.
				if ( errors == count )
					return AllConnectionState.Errors ;
				else if (disconnected == count || manual == count)
					return AllConnectionState.Disconnected ;
				else if (connected == count || (count > 1 && connected+manual == count))
					return AllConnectionState.Connected ;
				else
					return AllConnectionState.Connecting ;
			}
		}

		public int ConnectedCount
		{
			get
			{
				int count = 0 ;

				foreach ( Connection c in _Connections )
					if ( c.State == ConnectionState.Connected )
						++count ;

				return count ;
			}
		}

		#endregion

		#region StatusChanged

		public event EventHandler StatusChanged ;

		/// <summary>
		/// The changed connection is the sender, and handlers get no other details.
		/// </summary>
		internal void OnStatusChanged( Connection connection)
		{
			if ( StatusChanged != null )
				StatusChanged(connection, EventArgs.Empty);
		}

		#endregion

		#region Events

		#region CameraFrame

		/// <summary>
		/// With no handlers, the frame is disposed here instead of being left undisposed. With
		/// handlers, the frame goes to them and is not disposed here.
		/// </summary>
		internal void OnCameraFrame(object sender, CameraFrameEventArgs e)
		{
			if (CameraFrameReceived != null)
				CameraFrameReceived(sender, e);
			else
				e.Frame.Dispose();
		}

		public event CameraFrameEventHandler CameraFrameReceived;

		#endregion

		#region CameraInformationReceived

		internal void OnCameraInformation( object sender, CameraInformationEventArgs e )
		{
			if (CameraInformationReceived != null)
				CameraInformationReceived( sender, e ) ;
		}

		public event CameraInformationEventHandler CameraInformationReceived;

		#endregion

		#region ContactInfoReceived

		internal void OnContactInfo(object sender, ContactInfoMessage e)
		{
			if (ContactInfoReceived != null)
				ContactInfoReceived(sender, e);
		}

		public event ContactInfoEventHandler ContactInfoReceived;

		#endregion

		#region CellProviderInfoReceived

		internal void OnCellProviderInfo(object sender, CellProviderResponseMessage e)
		{
			if (CellProviderInfoReceived != null)
				CellProviderInfoReceived(sender, e);
		}

		public event CellProviderInfoEventHandler CellProviderInfoReceived;

		#endregion
				
		#region ConnectionStarting

		internal void OnConnectionStarting(object sender, EventArgs e)
		{
			if (ConnectionStarting != null)
				ConnectionStarting(sender, e);
		}

		public event EventHandler ConnectionStarting;

		#endregion

		#region ConnectionFailed

		internal void OnConnectionFailed(object sender, EventArgs e)
		{
			if (ConnectionFailed != null)
				ConnectionFailed(sender, e);
		}

		public event EventHandler ConnectionFailed;

		#endregion

		#region ConnectionComplete

		internal void OnConnectionComplete(object sender, EventArgs e)
		{
			if (ConnectionComplete!= null)
				ConnectionComplete(sender, e);
		}

		public event EventHandler ConnectionComplete;

		#endregion
		
		#region CameraEventResponse

		internal void OnCameraEventResponse(object sender, CameraEventResponseArgs e)
		{
			if (CameraEventResponse!= null)
				CameraEventResponse(sender, e);
		}

		public event CameraEventResponseHandler CameraEventResponse;

		#endregion

		#region ConnectionRemoved

		/// <summary>
		/// As with the other forwarders, the original sender is passed through unchanged, so
		/// handlers can tell which connection the event came from.
		/// </summary>
		internal void OnConnectionRemoved(object sender, EventArgs e)
		{
			if (ConnectionRemoved != null)
				ConnectionRemoved(sender, e);
		}

		public event EventHandler ConnectionRemoved;

		#endregion

		#endregion
	}
}
