/*
 * Keeps one client session with a camera server, published to the owning ConnectionManager and to
 * StatusChanged as a state plus a readable status line. NextConnectionState drives a cycle:
 * resolve the host by DNS, pick an IPv4 address, log in with the stored encrypted password, and on
 * success request cameras, cell providers and contact info. Failures set the Error state and, when
 * AutoReconnect is on and the user has not disconnected, arm a timer that later restarts the
 * cycle. Callbacks from the DNS lookup are marshalled back to the control's thread with
 * BeginInvoke. Incoming data messages keep a camera table keyed by ID and are forwarded to the
 * owner.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

using System.Windows.Forms;

using Selrefen.Sockets;
using Selrefen.Objects;
using Selrefen.Sounds;
using Selrefen.Common;
using Selrefen.Notifications;

namespace Garrilin.Remote
{
	public class Connection : Control
	{
		private ConnectionManager _Owner;

		private ClientConnection _Connection;
		private Timer _ConnectionTimer;

		private String _Status;
		public String Status
		{
			get { return _Status; }
		}
		public event EventHandler StatusChanged;

		/// <summary>
		/// A null format changes only the state and keeps the previous text, so a null-format call
		/// always notifies even if nothing changed. A repeated non-null text with the same state is
		/// dropped, so calling twice with "Searching for {0}..." and the same host in Resolving
		/// notifies once.
		/// </summary>
		protected void UpdateStatus(ConnectionState state, String statusFormat, params Object[] args)
		{
			String newstatus = statusFormat == null ? null : String.Format(statusFormat, args);
			if(newstatus != null && newstatus == _Status && state == _State)
			{
				return;
			}
			
			if(newstatus != null)
			{
				_Status = newstatus;
			}

			_State = state;

			_Owner.OnStatusChanged(this);

			if(StatusChanged != null)
			{
				StatusChanged(this, EventArgs.Empty);
			}
		}

		private ConnectionState _State;
		public ConnectionState State
		{
			get { return _State; }
		}

		private String _UserName;
		public String UserName
		{
			get { return _UserName; }
		}

		public bool IsGuestConnection
		{
			get { return String.Compare(_UserName, "Guest", true) == 0; }
		}

		private String _Password;
		public String EncryptedPassword
		{
			get { return _Password; }
			set { _Password = value; }
		}

		/// <summary>
		/// Decodes the stored password string as Base64, so it throws if that string is null or not
		/// Base64.
		/// </summary>
		public byte[] PasswordBytes
		{
			get { return Convert.FromBase64String(_Password); }
		}
		
		private String _Host;
		public String Host
		{
			get { return _Host; }
		}

		public IPEndPoint EndPoint
		{
			get { return _Connection.EndPoint; }
		}

		private String _SoundFile = "";
		public String SoundFile
		{
			get { return _SoundFile; }
			set { _SoundFile = value; }
		}

		private Hashtable _Cameras = new Hashtable();
		
		private bool _AutoReconnect = true;
		public bool AutoReconnect
		{
			get { return _AutoReconnect; }
			set
			{
				// Turning reconnection on while not connected starts an attempt at once rather
				// than waiting for a timer tick; turning it off cancels any pending tick.
				if(value != _AutoReconnect)
				{
					_AutoReconnect = value;

					if(!_AutoReconnect)
						_ConnectionTimer.Enabled = false;
                    else if (!IsConnected)
						OnConnectionTimer(this, EventArgs.Empty);
				}
			}
		}

		public Connection(ConnectionManager owner)
		{
			_Owner = owner;

			// The assembly list passed here is the one holding the message types, such as
			// CameraEventRequestMessage, that the client exchanges.
			_Connection = new ClientConnection(new Assembly[]{typeof(CameraEventRequestMessage).Assembly});
			_Connection.ConnectionChanged += new ConnectionChangedEventHandler(OnConnectionChanged);
			_Connection.ConnectionFailed += new ConnectionFailedEventHandler(OnConnectionFailed);
			_Connection.DataReceived += new DataReceivedEventHandler(OnDataReceived);
			_Connection.MessageReceived += new MessageReceivedEventHandler(OnMessageReceived);

			_ConnectionTimer = new Timer();
			// A Windows Forms timer ticks on the UI thread, so retry attempts run on the same
			// thread as the other handlers; 10000 ms gives one retry ten seconds after it is
			// armed.
			_ConnectionTimer.Interval = 10000;
			_ConnectionTimer.Enabled = false;
			_ConnectionTimer.Tick += new EventHandler(OnConnectionTimer);

			// A window handle must exist before BeginInvoke is used in OnEndGetHostEntry, which
			// runs off the UI thread.
			CreateHandle();
		}

		public void ConnectTo(String host, String userName, String password)
		{
			ConnectEncryptedTo(host, userName, Utils.EncryptedPassword(password));
		}

		public void ConnectEncryptedTo(String host, String userName, String password)
		{
			// Disconnect sets ManualDisconnect first, so the next step takes the Disconnected
			// branch and begins a fresh DNS lookup.
			Disconnect();

			_Host = host;
			_UserName = userName;
			_Password = password;

			NextConnectionState();
		}

		/// <summary>
		/// Stores the credentials and drops any session without starting a new one; a later Connect
		/// uses them.
		/// </summary>
		public void SetConnectionEncrypted(String host, String userName, String password)
		{
			_Host = host;
			_UserName = userName;
			_Password = password;

			Disconnect();
		}

		public bool IsConnected
		{
			get { return _State == ConnectionState.Connected; }
		}

		private void NextConnectionState()
		{
			// Each step cancels any pending retry, so a manual connect and a timer tick do not
			// both start a lookup.
			_ConnectionTimer.Enabled = false;

			switch(_State)
			{
				case ConnectionState.ManualDisconnect:
				case ConnectionState.Disconnected:
				{
					_Owner.OnConnectionStarting(this, EventArgs.Empty);

					UpdateStatus(ConnectionState.Resolving, "Searching for {0}...", _Host);
					// The host name "Example" is resolved as localhost; every other name is looked
					// up as given.
					Dns.BeginGetHostEntry(_Host == "Example" ? "localhost" : _Host, new AsyncCallback(OnEndGetHostEntry), null);
					break;
				}
				case ConnectionState.Error:
				{
					// An error text that mentions registration or the password prompts for new
					// credentials; cancelling leaves the state Disconnected and stops here.
					if(_Status.IndexOf("not registered") > 0 || _Status.IndexOf("password") > 0)
					{
						String password = "";
						bool cont = LoginForm.ShowDialog(_Status, ref _Host, ref _UserName, ref password);
						UpdateStatus(ConnectionState.Disconnected, "Disconnected from {0}.", _Host);
						if(!cont)
							break;

						_Password = Utils.EncryptedPassword(password);
					}
					else
					{
						UpdateStatus(ConnectionState.Disconnected, _Status);
					}

					// The state is now Disconnected, so this second call goes straight into the
					// lookup branch.
					NextConnectionState();
					break;
				}
			}
		}

		public void Connect()
		{
			NextConnectionState();
		}

		private void OnEndGetHostEntry(IAsyncResult result)
		{
			try
			{
				IPHostEntry ent = Dns.EndGetHostEntry(result);
				// The lookup completes on a pool thread, so both outcomes are posted back to the
				// control's thread.
				BeginInvoke(new MethodInvoker(delegate { ServerFound(SelectAddress(ent.AddressList)); }));
			}
			catch
			{
				BeginInvoke(new MethodInvoker(ServerNotFound));
			}
		}

		private void ServerNotFound()
		{
			_Owner.OnConnectionFailed(this, EventArgs.Empty);
			// A lookup that ends after a deliberate disconnect leaves it as it is.
			if(_State == ConnectionState.ManualDisconnect)
				return;
			UpdateStatus(ConnectionState.Error, "Could not connect to Garrilin on {0}.\r\nEnsure you can connect to the internet before retrying.", _Host);

			_ConnectionTimer.Enabled = _AutoReconnect;
		}

		/// <summary>
		/// Returns the first IPv4 address, or null when the host has only other families, which
		/// ServerFound reports as a bad server name.
		/// </summary>
		private IPAddress SelectAddress(IPAddress[] list)
		{
			foreach(IPAddress a in list)
			{
				if(a.AddressFamily == AddressFamily.InterNetwork)
					return a;
			}

			return null;
		}

		private void ServerFound(IPAddress server)
		{
			if(_State == ConnectionState.ManualDisconnect)
				return;
			try
			{
				if(server == null)
				{
					UpdateStatus(ConnectionState.Error, "Could not connect to Garrilin on {0}.\r\nPlease double-check the name of the Garrilin server.", _Host);

					_ConnectionTimer.Enabled = _AutoReconnect;
				}
				else if(!Utils.IsEmpty(_UserName) && !Utils.IsEmpty(_Password))
				{
					UpdateStatus(ConnectionState.Authenticating, "Connecting to {0}...", _Host);
					// The server is always reached on port 4135 at the resolved address.
					_Connection.ConnectEncrypted(new IPEndPoint(server, 4135), _UserName, _Password);
				}
				else
				{
					UpdateStatus(ConnectionState.Authenticating, "Connecting to {0}...", _Host);

					String pass = "";
					if(!LoginForm.ShowDialog(null, ref _Host, ref _UserName, ref pass))
					{
						UpdateStatus(ConnectionState.Disconnected, "Connection canceled.");
						return;
					}

					_Password = Utils.EncryptedPassword(pass);
					_Connection.ConnectEncrypted(new IPEndPoint(server, 4135), _UserName, _Password);
				}
			}
			catch
			{
				_Owner.OnConnectionFailed(this, EventArgs.Empty);
				UpdateStatus(ConnectionState.Error, "Could not connect to Garrilin on {0}.\r\nEnsure you can connect to the internet before retrying.", _Host);

				_ConnectionTimer.Enabled = _AutoReconnect;
			}
		}

		/// <summary>
		/// Tears down a live session first so the next step starts from ManualDisconnect rather
		/// than an error or connected state.
		/// </summary>
		private void Reconnect()
		{
			if(_Connection.Connected)
				Disconnect();

			NextConnectionState();
		}

		public void Disconnect()
		{
			// Setting ManualDisconnect before closing the socket makes OnConnectionChanged ignore
			// the resulting drop and keeps OnConnectionFailed from replacing the status with an
			// error.
			UpdateStatus(ConnectionState.ManualDisconnect, "Disconnected from {0}.", _Host);
			_ConnectionTimer.Enabled = false;
			_Connection.Disconnect();
		}

		protected override void Dispose(bool disposing)
		{
			_ConnectionTimer.Dispose();
			_Connection.Dispose();
			base.Dispose(disposing);
		}

		private void OnConnectionChanged(Object sender, ConnectionChangedEventArgs e)
		{
			// A drop in the default, Disconnected or ManualDisconnect state is expected and
			// ignored; any other drop is reported and, with AutoReconnect on, a retry is scheduled.
			if(!e.Connected)
			{
				switch(_State)
				{
					case default(ConnectionState):
					case ConnectionState.Disconnected:
					case ConnectionState.ManualDisconnect:
					{
						break;
					}
					default:
					{
						UpdateStatus(ConnectionState.Disconnected, "Disconnected from {0}.", _Host);
						_ConnectionTimer.Enabled = _AutoReconnect;
						break;
					}
				}
			}
			else
			{
				// The enumeration requests are sent only after authentication because
				// EnumerateCameras and EnumerateProviders throw unless State is Connected, which
				// the preceding UpdateStatus sets.
				if(e.Authenticated)
				{
					UpdateStatus(ConnectionState.Connected, "Successfully connected to {0}.", _Host);

					EnumerateCameras();
					EnumerateProviders();
					RequestContactInfo();
					_Owner.OnConnectionComplete(this, EventArgs.Empty);
				}
				else if(e.Connected)
				{
					UpdateStatus(ConnectionState.Authenticating, "Connecting to {0}...", _Host);
				}
			}
		}

		private void OnConnectionFailed(Object sender, ConnectionFailedEventArgs e)
		{
			_Owner.OnConnectionFailed(this, EventArgs.Empty);
			// A failure after a deliberate or already reported disconnect keeps its existing
			// status, and after a deliberate one no retry follows; the server's own reason is shown
			// only when the error came from the server.
			if(_State != ConnectionState.Disconnected && _State != ConnectionState.ManualDisconnect)
				UpdateStatus(ConnectionState.Error, "Could not connect to Garrilin on {0}.\r\n{1}", _Host, e.GarrilinError ? e.Reason : "The Garrilin server may be firewalled or shut down.");

			_ConnectionTimer.Enabled = _AutoReconnect && _State != ConnectionState.ManualDisconnect;
		}

		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			switch(e.Message.MessageType)
			{
				case MessageType.Shutdown:
				{
					UpdateStatus(ConnectionState.Disconnected, "Garrilin server {0} has been shut down", _Host);
					_ConnectionTimer.Enabled = _AutoReconnect;
					break;
				}
				case MessageType.Disconnect:
				{
					UpdateStatus(ConnectionState.Disconnected, "The administrator of {0} forced you to disconnect.", _Host);
					// Going through the property also stops the timer, so no retry follows until
					// reconnection is turned back on.
					AutoReconnect = false;
					_ConnectionTimer.Enabled = false;
					break;
				}
			}
		}

		private void OnDataReceived(Object sender, DataReceivedEventArgs e)
		{
			if(e.Data is CameraEventMessage)
			{
				// Camera events are dropped entirely, without sound or queueing, when the
				// notifications preference is off.
				if(Startup.StartupMain.Preferences.AllowNotifications)
				{
					SoundManager.PlaySound(_SoundFile);

					CameraEventMessage evt = e.Data as CameraEventMessage;
					Startup.StartupMain.Animate();
					Startup.StartupMain.EventManager.QueueCameraEvent(this, evt);
				}
			}
			else if(e.Data is CameraEventResponseMessage)
			{
				OnCameraEventResponse(e.Data as CameraEventResponseMessage);
			}
			else if(e.Data is CameraInformationMessage)
			{
				OnCameraInformation(e.Data as CameraInformationMessage);
			}
			else if(e.Data is CameraFrameMessage)
			{
				CameraFrameMessage msg = e.Data as CameraFrameMessage;
				// The camera is looked up by ID in the table filled by camera information
				// messages; a frame for an ID not yet seen is dropped.
				CameraDevice camera = (CameraDevice)_Cameras[msg.CameraID];
				if(camera != null)
					_Owner.OnCameraFrame(this, new CameraFrameEventArgs(camera, msg.State, msg.LocalTime, msg.Frame, msg.CanView));
			}
			else if(e.Data is ContactInfoMessage)
			{
				ContactInfoMessage info = e.Data as ContactInfoMessage;
				_Owner.OnContactInfo(this, info);
			}
			else if(e.Data is CellProviderResponseMessage)
			{
				CellProviderResponseMessage msg = e.Data as CellProviderResponseMessage;
				_Owner.OnCellProviderInfo(this, msg);
			}
		}

		public void RequestEventEmail(CameraEventMessage evt)
		{
			if(!IsConnected)
				throw new Exception("Cannot request email; not connected to server.");

			// Only the event ID is sent; the reply arrives later as a CameraEventResponseMessage
			// in OnDataReceived.
			_Connection.BeginSendData(new CameraEventRequestMessage(evt.EventID));
		}

		public void RequestContactInfo()
		{
			_Connection.BeginSendData(new ContactInfoRequestMessage());
		}

		public void UpdateContactInfo(String email, EmailAttachmentType attachments, int attachmentLimit, String cellPhone, String provider)
		{
			_Connection.BeginSendData(new ContactInfoMessage(_UserName, cellPhone, provider, email, attachments, attachmentLimit));
		}

		public void UpdateContactInfo(ContactInfoMessage msg)
		{
			_Connection.BeginSendData(msg);
		}

		protected void OnCameraEventResponse(CameraEventResponseMessage msg)
		{
			_Owner.OnCameraEventResponse(this, new CameraEventResponseArgs(msg));
		}

		/// <summary>
		/// The first message for an ID creates the device; later ones update schedule, state and
		/// name in place, so one CameraDevice object per ID lives for the whole connection.
		/// </summary>
		protected void OnCameraInformation(CameraInformationMessage msg)
		{
			CameraDevice camera = (CameraDevice)_Cameras[msg.CameraID];

			if(camera == null)
			{
				camera = new CameraDevice(this, msg.CameraID, msg.CameraName, msg.ScheduleText, msg.State);
				_Cameras[msg.CameraID] = camera;
			}

			camera.ScheduleText = msg.ScheduleText;
			camera.State = msg.State;
			camera.Name = msg.CameraName;

			_Owner.OnCameraInformation(this, new CameraInformationEventArgs(camera));
		}

		public ArrayList CameraList()
		{
			// ArrayList.Sort uses each CameraDevice's IComparable ordering and returns a copy, so
			// callers can change the list without touching the table.
			ArrayList all = new ArrayList(_Cameras.Values);
			all.Sort();
			return all;
		}

		public CameraDevice CameraByID(int id)
		{
			return (CameraDevice)_Cameras[id];
		}

		public void EnumerateCameras()
		{
			if(!IsConnected)
				throw new Exception("Cannot request camera information; not connected to server.");

			_Connection.BeginSendData(new CameraInformationRequestMessage());
		}

		public void EnumerateProviders()
		{
			if(!IsConnected)
				throw new Exception("Cannot request cell provider information; not connected to server.");

			_Connection.BeginSendData(new CellProviderRequestMessage());
		}

		public void RequestFrame(CameraDevice camera)
		{
			if(camera == null)
				throw new Exception("Cannot request live view; no camera was specified.");
			
			if(!IsConnected)
				throw new Exception("Cannot request camera view; not connected to server.");

			if(!camera.IsConnected)
				throw new Exception("Cannot request camera view; the camera is not connected.");

			_Connection.BeginSendData(new CameraFrameRequestMessage(camera.CameraID));
		}

		private void OnConnectionTimer(Object sender, EventArgs e)
		{
			// The timer is one-shot: it disables itself and is re-armed only by a later failure or
			// drop.
			_ConnectionTimer.Enabled = false;

			if(!_Connection.Connected)
				Reconnect();
		}
	}
}
