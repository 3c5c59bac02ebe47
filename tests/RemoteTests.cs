using System;
using System.IO;
using Garrilin.Remote;
using Selrefen.Common;
using Selrefen.Interop;
using Selrefen.Notifications;
using Selrefen.ObjectData;
using Xunit;

namespace Garrilin.Tests
{
	using Process = System.Diagnostics.Process;
	using GarrilinStartup = Selrefen.Garrilin.Startup;
	using RemoteStartup = Garrilin.Remote.Startup;

	/// <summary>
	/// Garrilin Remote, started as its Main starts it (hidden with /start), against Garrilin started
	/// in the same process, which serves it on its fixed port.
	/// </summary>
	public class RemoteTests
	{
		static RemoteStartup StartRemote()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetDirectoryName(ObjectStoreTests.TempPath("x")));
			RemoteStartup remote = new RemoteStartup(new MainHandle(), new string[] { "/start" });
			// The constructor logs a failed start and returns.
			Assert.NotNull(remote.ConnectionManager);
			return remote;
		}

		static Connection AddServer(RemoteStartup remote, string user, string password, bool autoReconnect)
		{
			return remote.ConnectionManager.Connections.Add("localhost", user, Utils.EncryptedPassword(password), autoReconnect);
		}

		/// <summary>Adds the server as the user and waits until the user's contact information has come.</summary>
		static Connection LogIn(RemoteStartup remote, string user, string password)
		{
			ContactInfoMessage info = null;
			remote.ConnectionManager.ContactInfoReceived += delegate(object s, ContactInfoMessage e) { info = e; };
			Connection connection = AddServer(remote, user, password, true);
			Assert.True(SocketTests.WaitUntil(() => info != null), connection.Status);
			return connection;
		}

		static void Stop(RemoteStartup remote, UserAccount ann)
		{
			if (remote != null)
				remote.Shutdown();
			NotifyTests.Delete(ann);
			GarrilinStartup.Dispose();
		}

		[Fact]
		public void RemoteLogsInAndReceivesTheCamerasAndTheContactsInformation()
		{
			RemoteStartup remote = null;
			UserAccount ann = null;
			try
			{
				NotifyTests.StartGarrilin(8841);
				ann = NotifyTests.RemoteContact("RemoteAnn", "ann pass", DateTime.Now.DayOfWeek);
				remote = StartRemote();
				ConnectionManager manager = remote.ConnectionManager;
				bool complete = false;
				string camera = null;
				ContactInfoMessage info = null;
				manager.ConnectionComplete += delegate { complete = true; };
				manager.CameraInformationReceived += delegate(object s, CameraInformationEventArgs e) { camera = e.Camera.Name; };
				manager.ContactInfoReceived += delegate(object s, ContactInfoMessage e) { info = e; };
				Connection connection = AddServer(remote, "RemoteAnn", "ann pass", true);

				Assert.True(SocketTests.WaitUntil(() => complete && camera != null && info != null), connection.Status);
				Assert.Equal(ConnectionState.Connected, connection.State);
				Assert.Equal(AllConnectionState.Connected, manager.State);
				Assert.Equal("Test Camera", camera);
				Assert.Equal("remoteann@example.com", info.EmailAddress);
				Assert.True(GarrilinStartup.StartupMain.NotifyManager.IsConnected(ann));
			}
			finally
			{
				Stop(remote, ann);
			}
		}

		[Fact]
		public void RemoteDisconnectedByTheUserDoesNotRetryTheAttemptThatFailedMeanwhile()
		{
			RemoteStartup remote = null;
			try
			{
				remote = StartRemote();
				// No Garrilin runs, so the attempt fails; its failure is still queued when the user disconnects.
				Connection connection = AddServer(remote, "RemoteAnn", "ann pass", true);
				Assert.True(SocketTests.WaitUntil(() => connection.State == ConnectionState.Authenticating), connection.Status);
				// The second one's address is found while the user disconnects it.
				Connection looking = AddServer(remote, "RemoteBob", "bob pass", true);
				System.Threading.Thread.Sleep(1000);
				connection.Disconnect();
				looking.Disconnect();
				SocketTests.WaitUntil(() => connection.State != ConnectionState.ManualDisconnect || looking.State != ConnectionState.ManualDisconnect, 12);
				Assert.Equal(ConnectionState.ManualDisconnect, connection.State);
				Assert.Equal(ConnectionState.ManualDisconnect, looking.State);
			}
			finally
			{
				Stop(remote, null);
			}
		}

		[Fact]
		public void RecordedEventReachesRemoteWhichGetsItsVideoMailedOnRequest()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process mail = DataTests.StartMailServer(folder, 8843);
			RemoteStartup remote = null;
			UserAccount ann = null;
			try
			{
				NotifyTests.StartGarrilin(8843);
				ann = NotifyTests.RemoteContact("RemoteAnn", "ann pass", DateTime.Now.DayOfWeek);
				remote = StartRemote();
				Connection connection = LogIn(remote, "RemoteAnn", "ann pass");
				Garrilin.Remote.CameraEventEventArgs received = null;
				remote.EventManager.CameraEventReceived += delegate(object s, Garrilin.Remote.CameraEventEventArgs e) { received = e; };

				CameraEvent evt = NotifyTests.RecordEvent();
				Assert.True(SocketTests.WaitUntil(() => received != null));
				Assert.Same(connection, received.Connection);
				Assert.Equal(evt.PrimaryKey, received.CameraEvent.EventID);
				Assert.Equal("Test Camera", received.CameraEvent.CameraName);

				CameraEventResponseMessage response = null;
				remote.ConnectionManager.CameraEventResponse += delegate(object s, CameraEventResponseArgs e) { response = e.Message; };
				connection.RequestEventEmail(received.CameraEvent);
				Assert.True(SocketTests.WaitUntil(() => response != null));
				Assert.True(response.Success, response.Message);
				Assert.Equal(evt.PrimaryKey, response.EventID);
				Assert.Equal(new string[] { "remoteann@example.com|Garrilin: motion detected by Test Camera|" + Path.GetFileName(evt.VideoFileName) },
					NotifyTests.Received(folder, 1));
			}
			finally
			{
				Stop(remote, ann);
				DataTests.Stop(mail);
			}
		}

		[Fact]
		public void ContactInformationChangedInRemoteIsStoredByGarrilinExceptTheSharedGuests()
		{
			RemoteStartup remote = null;
			UserAccount ann = null;
			CellProvider carrier = null;
			UserNotificationSchedule guestAccess = null;
			try
			{
				NotifyTests.StartGarrilin(8844);
				ann = NotifyTests.RemoteContact("RemoteAnn", "ann pass", DateTime.Now.DayOfWeek);
				carrier = new CellProvider("RemoteCarrier", "{0}@sms.example.com");
				UserAccount guest = UserAccount.Guest;
				guest.Password = "guest pass";
				guestAccess = guest.Schedules.Add(null);
				guestAccess.Elements.Add(DateTime.Now.DayOfWeek, TimeSpan.Zero, TimeSpan.FromDays(1));
				guestAccess.RemoteEnabled = true;
				remote = StartRemote();
				Connection connection = LogIn(remote, "RemoteAnn", "ann pass");
				bool changed = false;
				GarrilinStartup.StartupMain.NotifyManager.UserInfoChanged += delegate { changed = true; };

				connection.UpdateContactInfo("ann.new@example.com", EmailAttachmentType.Video, 5242880, "5559876543", "remotecarrier");
				Assert.True(SocketTests.WaitUntil(() => changed));
				Assert.Equal("ann.new@example.com", ann.EmailAddress);
				Assert.Equal(EmailAttachmentType.Video, ann.Attachment);
				Assert.Equal(5242880, ann.AttachmentLimit);
				Assert.Equal("5559876543", ann.CellPhone);
				Assert.Same(carrier, ann.Provider);

				// A guest's change is dropped: the contact information asked for after it is unchanged.
				Connection asGuest = LogIn(remote, "Guest", "guest pass");
				ContactInfoMessage info = null;
				remote.ConnectionManager.ContactInfoReceived += delegate(object s, ContactInfoMessage e) { info = e; };
				asGuest.UpdateContactInfo("guest.new@example.com", EmailAttachmentType.Video, 0, "", "");
				asGuest.RequestContactInfo();
				Assert.True(SocketTests.WaitUntil(() => info != null));
				Assert.Equal("Guest", info.Name);
				Assert.NotEqual("guest.new@example.com", info.EmailAddress);
				Assert.NotEqual("guest.new@example.com", guest.EmailAddress);
			}
			finally
			{
				Stop(remote, ann);
				NotifyTests.Delete(carrier, guestAccess);
			}
		}
	}
}
