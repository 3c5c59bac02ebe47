using System;
using System.IO;
using System.Net;
using Selrefen.DirectShow;
using Selrefen.Garrilin;
using Selrefen.Interop;
using Selrefen.Notifications;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Selrefen.Sockets;
using Xunit;

namespace Garrilin.Tests
{
	using Process = System.Diagnostics.Process;

	public class NotifyTests
	{
		/// <summary>
		/// Starts Garrilin as the program does, hidden in the tray, with its data and logs in a new
		/// folder, its mail going to the local SMTP server on the port and the stand-in camera ready
		/// to record at once. Returns the camera.
		/// </summary>
		internal static CameraInformation StartGarrilin(int mailPort)
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
			Startup.BasePath = folder;
			Startup.Create(new MainHandle(), StartupMode.StartHidden);
			Preferences prefs = Startup.StartupMain.Preferences;
			prefs.EmailServer = "127.0.0.1";
			prefs.EmailPort = mailPort;
			prefs.EmailAddress = "garrilin@example.com";
			CameraInformation camera = CameraDevice.FindDevice(CaptureDevice.FindDevices()[0].DevicePath).Camera;
			camera.WarmUpSeconds = 0;
			camera.TrailingSeconds = 1;
			return camera;
		}

		/// <summary>Moves the stand-in camera's picture until it records an event, and waits for its end.</summary>
		internal static CameraEvent RecordEvent()
		{
			CameraEvent recorded = null;
			bool ended = false;
			EventHandler<CameraEventEventArgs> handler = delegate(object s, CameraEventEventArgs e)
			{
				recorded = e.CameraEvent;
				ended = e.Complete;
				CaptureDevice.Motion = false;
			};
			CameraManager cameras = Startup.StartupMain.CameraManager;
			cameras.CameraEventNotification += handler;
			CaptureDevice.Motion = true;
			try
			{
				Assert.True(SocketTests.WaitUntil(() => ended), "no event was recorded");
			}
			finally
			{
				CaptureDevice.Motion = false;
				cameras.CameraEventNotification -= handler;
			}
			return recorded;
		}

		/// <summary>
		/// The mails the SMTP server took, as "recipients|subject|attachments", sorted, once there are
		/// at least count of them and no more came for a moment.
		/// </summary>
		internal static string[] Received(string folder, int count)
		{
			string file = Path.Combine(folder, "received.txt");
			SocketTests.WaitUntil(() => File.Exists(file) && File.ReadAllLines(file).Length >= count, 10);
			ControlPaintTests.Pump(500);
			string[] lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
			Array.Sort(lines);
			return lines;
		}

		/// <summary>A contact told by email about the camera (null for all cameras) all day on the day.</summary>
		internal static UserAccount Contact(string name, CameraInformation camera, DayOfWeek day)
		{
			UserAccount account = new UserAccount(name, "", null, name.ToLower() + "@example.com");
			UserNotificationSchedule schedule = account.Schedules.Add(camera);
			schedule.Elements.Add(day, TimeSpan.Zero, TimeSpan.FromDays(1));
			schedule.EmailEnabled = true;
			return account;
		}

		internal static void Delete(params SerializableObject[] objects)
		{
			foreach (SerializableObject o in objects)
				if (o != null)
					o.Delete();
		}

		[Fact]
		public void ContactWhoseScheduleCoversTheEventIsMailedAndOneWhoseScheduleDoesNotIsNot()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process mail = DataTests.StartMailServer(folder, 8831);
			UserAccount ann = null, bob = null;
			try
			{
				StartGarrilin(8831);
				ann = Contact("NotifyAnn", null, DateTime.Now.DayOfWeek);
				bob = Contact("NotifyBob", null, DateTime.Now.AddDays(3).DayOfWeek);
				CameraEvent evt = RecordEvent();

				string snapshot = Path.GetFileName(evt.ImageFileName);
				Assert.Equal(new string[] { "notifyann@example.com|Garrilin: motion detected by Test Camera|" + snapshot }, Received(folder, 1));
				Assert.Equal(string.Format("Garrilin: motion detected by Test Camera\nMotion was detected by Test Camera at {0}.", evt.StartTime),
					File.ReadAllText(Path.Combine(folder, "message.txt")).Replace("\r\n", "\n").TrimEnd('\n'));
				Assert.Equal(File.ReadAllBytes(evt.ImageFileName), File.ReadAllBytes(Path.Combine(folder, snapshot)));
			}
			finally
			{
				Delete(ann, bob);
				Startup.Dispose();
				DataTests.Stop(mail);
			}
		}

		[Fact]
		public void OnlySchedulesForTheEventsCameraWithAlertsOnAreToldAndEachContactOnce()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process mail = DataTests.StartMailServer(folder, 8832);
			CameraInformation yard = null;
			UserAccount cara = null, dan = null, eve = null, fay = null;
			CellProvider carrier = null;
			try
			{
				CameraInformation camera = StartGarrilin(8832);
				DayOfWeek today = DateTime.Now.DayOfWeek;
				yard = new CameraInformation("NotifyYard");
				cara = Contact("NotifyCara", yard, today);
				dan = Contact("NotifyDan", camera, today);
				UserNotificationSchedule remoteOnly = (UserNotificationSchedule)dan.Schedules[0];
				remoteOnly.EmailEnabled = false;
				remoteOnly.RemoteEnabled = true;
				eve = Contact("NotifyEve", null, today);
				eve.Schedules.Add(camera).Elements.Add(today, TimeSpan.Zero, TimeSpan.FromDays(1));
				((UserNotificationSchedule)eve.Schedules[1]).EmailEnabled = true;
				carrier = new CellProvider("NotifyCarrier", "{0}@sms.example.com");
				fay = new UserAccount("NotifyFay", "5551234567", carrier, "fay@example.com");
				UserNotificationSchedule cell = fay.Schedules.Add(camera);
				cell.Elements.Add(today, TimeSpan.Zero, TimeSpan.FromDays(1));
				cell.CellEnabled = true;
				CameraEvent evt = RecordEvent();

				Assert.Equal(new string[]
					{
						"5551234567@sms.example.com|Garrilin|",
						"notifyeve@example.com|Garrilin: motion detected by Test Camera|" + Path.GetFileName(evt.ImageFileName)
					}, Received(folder, 2));
			}
			finally
			{
				Delete(cara, dan, eve, fay, yard, carrier);
				Startup.Dispose();
				DataTests.Stop(mail);
			}
		}

		[Fact]
		public void EventMailCarriesTheVideoOrSnapshotThatFitsTheContactsLimit()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process mail = DataTests.StartMailServer(folder, 8833);
			UserAccount hal = null, ivy = null, jay = null, kay = null;
			try
			{
				StartGarrilin(8833);
				DayOfWeek today = DateTime.Now.DayOfWeek;
				hal = Contact("NotifyHal", null, today);
				hal.Attachment = EmailAttachmentType.Video;
				((UserNotificationSchedule)hal.Schedules[0]).CustomEmailSubject = "Hal, look";
				ivy = Contact("NotifyIvy", null, today);
				ivy.Attachment = EmailAttachmentType.Video;
				ivy.AttachmentLimit = 10000;
				jay = Contact("NotifyJay", null, today);
				jay.Attachment = EmailAttachmentType.None;
				kay = Contact("NotifyKay", null, today);
				kay.AttachmentLimit = 100;
				CameraEvent evt = RecordEvent();
				long snapshotSize = new FileInfo(evt.ImageFileName).Length, videoSize = new FileInfo(evt.VideoFileName).Length;
				Assert.True(100 < snapshotSize && snapshotSize <= 10000 && 10000 < videoSize, snapshotSize + " " + videoSize);

				string subject = "Garrilin: motion detected by Test Camera|";
				string video = Path.GetFileName(evt.VideoFileName), snapshot = Path.GetFileName(evt.ImageFileName);
				Assert.Equal(new string[]
					{
						"notifyhal@example.com|Hal, look|" + video,
						"notifyivy@example.com|" + subject + snapshot,
						"notifyjay@example.com|" + subject,
						"notifykay@example.com|" + subject
					}, Received(folder, 4));
				Assert.Equal(File.ReadAllBytes(evt.VideoFileName), File.ReadAllBytes(Path.Combine(folder, video)));
			}
			finally
			{
				Delete(hal, ivy, jay, kay);
				Startup.Dispose();
				DataTests.Stop(mail);
			}
		}

		[Fact]
		public void InvitationAndStealthModePasswordAreMailed()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process mail = DataTests.StartMailServer(folder, 8834);
			UserAccount lou = null;
			try
			{
				StartGarrilin(8834);
				lou = new UserAccount("NotifyLou", "", null, "lou@example.com");
				lou.Password = "lou's pass";
				Startup.StartupMain.NotifyManager.SendInviteEmail(lou);
				Assert.Equal(new string[] { "lou@example.com|Invitation to Garrilin Remote|" }, Received(folder, 1));
				string text = File.ReadAllText(Path.Combine(folder, "message.txt"));
				Assert.Contains("User name: NotifyLou", text);
				Assert.Contains("Password: lou's pass", text);

				Preferences prefs = Startup.StartupMain.Preferences;
				prefs.StealthEmail = "owner@example.com";
				prefs.StealthPassword = "hide me";
				Startup.StartupMain.NotifyManager.SendStealthModePassword();
				Assert.Contains("owner@example.com|Your Garrilin Stealth Mode password|", Received(folder, 2));
				Assert.Contains("hide me", File.ReadAllText(Path.Combine(folder, "message.txt")));
			}
			finally
			{
				Delete(lou);
				Startup.Dispose();
				DataTests.Stop(mail);
			}
		}

		/// <summary>A contact with the password who may use Garrilin Remote all day on the day.</summary>
		internal static UserAccount RemoteContact(string name, string password, DayOfWeek day)
		{
			UserAccount account = Contact(name, null, day);
			UserNotificationSchedule schedule = (UserNotificationSchedule)account.Schedules[0];
			schedule.EmailEnabled = false;
			schedule.RemoteEnabled = true;
			account.Password = password;
			return account;
		}

		static ClientConnection Login(string name, string password)
		{
			ClientConnection client = new ClientConnection(typeof(ContactInfoMessage).Assembly);
			client.Connect(new IPEndPoint(IPAddress.Loopback, NotifyManager.RemotePort), name, password);
			return client;
		}

		[Fact]
		public void RemoteContactLogsInIsListedAsConnectedAndGetsItsContactInformation()
		{
			UserAccount mae = null;
			try
			{
				StartGarrilin(8835);
				NotifyManager notify = Startup.StartupMain.NotifyManager;
				mae = RemoteContact("NotifyMae", "mae pass", DateTime.Now.DayOfWeek);
				UserAccount connected = null;
				notify.UserConnected += delegate(object s, UserAccountEventArgs e) { connected = e.Account; };
				using (ClientConnection client = Login("NotifyMae", "mae pass"))
				{
					object reply = null;
					client.DataReceived += delegate(object s, DataReceivedEventArgs e) { reply = e.Data; };
					Assert.True(SocketTests.WaitUntil(() => client.Authenticated && connected != null));
					Assert.Same(mae, connected);
					Assert.True(notify.IsConnected(mae));

					client.BeginSendData(new ContactInfoRequestMessage());
					Assert.True(SocketTests.WaitUntil(() => reply != null));
					ContactInfoMessage info = Assert.IsType<ContactInfoMessage>(reply);
					Assert.Equal("NotifyMae", info.Name);
					Assert.Equal("notifymae@example.com", info.EmailAddress);

					foreach (System.Net.Sockets.Socket socket in notify.ActiveConnections(mae))
						notify.Disconnect(socket);
					Assert.True(SocketTests.WaitUntil(() => !client.Connected && !notify.IsConnected(mae)));
				}
			}
			finally
			{
				Delete(mae);
				Startup.Dispose();
			}
		}

		[Fact]
		public void ContactWhoTurnsNotificationsOffInGarrilinRemoteIsNotMailedButStillToldRemotely()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process mail = DataTests.StartMailServer(folder, 8837);
			UserAccount pia = null, quinn = null;
			try
			{
				StartGarrilin(8837);
				DayOfWeek today = DateTime.Now.DayOfWeek;
				pia = Contact("NotifyPia", null, today);
				quinn = RemoteContact("NotifyQuinn", "quinn pass", today);
				((UserNotificationSchedule)quinn.Schedules[0]).EmailEnabled = true;
				using (ClientConnection client = Login("NotifyQuinn", "quinn pass"))
				{
					object reply = null;
					client.DataReceived += delegate(object s, DataReceivedEventArgs e) { reply = e.Data; };
					Assert.True(SocketTests.WaitUntil(() => client.Authenticated));
					client.BeginSendData(new ContactInfoRequestMessage());
					Assert.True(SocketTests.WaitUntil(() => reply != null));
					ContactInfoMessage info = Assert.IsType<ContactInfoMessage>(reply);
					Assert.True(info.NotificationEnabled);
					info.NotificationEnabled = false;
					client.BeginSendData(info);
					Assert.True(SocketTests.WaitUntil(() => !quinn.NotificationEnabled));

					CameraEvent evt = RecordEvent();
					Assert.True(SocketTests.WaitUntil(() => reply is CameraEventMessage));
					Assert.Equal(new string[] { "notifypia@example.com|Garrilin: motion detected by Test Camera|" + Path.GetFileName(evt.ImageFileName) },
						Received(folder, 1));
				}
			}
			finally
			{
				Delete(pia, quinn);
				Startup.Dispose();
				DataTests.Stop(mail);
			}
		}

		[Fact]
		public void RemoteLoginIsRefusedForAWrongPasswordAnUnknownNameAndNoRemoteScheduleNow()
		{
			UserAccount ned = null, ola = null;
			try
			{
				StartGarrilin(8836);
				ned = RemoteContact("NotifyNed", "ned pass", DateTime.Now.DayOfWeek);
				ola = RemoteContact("NotifyOla", "ola pass", DateTime.Now.AddDays(3).DayOfWeek);
				UserNotificationSchedule emailOnly = ola.Schedules.Add(null);
				emailOnly.Elements.Add(DateTime.Now.DayOfWeek, TimeSpan.Zero, TimeSpan.FromDays(1));
				emailOnly.EmailEnabled = true;
				ClientConnection[] clients = { Login("NotifyNed", "ned Pass"), Login("NotifyNobody", "ned pass"), Login("NotifyOla", "ola pass") };
				string[] reasons = new string[clients.Length];
				for (int i = 0; i < clients.Length; i++)
				{
					int n = i;
					clients[i].ConnectionFailed += delegate(object s, ConnectionFailedEventArgs e) { reasons[n] = e.Reason; };
				}
				Assert.True(SocketTests.WaitUntil(() => Array.IndexOf(reasons, null) < 0));
				Assert.Equal(new string[]
					{
						"The user name or password is not correct.",
						"The user \"NotifyNobody\" is not registered on this Garrilin server.",
						"None of your notification schedules allows Garrilin Remote access at this time."
					}, reasons);
				foreach (ClientConnection client in clients)
				{
					Assert.False(client.Authenticated);
					client.Dispose();
				}
				Assert.False(Startup.StartupMain.NotifyManager.IsConnected(ned));
			}
			finally
			{
				Delete(ned, ola);
				Startup.Dispose();
			}
		}
	}
}
