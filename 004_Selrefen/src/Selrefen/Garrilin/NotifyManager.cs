/*
 * Tells the contacts about camera events and serves Garrilin Remote. When a camera has recorded an
 * event, each contact whose notification schedule covers that camera and that time gets an email
 * (with the snapshot or the video as the contact's attachment settings allow) and a text message
 * through the carrier's email gateway unless the contact has turned those off, and the event on
 * each of the contact's Garrilin Remote connections. Mail goes through the server of the email
 * settings.
 * Garrilin Remote connects on port 4135 with a contact's name and password while one of the
 * contact's schedules with Remote access is active. It asks for the cameras, a camera's live frame
 * (seen only while a schedule with Remote access covers that camera), the cell providers, the
 * contact's own settings (and changes them), and an email of an event.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Notifications;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Selrefen.Sockets;

namespace Selrefen.Garrilin
{
	using Mail = Selrefen.Mail.Mail;
	using Attachment = Selrefen.Mail.Attachment;
	using MailSentEventArgs = Selrefen.Mail.MailSentEventArgs;
	using MailSentEventHandler = Selrefen.Mail.MailSentEventHandler;
	using EmailAttachment = Selrefen.Notifications.EmailAttachmentType;

	public class NotifyManager
	{
		public const int RemotePort = 4135;

		private const string EventSubject = "Garrilin: motion detected by {0}";
		private const string EventBody = "Motion was detected by {0} at {1}.";
		private const string CellSubject = "Garrilin";
		private const string CellBody = "Motion: {0} at {1:t}";
		private const string InviteBody = "You are invited to watch the cameras of Garrilin on {0} with Garrilin Remote.\r\n\r\n" +
			"In Garrilin Remote, connect to this Garrilin server:\r\n\r\nServer: {0} ({1})\r\nUser name: {2}\r\nPassword: {3}\r\n";

		private AsyncInvoker _Invoker = new AsyncInvoker();
		private ServerConnection _Server;
		private Hashtable _Connections = new Hashtable();	// Socket => RemoteUser
		private Hashtable _Frames = new Hashtable();		// CameraDevice => the box its frames are shown in
		private ArrayList _MailSchedules;					// the schedules with email or cell alerts; null to be found again
		private bool _Enabled = true;

		public event UserAccountEventHandler UserConnected;
		public event UserAccountEventHandler UserDisconnected;
		public event UserAccountEventHandler UserInfoChanged;

		public NotifyManager()
		{
			// The Guest contact is always there, so that it can be given a password and schedules.
			UserAccount guest = UserAccount.Guest;

			Startup.StartupMain.CameraManager.CameraEventNotification += new EventHandler<CameraEventEventArgs>(OnCameraEvent);
			NotificationForm.ActionClick += new ActionClickEventHandler(OnActionClick);

			_Server = new ServerConnection(RemotePort, typeof(CameraEventRequestMessage).Assembly);
			_Server.ConnectionRequest += new ConnectionRequestEventHandler(OnConnectionRequest);
			_Server.ConnectionClosed += new ConnectionClosedEventHandler(OnConnectionClosed);
			_Server.DataReceived += new DataReceivedEventHandler(OnDataReceived);
			_Server.Start();
		}

		public void Shutdown()
		{
			Startup.StartupMain.CameraManager.CameraEventNotification -= new EventHandler<CameraEventEventArgs>(OnCameraEvent);
			NotificationForm.ActionClick -= new ActionClickEventHandler(OnActionClick);
			_Server.ConnectionClosed -= new ConnectionClosedEventHandler(OnConnectionClosed);
			_Server.Dispose();
			foreach (FastImageBox box in _Frames.Values)
			{
				Startup.StartupMain.CameraManager.RemovePreviewBox(box);
				box.Dispose();
			}
			_Frames.Clear();
			_Invoker.Dispose();
		}

		/// <summary>
		/// Whether contacts are told about camera events.
		/// </summary>
		public bool Enabled
		{
			get { return _Enabled; }
			set { _Enabled = value; }
		}

		/// <summary>
		/// Whether the event folder's drive has the room to record. With warn, the user is told when
		/// it has not, or when the events use more than the disk usage limit.
		/// </summary>
		public bool CheckFreeSpace(bool warn)
		{
			long limit = Startup.StartupMain.Preferences.DiskUsageLimit;
			if (!DataManager.EnoughFreeSpace)
			{
				if (warn)
					Show(string.Format("Only {0} MB are free for the events in {1}; Garrilin needs more than {2} MB to record. Free some disk space or choose another event folder on the Setup tab.",
						DataManager.FreeSpaceMB, CameraEvent.EventBasePath, DataManager.MinimumFreeSpaceMB), MessageBoxIcon.Warning);
				return false;
			}
			if (warn && limit >= 0 && DataManager.TotalDiskUsage > limit)
				Show(string.Format("The events use {0}, more than the limit of {1} set on the Setup tab.",
					ControlUtils.SizeText(DataManager.TotalDiskUsage), ControlUtils.SizeText(limit)), MessageBoxIcon.Warning);
			return true;
		}

		/// <summary>
		/// The notification schedules have changed.
		/// </summary>
		public void InvalidateSchedule()
		{
			_MailSchedules = null;
		}

		#region Camera events

		private void OnCameraEvent(object sender, CameraEventEventArgs e)
		{
			if (_Enabled && e.Complete && !e.CameraEvent.IsDeleted)
				Notify(e.CameraEvent);
		}

		private void Notify(CameraEvent evt)
		{
			CameraInformation camera = evt.Camera.Camera;
			string name = CameraName(evt);

			if (_MailSchedules == null)
			{
				_MailSchedules = new ArrayList();
				foreach (UserNotificationSchedule schedule in ObjectCache.FindAll(typeof(UserNotificationSchedule)))
					if (schedule.EmailEnabled || schedule.CellEnabled)
						_MailSchedules.Add(schedule);
			}

			ArrayList emailed = new ArrayList(), texted = new ArrayList();
			foreach (UserNotificationSchedule schedule in _MailSchedules)
			{
				UserAccount account = schedule.Account;
				if (schedule.IsDeleted || account == null || !account.NotificationEnabled || !Covers(schedule, camera, evt.StartTime))
					continue;
				if (schedule.EmailEnabled && !emailed.Contains(account) && Mail.IsValidAddress(account.EmailAddress))
				{
					emailed.Add(account);
					SendOrShow(EventMail(account.EmailAddress, schedule.CustomEmailSubject, schedule.CustomEmailBody, account.Attachment, account.AttachmentLimit, evt));
				}
				if (schedule.CellEnabled && !texted.Contains(account) && account.FormattedCellAddress != null)
				{
					texted.Add(account);
					Mail mail = new Mail();
					mail.To = account.FormattedCellAddress;
					mail.Subject = Utils.IsEmpty(schedule.CustomCellSubject) ? CellSubject : schedule.CustomCellSubject;
					mail.Body = Utils.IsEmpty(schedule.CustomCellBody) ? string.Format(CellBody, name, evt.StartTime) : schedule.CustomCellBody;
					SendOrShow(mail);
				}
			}

			ArrayList remote = new ArrayList();
			foreach (UserNotificationSchedule schedule in UserNotificationSchedule.FindAll(evt.StartTime))
				if (schedule.RemoteEnabled && Covers(schedule, camera, evt.StartTime) && !remote.Contains(schedule.Account))
					remote.Add(schedule.Account);
			CameraEventMessage message = null;
			foreach (RemoteUser user in _Connections.Values)
			{
				if (!remote.Contains(user.Account))
					continue;
				if (message == null)
					message = new CameraEventMessage(evt.PrimaryKey, name, evt.StartTime, evt.MotionArea, Snapshot(evt));
				_Server.BeginSendData(message, user.Socket);
			}
			if (message != null && message.Image != null)
				message.Image.Dispose();
		}

		private static bool Covers(UserNotificationSchedule schedule, CameraInformation camera, DateTime time)
		{
			return (camera == null || schedule.Camera == null || schedule.Camera == camera) && schedule.Elements.Find(time) != null;
		}

		private static string CameraName(CameraEvent evt)
		{
			CameraDevice device = evt.Camera;
			return device.Camera != null ? device.Camera.Name : device.DisplayName;
		}

		private static Bitmap Snapshot(CameraEvent evt)
		{
			try
			{
				using (Image image = Image.FromFile(evt.ImageFileName))
					return new Bitmap(image);
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion

		#region Email

		/// <summary>
		/// Sends the events to the addresses; the attachment says which of their files go along.
		/// Throws when email is not set up or there is nobody to send to.
		/// </summary>
		public void SendEventEmail(string to, string cc, string subject, string body, EmailAttachment attachment, ArrayList attachments)
		{
			Mail mail = new Mail();
			mail.To = to;
			mail.CC = cc;
			mail.Subject = subject;
			mail.Body = body;
			foreach (CameraEventAttachment a in attachments)
			{
				string file = attachment == EmailAttachment.Video ? a.Event.VideoFileName : attachment == EmailAttachment.Image ? a.Event.ImageFileName : null;
				if (file != null)
					mail.AddAttachment(new Attachment(file, a.AttachmentName + Path.GetExtension(file)));
			}
			Send(mail, null);
		}

		/// <summary>
		/// Mails the contact how to connect with Garrilin Remote.
		/// </summary>
		public void SendInviteEmail(UserAccount account)
		{
			Mail mail = new Mail();
			mail.To = account.EmailAddress;
			mail.Subject = "Invitation to Garrilin Remote";
			mail.Body = string.Format(InviteBody, Dns.GetHostName(), Utils.FindMyIPAddress(), account.Name, account.Password);
			SendOrShow(mail);
		}

		/// <summary>
		/// Mails the Stealth Mode password to the address kept with it.
		/// </summary>
		public void SendStealthModePassword()
		{
			Preferences prefs = Startup.StartupMain.Preferences;
			if (Utils.IsEmpty(prefs.StealthEmail) || Utils.IsEmpty(prefs.StealthPassword))
				return;
			Mail mail = new Mail();
			mail.To = prefs.StealthEmail;
			mail.Subject = "Your Garrilin Stealth Mode password";
			mail.Body = string.Format("The password that brings Garrilin back from Stealth Mode is: {0}", prefs.StealthPassword);
			SendOrShow(mail);
		}

		private static Mail EventMail(string to, string subject, string body, EmailAttachment attachment, int limit, CameraEvent evt)
		{
			string name = CameraName(evt);
			Mail mail = new Mail();
			mail.To = to;
			mail.Subject = Utils.IsEmpty(subject) ? string.Format(EventSubject, name) : subject;
			mail.Body = Utils.IsEmpty(body) ? string.Format(EventBody, name, evt.StartTime) : body;

			// The video goes when it is within the limit (0 is none), else the snapshot when it is.
			string file = null;
			if (attachment == EmailAttachment.Video && Fits(evt.VideoFileName, limit))
				file = evt.VideoFileName;
			else if (attachment != EmailAttachment.None && Fits(evt.ImageFileName, limit))
				file = evt.ImageFileName;
			if (file != null)
				mail.AddAttachment(new Attachment(file, Path.GetFileName(file)));
			return mail;
		}

		private static bool Fits(string file, int limit)
		{
			return File.Exists(file) && (limit == 0 || new FileInfo(file).Length <= limit);
		}

		/// <summary>
		/// Sends the mail from the address of the email settings through their server. When it has
		/// gone or failed, done is called on this thread; without done, a failure is shown.
		/// </summary>
		private void Send(Mail mail, MailSentEventHandler done)
		{
			Preferences prefs = Startup.StartupMain.Preferences;
			if (Utils.IsEmpty(prefs.EmailServer) || !Mail.IsValidAddress(prefs.EmailAddress))
				throw new Exception("Email is not set up. Enter your mail server and email address in Email Settings on the Setup tab.");
			if (Mail.ExtractAddresses(mail.To).Count == 0)
				throw new Exception(string.Format("\"{0}\" is not an email address to send to.", mail.To));
			mail.From = prefs.EmailAddress;
			mail.Tag = done;
			mail.MailSent += new MailSentEventHandler(OnMailSent);
			mail.BeginSend(prefs.EmailServer, prefs.EmailPort, Utils.IsEmpty(prefs.EmailUsername) ? null : prefs.EmailUsername, prefs.EmailPassword);
		}

		private void SendOrShow(Mail mail)
		{
			try
			{
				Send(mail, null);
			}
			catch (Exception e)
			{
				Show(string.Format("The email \"{0}\" could not be sent.\r\n{1}", mail.Subject, e.Message), MessageBoxIcon.Error);
			}
		}

		private void OnMailSent(object sender, MailSentEventArgs e)
		{
			_Invoker.AsyncInvoke(new MailSentEventHandler(MailSent), sender, e);
		}

		private void MailSent(object sender, MailSentEventArgs e)
		{
			MailSentEventHandler done = e.Mail.Tag as MailSentEventHandler;
			if (done != null)
				done(this, e);
			else if (!e.Successful)
				Show(string.Format("The email \"{0}\" to {1} could not be sent.\r\n{2}", e.Mail.Subject, e.Mail.To, e.Message), MessageBoxIcon.Error);
		}

		private static void Show(string message, MessageBoxIcon icon)
		{
			NotificationForm.ShowNotification(new NotificationMessage(message, icon));
		}

		#endregion

		#region Garrilin Remote

		public bool IsConnected(UserAccount account)
		{
			return ActiveConnections(account) != null;
		}

		/// <summary>
		/// The sockets the contact is connected on, or null for none.
		/// </summary>
		public ICollection ActiveConnections(UserAccount account)
		{
			ArrayList sockets = new ArrayList();
			foreach (RemoteUser user in _Connections.Values)
				if (user.Account == account)
					sockets.Add(user.Socket);
			return sockets.Count == 0 ? null : sockets;
		}

		public string RemoteServerName(Socket socket)
		{
			IPEndPoint endPoint = (IPEndPoint)socket.RemoteEndPoint;
			IPHostEntry host = _Server.CachedReverseLookup(endPoint);
			return host != null ? host.HostName : endPoint.Address.ToString();
		}

		public DateTime RemoteConnectionTime(Socket socket)
		{
			return ((RemoteUser)_Connections[socket]).Since;
		}

		public void Disconnect(Socket socket)
		{
			_Server.Disconnect(socket);
		}

		private void OnConnectionRequest(object sender, ConnectionRequestEventArgs e)
		{
			UserAccount account = UserAccount.Find(e.Username);
			if (account == null)
				e.Reason = string.Format("The user \"{0}\" is not registered on this Garrilin server.", e.Username);
			else if (!account.ValidateEncryptedPassword(e.Password))
				e.Reason = "The user name or password is not correct.";
			else if (!HasRemoteAccess(account, null, DateTime.Now))
				e.Reason = "None of your notification schedules allows Garrilin Remote access at this time.";
			else
			{
				e.Accept = true;
				RemoteUser user = new RemoteUser(account, e.Socket);
				_Connections[e.Socket] = user;
				OnUserConnection(user, true);
			}
		}

		private void OnConnectionClosed(object sender, ConnectionClosedEventArgs e)
		{
			RemoteUser user = FindUser(e.EndPoint);
			if (user == null)
				return;
			_Connections.Remove(user.Socket);
			OnUserConnection(user, false);
		}

		private void OnUserConnection(RemoteUser user, bool connected)
		{
			UserAccountEventHandler handler = connected ? UserConnected : UserDisconnected;
			if (handler != null)
				handler(this, new UserAccountEventArgs(user.Account, connected));
			string message = connected ? "{0} connected from {1} with Garrilin Remote." : "{0} disconnected from Garrilin Remote.";
			NotificationForm.ShowNotification(new UserNotificationMessage(user.Account.PrimaryKey,
				string.Format(message, user.Account.Name, ((IPEndPoint)user.EndPoint).Address), user.Account.UserImageFileName, connected));
		}

		/// <summary>
		/// "Disconnect this person" on the pop-up of a contact who connected.
		/// </summary>
		private void OnActionClick(object sender, ActionClickEventArgs e)
		{
			UserNotificationMessage message = e.Notification as UserNotificationMessage;
			if (message == null)
				return;
			foreach (RemoteUser user in _Connections.Values)
				if (user.Account.PrimaryKey == message.UserId)
					Disconnect(user.Socket);
			e.DismissNotification = true;
		}

		private RemoteUser FindUser(EndPoint endPoint)
		{
			foreach (RemoteUser user in _Connections.Values)
				if (user.EndPoint.Equals(endPoint))
					return user;
			return null;
		}

		private static bool HasRemoteAccess(UserAccount account, CameraInformation camera, DateTime time)
		{
			foreach (UserNotificationSchedule schedule in account.Schedules)
				if (schedule.RemoteEnabled && Covers(schedule, camera, time))
					return true;
			return false;
		}

		private void OnDataReceived(object sender, DataReceivedEventArgs e)
		{
			RemoteUser user = FindUser(e.EndPoint);
			if (user == null)
				return;
			object data = e.Data;
			if (data is CameraInformationRequestMessage)
				SendCameras(user);
			else if (data is CameraFrameRequestMessage)
				SendFrame(user, ((CameraFrameRequestMessage)data).CameraID);
			else if (data is CellProviderRequestMessage)
				Reply(user, new CellProviderResponseMessage(ProviderNames()));
			else if (data is ContactInfoRequestMessage)
				Reply(user, ContactInfo(user.Account));
			else if (data is ContactInfoMessage)
				UpdateContact(user.Account, (ContactInfoMessage)data);
			else if (data is CameraEventRequestMessage)
				EmailEvent(user, ((CameraEventRequestMessage)data).EventID);
		}

		private void Reply(RemoteUser user, SerializableObject message)
		{
			_Server.BeginSendData(message, user.Socket);
		}

		private void SendCameras(RemoteUser user)
		{
			foreach (CameraInformation camera in ObjectCache.FindAll(typeof(CameraInformation)))
			{
				bool monitored = false;
				foreach (CameraDevice device in camera.CameraDevices)
					monitored |= device.CanMonitor;
				if (monitored)
					Reply(user, new CameraInformationMessage(camera.PrimaryKey, camera.Name, camera.ScheduleInfo, State(camera)));
			}
		}

		private void SendFrame(RemoteUser user, int cameraID)
		{
			CameraInformation camera = (CameraInformation)ObjectCache.CacheForType(typeof(CameraInformation)).Lookup(cameraID);
			if (camera == null || camera.IsDeleted)
			{
				Reply(user, new CameraFrameMessage(cameraID, CameraConnectionState.Removed, null, DateTime.Now, false));
				return;
			}
			bool canView = HasRemoteAccess(user.Account, camera, DateTime.Now);
			CameraDevice device = camera.ConnectedDevice;
			Reply(user, new CameraFrameMessage(cameraID, State(camera), canView && device != null ? Frame(device) : null, DateTime.Now, canView));
		}

		private CameraConnectionState State(CameraInformation camera)
		{
			foreach (CameraDevice device in camera.CameraDevices)
				if (device.IsConnecting)
					return CameraConnectionState.Connecting;
			if (camera.ConnectedDevice == null)
				return CameraConnectionState.Disconnected;
			bool active = Startup.StartupMain.CameraManager.IsMonitoring && camera.ShouldMonitorNow;
			if (camera.Schedule == null)
				return active ? CameraConnectionState.ManualActive : CameraConnectionState.ManualInactive;
			return active ? CameraConnectionState.ScheduledActive : CameraConnectionState.ScheduledInactive;
		}

		/// <summary>
		/// The device's latest frame: the camera manager shows its frames in a box kept for Garrilin
		/// Remote from the first request on.
		/// </summary>
		private Bitmap Frame(CameraDevice device)
		{
			CameraManager cameras = Startup.StartupMain.CameraManager;
			FastImageBox box = (FastImageBox)_Frames[device];
			if (box == null)
			{
				box = new FastImageBox();
				_Frames[device] = box;
				cameras.AddPreviewBox(box, device, false);
			}
			return box.Image == cameras.NoCamera ? null : box.Image;
		}

		private static string ProviderNames()
		{
			ArrayList providers = ObjectCache.FindAll(typeof(CellProvider));
			providers.Sort();
			string[] names = new string[providers.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = ((CellProvider)providers[i]).Name;
			return string.Join(";", names);
		}

		private static ContactInfoMessage ContactInfo(UserAccount account)
		{
			ContactInfoMessage info = new ContactInfoMessage(account.Name, account.CellPhone, account.Provider == null ? null : account.Provider.Name,
				account.EmailAddress, account.Attachment, account.AttachmentLimit);
			info.NotificationEnabled = account.NotificationEnabled;
			return info;
		}

		private void UpdateContact(UserAccount account, ContactInfoMessage info)
		{
			if (account.IsGuest)
				return;
			CellProvider provider = null;
			foreach (CellProvider p in ObjectCache.FindAll(typeof(CellProvider)))
				if (String.Compare(p.Name, info.Provider, true) == 0)
					provider = p;
			account.EmailAddress = info.EmailAddress;
			account.CellPhone = info.CellPhone;
			account.Provider = provider;
			account.Attachment = info.Attachment;
			account.AttachmentLimit = info.AttachmentLimit;
			account.NotificationEnabled = info.NotificationEnabled;
			if (UserInfoChanged != null)
				UserInfoChanged(this, new UserAccountEventArgs(account, true));
		}

		/// <summary>
		/// Mails the event's video (or its snapshot, as the contact's limit allows) to the contact
		/// and answers whether it went.
		/// </summary>
		private void EmailEvent(RemoteUser user, int eventID)
		{
			UserAccount account = user.Account;
			CameraEvent evt = (CameraEvent)ObjectCache.CacheForType(typeof(CameraEvent)).Lookup(eventID);
			string problem;
			if (evt == null || evt.IsDeleted)
				problem = "The event is no longer on the Garrilin server.";
			else if (!Mail.IsValidAddress(account.EmailAddress))
				problem = "No email address is set for you on the Garrilin server.";
			else
			{
				try
				{
					Send(EventMail(account.EmailAddress, null, null, EmailAttachment.Video, account.AttachmentLimit, evt),
						delegate(object sender, MailSentEventArgs e)
						{
							Reply(user, new CameraEventResponseMessage(eventID, e.Successful, e.Successful ? "Email sent." : e.Message));
						});
					return;
				}
				catch (Exception e)
				{
					problem = e.Message;
				}
			}
			Reply(user, new CameraEventResponseMessage(eventID, false, problem));
		}

		private class RemoteUser
		{
			public UserAccount Account;
			public Socket Socket;
			public EndPoint EndPoint;
			public DateTime Since = DateTime.Now;

			public RemoteUser(UserAccount account, Socket socket)
			{
				Account = account;
				Socket = socket;
				EndPoint = socket.RemoteEndPoint;
			}
		}

		#endregion
	}
}
