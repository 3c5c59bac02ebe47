using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Notifications;
using Selrefen.ObjectData;
using Selrefen.Sockets;
using Xunit;

namespace Garrilin.Tests
{
	public class SocketTests
	{
		/// <summary>
		/// Pumps window messages (the connections' events come through them) until done or the time is out.
		/// </summary>
		internal static bool WaitUntil(Func<bool> done, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return true;
		}

		static UserAccount _Ann;

		/// <summary>
		/// A server on a free port whose owner accepts Ann with her password, as the program's owner decides.
		/// </summary>
		static ServerConnection StartServer(Action<Socket> accepted)
		{
			if (_Ann == null)
			{
				_Ann = new UserAccount("SocketAnn");
				_Ann.Password = "secret";
			}
			ServerConnection server = new ServerConnection(0, typeof(ContactInfoMessage).Assembly);
			server.ConnectionRequest += delegate(object s, ConnectionRequestEventArgs e)
			{
				if (e.Username != _Ann.Name || !_Ann.ValidateEncryptedPassword(e.Password))
				{
					e.Reason = "The user name or password is not correct.";
					return;
				}
				e.Accept = true;
				if (accepted != null)
					accepted(e.Socket);
			};
			server.Start();
			return server;
		}

		static ClientConnection Connect(ServerConnection server, string password)
		{
			ClientConnection client = new ClientConnection(typeof(ContactInfoMessage).Assembly);
			client.Connect(new IPEndPoint(IPAddress.Loopback, server.Port), "SocketAnn", password);
			return client;
		}

		[Fact]
		public void ServerAcceptsTheRightPasswordAndRejectsAWrongOneWithItsReason()
		{
			using (ServerConnection server = StartServer(null))
			using (ClientConnection right = Connect(server, "secret"))
			using (ClientConnection wrong = Connect(server, "guess"))
			{
				bool authenticated = false;
				right.ConnectionChanged += delegate(object s, ConnectionChangedEventArgs e) { authenticated |= e.Authenticated; };
				ConnectionFailedEventArgs failed = null;
				wrong.ConnectionFailed += delegate(object s, ConnectionFailedEventArgs e) { failed = e; };

				Assert.True(WaitUntil(() => authenticated && failed != null));
				Assert.True(right.Authenticated);
				Assert.Equal("The user name or password is not correct.", failed.Reason);
				Assert.True(failed.GarrilinError);
				Assert.True(WaitUntil(() => !wrong.Connected));
				Assert.False(wrong.Authenticated);
			}
		}

		[Fact]
		public void DataLargerThanOneChunkCrossesBothWaysIntact()
		{
			Socket remote = null;
			using (ServerConnection server = StartServer(s => remote = s))
			using (ClientConnection client = Connect(server, "secret"))
			{
				object atServer = null, atClient = null;
				server.DataReceived += delegate(object s, DataReceivedEventArgs e) { atServer = e.Data; };
				client.DataReceived += delegate(object s, DataReceivedEventArgs e) { atClient = e.Data; };
				Assert.True(WaitUntil(() => client.Authenticated && remote != null));

				StringBuilder name = new StringBuilder();
				for (int i = 0; name.Length < 40000; i++)
					name.Append(i).Append(i % 7 == 0 ? " <&> " : "-");
				client.BeginSendData(new ContactInfoMessage(name.ToString(), "5551234567", "Carrier", "ann@example.com", EmailAttachmentType.Image, 3));

				Bitmap frame = new Bitmap(200, 160);
				Random random = new Random(1);
				for (int x = 0; x < frame.Width; x++)
					for (int y = 0; y < frame.Height; y++)
						frame.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
				MemoryStream jpeg = new MemoryStream();
				NotificationBase.SaveImage(jpeg, frame);
				Assert.True(jpeg.Length > 16384);
				DateTime time = new DateTime(2005, 3, 4, 5, 6, 7);
				server.BeginSendData(new CameraFrameMessage(7, CameraConnectionState.ScheduledActive, frame, time, true), remote);

				Assert.True(WaitUntil(() => atServer != null && atClient != null, 90));
				ContactInfoMessage contact = Assert.IsType<ContactInfoMessage>(atServer);
				Assert.Equal(name.ToString(), contact.Name);
				Assert.Equal("ann@example.com", contact.EmailAddress);
				Assert.Equal(EmailAttachmentType.Image, contact.Attachment);

				CameraFrameMessage received = Assert.IsType<CameraFrameMessage>(atClient);
				Assert.Equal(7, received.CameraID);
				Assert.Equal(time, received.LocalTime);
				jpeg.Position = 0;
				using (Bitmap expected = NotificationBase.LoadImage(jpeg))
				{
					Assert.Equal(expected.Size, received.Frame.Size);
					for (int x = 0; x < expected.Width; x += 7)
						for (int y = 0; y < expected.Height; y += 5)
							Assert.Equal(expected.GetPixel(x, y), received.Frame.GetPixel(x, y));
				}
			}
		}

		[Fact]
		public void ServerReadsAMessageSplitOverTwoReadsAndTwoMessagesInOneRead()
		{
			bool accepted = false;
			using (ServerConnection server = StartServer(s => accepted = true))
			using (TcpClient raw = new TcpClient("127.0.0.1", server.Port))
			{
				ArrayList types = new ArrayList();
				server.MessageReceived += delegate(object s, MessageReceivedEventArgs e) { types.Add(e.Message.MessageType); };
				raw.ReceiveTimeout = 20000;
				NetworkStream stream = raw.GetStream();
				BinaryReader reader = new BinaryReader(stream);
				// The server may ping at any time; the client passes over pings.
				Func<string, MessageContents> read = delegate(string key)
				{
					MessageContents m;
					do
						m = MessageContents.ReadMessage(reader, key);
					while (m.MessageType == MessageType.Ping);
					return m;
				};
				// The server accepts a new socket within a second of its connection.
				Thread.Sleep(1500);
				string clientKey = ServerConnection.RandomKey();
				// Session keys are random throughout, so 300 of them do not repeat.
				Hashtable keys = new Hashtable();
				for (int i = 0; i < 300; i++)
					keys[ServerConnection.RandomKey()] = true;
				Assert.Equal(300, keys.Count);
				byte[] hello = new SecureDataMessageContents(clientKey).GetBytes("Selrefen, LLC");
				stream.Write(hello, 0, 6);
				Thread.Sleep(300);
				stream.Write(hello, 6, hello.Length - 6);
				string serverKey = ((SecureDataMessageContents)read(clientKey)).Message;

				MemoryStream joined = new MemoryStream();
				byte[] auth = new AuthenticationMessageContents("SocketAnn", Utils.EncryptedPassword("secret")).GetBytes(clientKey);
				byte[] ping = new MessageContents(MessageType.Ping).GetBytes(clientKey);
				joined.Write(auth, 0, auth.Length);
				joined.Write(ping, 0, ping.Length);
				stream.Write(joined.ToArray(), 0, (int)joined.Length);
				Assert.True(WaitUntil(() => accepted && types.Contains(MessageType.Ping)));
				Assert.Equal(MessageType.Connected, read(serverKey).MessageType);
				Assert.Equal(new object[] { MessageType.Message, MessageType.Authenticate, MessageType.Ping }, types.ToArray());
			}
		}

		[Fact]
		public void ServerDropsAClientThatVanishedWithoutDisconnectingAndStillAcceptsANewLogin()
		{
			using (ServerConnection server = StartServer(null))
			using (TcpClient vanished = new TcpClient("127.0.0.1", server.Port))
			{
				server.ConnectionTimeout = TimeSpan.FromSeconds(1);
				IPEndPoint closed = null;
				server.ConnectionClosed += delegate(object s, ConnectionClosedEventArgs e) { closed = e.EndPoint; };
				IPEndPoint endPoint = (IPEndPoint)vanished.Client.LocalEndPoint;
				// The server accepts a new socket within a second of its connection; the client then goes as a killed one does.
				Thread.Sleep(1500);
				vanished.Close();

				Assert.True(WaitUntil(() => closed != null));
				Assert.Equal(endPoint, closed);
				using (ClientConnection client = Connect(server, "secret"))
					Assert.True(WaitUntil(() => client.Authenticated));
			}
		}

		[Fact]
		public void ServerShutdownEndsTheClientsConnection()
		{
			ServerConnection server = StartServer(null);
			using (ClientConnection client = Connect(server, "secret"))
			{
				bool down = false;
				client.ConnectionChanged += delegate(object s, ConnectionChangedEventArgs e) { down |= !e.Connected; };
				Assert.True(WaitUntil(() => client.Authenticated));

				server.Dispose();
				Assert.True(WaitUntil(() => down && !client.Connected));
				Assert.False(client.Authenticated);
			}
		}

		[Fact]
		public void NotificationFormShowsAMessageAndRaisesDismissedWhenClosed()
		{
			NotificationMessage message = new NotificationMessage("Camera 1 lost its connection.", MessageBoxIcon.Warning);
			DismissedEventArgs dismissed = null;
			DismissedEventHandler handler = delegate(object s, DismissedEventArgs e) { dismissed = e; };
			NotificationForm.Dismissed += handler;
			try
			{
				NotificationForm.ShowNotification(message);
				ControlPaintTests.Pump(300);
				Form form = NotificationForm.Active;
				Assert.True(form.Visible);
				Assert.Same(message, NotificationForm.Current);
				Assert.NotNull(ControlTests.Find<Label>(form, l => l.Text == message.Message));

				ControlTests.Find<CloseButton>(form, b => true).PerformClick();
				Assert.NotNull(dismissed);
				Assert.True(dismissed.UserInvoked);
				Assert.False(form.Visible);
			}
			finally
			{
				NotificationForm.Dismissed -= handler;
				NotificationForm.Shutdown();
			}
		}
	}
}
