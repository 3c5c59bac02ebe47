/*
 * Runs a TCP server on one background thread that accepts clients, exchanges encryption keys with
 * them, authenticates them and moves messages both ways. Start launches Execute and blocks until
 * the listener is bound, and Stop signals the worker and joins it. Callers only add outgoing
 * messages to a synchronized queue. On each pass the worker sends at most one queued message, then
 * polls every socket for incoming bytes. Each client moves through Connected, KeysExchanged and
 * Authenticated in a private wrapper, and every event is handed to an AsyncInvoker instead of
 * being raised directly.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;

using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Sockets {
	[Author(Authors.LorraRel)]
	[CreationDate("7/18/2004")]
	public class ServerConnection : IDisposable {
		#region private members
		/// <summary>
		/// Every event goes through this invoker. Stop calls FlushEvents on it before joining the
		/// worker, and Dispose disposes it.
		/// </summary>
		private AsyncInvoker _Invoker = new AsyncInvoker();

		private System.Reflection.Assembly[] _MessageAssemblies;
		private System.Threading.Thread _Worker;
		/// <summary>
		/// Set by the worker once the listener is bound, or after startup failed, which releases
		/// the Start call waiting on it.
		/// </summary>
		private System.Threading.AutoResetEvent _ReadyToAccept = new AutoResetEvent(false);
		/// <summary>
		/// Set by Stop. The worker polls it with short timeouts and leaves its loop when it fires.
		/// </summary>
		private System.Threading.AutoResetEvent _StopAccepting = new AutoResetEvent(false);
		/// <summary>
		/// Zero asks the operating system for a free port, and Execute then stores the port
		/// actually assigned.
		/// </summary>
		private int _Port = 4135;  // the port for the server connection
		/// <summary>
		/// Idle time after which a socket is sent a Ping and its LastPing is reset.
		/// </summary>
		private TimeSpan _ConnectionTimeout = TimeSpan.FromSeconds(30.0);
		private bool _Active;
		/// <summary>
		/// Wrapped by Queue.Synchronized in the constructor. Its SyncRoot is also locked when the
		/// pieces of one object must enter as a single run, and when the worker dequeues.
		/// </summary>
		private System.Collections.Queue _MessageQueue;
		/// <summary>
		/// Reverse DNS cache keyed by IPAddress, filled by ReverseLookup and by EndReverseLookup.
		/// </summary>
		private System.Collections.Hashtable _HostEntryByIP = new System.Collections.Hashtable();
		/// <summary>
		/// Outgoing messages are encoded with this key. It is replaced by RandomKey whenever a
		/// client arrives while no socket is open, and it is sent to each client during key
		/// exchange.
		/// </summary>
		private string _EncodeKey = "Selrefen, LLC";
		private DataMessageManager _DataMessages;     // used for reading "split" messages over the network

		/// <summary>
		/// When true, a read of exactly the four ASCII bytes "test" is answered with "ok" instead
		/// of being parsed as a message.
		/// </summary>
		private bool _AcceptTestConnections = false;
		#endregion


		#region constructors and properties

		/// <summary>
		/// Keeps the assemblies for the DataMessageManager that Execute builds when the worker
		/// starts.
		/// </summary>
		public ServerConnection(params System.Reflection.Assembly[] messageAssemblies) {
			_MessageAssemblies = messageAssemblies;
			_MessageQueue = Queue.Synchronized(new Queue());
		}

		public ServerConnection(int port, params System.Reflection.Assembly[] messageAssemblies)
			: this(messageAssemblies) {
			if (port < 0) {
				throw new ArgumentException("port must be greater than 1.", "port");
			}
			_Port = port;
		}

		public bool Active {
			get {
				return _Active;
			}
		}

		public int Port {
			get {
				return _Port;
			}
		}

		public TimeSpan ConnectionTimeout {
			get {
				return _ConnectionTimeout;
			}
			set {
				_ConnectionTimeout = value;
			}
		}
		#endregion

		public void Start() {
			Start(_Port);
		}

		/// <summary>
		/// Blocks until Execute sets _ReadyToAccept. If startup throws, Execute still sets the
		/// event, so Start returns. IsRunning later finds the thread dead and calls Stop, which
		/// clears Active.
		/// </summary>
		public void Start(int port) {
			// A second Start while running is ignored, including its port argument.
			if (_Active)
				return;
			if (port < 0) {
				throw new ArgumentException("Negotiating port must be greater than or equal to 0.", "port");
			}
			_Port = port;
			_Worker = new Thread(new ThreadStart(Execute));
			// With port 0 the thread is named later, in Execute, once the assigned port is known.
			if (port > 0) {
				_Worker.Name = string.Format("Server Connection on port {0}", port);
			}
			_Worker.Start();
			_ReadyToAccept.WaitOne();
			_Active = true;
		}

		/// <summary>
		/// Returns at once if the server was never started. Otherwise it signals the worker,
		/// flushes pending events, then waits while the worker closes its sockets and listener, and
		/// only then clears its state.
		/// </summary>
		public void Stop() {
			if (_Worker == null)
				return;
			_StopAccepting.Set();
			_Invoker.FlushEvents();
			_Worker.Join();
			_Worker = null;
			_Active = false;
		}

		/// <summary>
		/// Only queues the message; the worker sends it on a later pass.
		/// </summary>
		public int BeginSendMessage(MessageContents message) {
			_MessageQueue.Enqueue(message);
			return message.ID;
		}

		public int BeginSend(string message) {
			return BeginSendMessage(new SecureDataMessageContents(message));
		}

		public void BeginSendData(SerializableObject data) {
			BeginSendData(new DataMessageEnumerator(data));
		}

		/// <summary>
		/// Locking SyncRoot keeps other enqueuers out, so all pieces of one object enter the queue
		/// in order with no other message between them.
		/// </summary>
		public void BeginSendData(DataMessageEnumerator content) {
			lock (_MessageQueue.SyncRoot) {
				foreach (DataMessageContents msg in content) {
					_MessageQueue.Enqueue(msg);
				}
			}
		}

		public void BeginSendData(SerializableObject data, Socket destination) {
			lock (_MessageQueue.SyncRoot) {
				foreach (DataMessageContents msg in new DataMessageEnumerator(data, destination)) {
					_MessageQueue.Enqueue(msg);
				}
			}
		}

		/// <summary>
		/// The worker closes this socket only when the Disconnect message reaches the front of the
		/// queue.
		/// </summary>
		public void Disconnect(Socket destination) {
			BeginSendMessage(new MessageContents(MessageType.Disconnect, destination));
		}

		/// <summary>
		/// Checks the cache by address first. On a miss it does a blocking DNS query and caches the
		/// result. DNS errors reach the caller.
		/// </summary>
		public IPHostEntry ReverseLookup(IPEndPoint endpoint) {
			IPHostEntry host = CachedReverseLookup(endpoint);
			if (host == null) {
				host = Dns.GetHostEntry(endpoint.Address.ToString());
				_HostEntryByIP[endpoint.Address] = host;
			}
			return host;
		}

		/// <summary>
		/// Returns null when the address was never looked up or its lookup failed.
		/// </summary>
		public IPHostEntry CachedReverseLookup(IPEndPoint endpoint) {
			return (IPHostEntry)_HostEntryByIP[endpoint.Address];
		}

		/// <summary>
		/// The handler travels as AsyncState and may be null, as it is when Execute looks up a
		/// newly accepted client.
		/// </summary>
		public void BeginReverseLookup(IPEndPoint endpoint, ReverseLookupEventHandler onLookup) {
			Dns.BeginGetHostEntry(endpoint.Address.ToString(), new AsyncCallback(EndReverseLookup), onLookup);
		}

		/// <summary>
		/// Caches the entry under every address DNS returns, not only the one asked for. On a
		/// SocketException neither the cache nor the handler is touched.
		/// </summary>
		private void EndReverseLookup(IAsyncResult result) {
			ReverseLookupEventHandler onLookup = (ReverseLookupEventHandler)result.AsyncState;
			IPHostEntry host;
			try {
				host = Dns.EndGetHostEntry(result);
			}
			catch (SocketException) {
				return;	// an address without a reverse entry keeps no cached name
			}
			foreach (IPAddress address in host.AddressList) {
				_HostEntryByIP[address] = host;
			}
			if (onLookup != null)
				onLookup(this, new ReverseLookupEventArgs(host));
		}

		/// <summary>
		/// Adds a random byte to each byte of a fixed ASCII seed, modulo 255, then Base64-encodes
		/// the result. For example, a seed byte of 100 plus a random byte of 200 gives 300 % 255 =
		/// 45.
		/// </summary>
		public static string RandomKey() {
			byte[] encodedKey = Encoding.ASCII.GetBytes("aEbNcJdOeIfNg,hLiLjCkRlOmCnKoSp");
			byte[] randomBytes = new byte[encodedKey.Length];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(randomBytes);
			}
			for (int i = 0; i < encodedKey.Length; ++i) {
				encodedKey[i] = (byte)((encodedKey[i] + randomBytes[i]) % 255);
			}
			return Convert.ToBase64String(encodedKey);
		}

		/// <summary>
		/// Reading this has a side effect: if the worker has died, Stop is called and the server is
		/// marked inactive.
		/// </summary>
		public bool IsRunning {
			get {
				if (_Worker == null)
					return false;

				if (!_Worker.IsAlive) {
					Stop();
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Body of the worker thread. Each pass accepts one pending client if there is one, or
		/// waits up to a second when there are no clients. It then checks the stop signal for 10
		/// ms, sends at most one queued message and reads from every socket.
		/// </summary>
		private void Execute() {
			try {
				_DataMessages = new DataMessageManager(_MessageAssemblies);
				ArrayList sockets = new ArrayList();

				TcpListener listener = new TcpListener(IPAddress.Any, _Port);
				try {
					listener.Start();
					// With port 0 the operating system picks the port, so it is read back here and
					// Port reports the real value.
					int assignedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
					if (assignedPort != _Port) {
						// we requested a dynamic port
						_Worker.Name = string.Format("Server Connection on port {0}", assignedPort);
						_Port = assignedPort;
					}
					// Start is released only after the listener is bound, so clients can connect
					// as soon as Start returns.
					_ReadyToAccept.Set();

					while (true) {
						if (listener.Pending()) {
							Socket newSocket = listener.AcceptSocket();
							// A fresh key is drawn only when no socket is open, so all clients
							// connected at the same time share one encode key.
							if (sockets.Count == 0) {
								_EncodeKey = RandomKey();
							}
							using (Log log = Log.Open("ServerNetwork")) {
								log.WriteLine("{0}=>{1}: Initial connection accepted", newSocket.RemoteEndPoint, newSocket.LocalEndPoint);
							}
							// Fills the DNS cache in the background; the result is not awaited.
							BeginReverseLookup((IPEndPoint)newSocket.RemoteEndPoint, null);
							sockets.Add(new SocketWrapper(newSocket));
						}
						else if (sockets.Count == 0) {
							// With no clients, waits up to one second for Stop instead of
							// spinning.
							if (_StopAccepting.WaitOne(1000, false)) {
								break;
							}
						}

						// Checked on every pass so that Stop takes effect while clients are
						// connected. This wait also paces the loop at about 10 ms per pass.
						if (_StopAccepting.WaitOne(10, false)) {
							break;
						}

						SendOutgoingDataInternal(sockets);
						ReadIncomingDataInternal(sockets);
					}
				}
				finally {
					// Runs on Stop and on failure, so every remaining client gets a shutdown
					// message and raises a ConnectionClosed event.
					foreach (SocketWrapper sock in sockets) {
						CloseSocket(sock);
					}
					sockets.Clear();
					try {
						listener.Stop();
					}
					catch { }
				}
			} catch (Exception ex) {
				GlobalExceptionHandler.LogException(
					string.Format("Server connection on port {0} failed.", _Port),
					ex, false);
				// Startup failures land here too. Setting the event keeps Start from waiting
				// forever.
				_ReadyToAccept.Set();
			}
		}

		private void CloseSocket(SocketWrapper sock) {
			CloseSocket(sock, MessageContents.ShutdownMessage());
		}

		/// <summary>
		/// Raises ConnectionClosed, then marks the wrapper Disconnected so the parse loop in
		/// ReadIncomingDataInternal stops. It sends msg if one is given and the socket is still
		/// connected, then shuts the socket down and closes it. The caller removes the wrapper from
		/// the list.
		/// </summary>
		private void CloseSocket(SocketWrapper sock, MessageContents msg) {
			using (Log log = Log.Open("ServerNetwork")) {
				log.WriteLine("{0}: Disconnecting socket", sock.EndPoint);
			}
			_Invoker.AsyncInvoke(new InternalConnectionClosed(OnConnectionClosed),
				new ConnectionClosedEventArgs(sock.EndPoint, sock.Username));
			sock.State = SocketState.Disconnected;
			if (msg != null && sock.Socket.Connected) {
				try {
					SocketSend(sock.Socket, msg.GetBytes(_EncodeKey));
				}
				catch { }
			}
			try {
				sock.Socket.Shutdown(SocketShutdown.Both);
			}
			catch (SocketException) { }	// a connection that is already dead is not connected
			sock.Socket.Close();
		}

		public bool AcceptTestConnections {
			get {
				return _AcceptTestConnections;
			}
			set {
				_AcceptTestConnections = value;
			}
		}

		/// <summary>
		/// Dequeues one message per call and delivers it to every socket it addresses, where a null
		/// Destination means all sockets. The loop runs backwards so that RemoveAt does not skip
		/// entries.
		/// </summary>
		private void SendOutgoingDataInternal(System.Collections.ArrayList sockets) {
			MessageContents msg;
			lock (_MessageQueue.SyncRoot) {
				if (_MessageQueue.Count == 0)
					return;
				msg = (MessageContents)_MessageQueue.Dequeue();
			}

			for (int i = sockets.Count - 1; i >= 0; --i) {
				SocketWrapper sock = (SocketWrapper)sockets[i];
				if (msg.Destination != null && msg.Destination != sock.Socket)
					continue;
				// A socket that is not yet authenticated receives only a rejection, which closes
				// it, or the Connected message, which promotes it. Every other message passes it
				// by, broadcasts included.
				if (sock.State != SocketState.Authenticated) {
					if (msg is AuthenticationRejectedMessageContents) {
						CloseSocket(sock, msg);
						sockets.RemoveAt(i);
						continue;
					}
					else if (msg is ConnectedMessageContents) {
						sock.State = SocketState.Authenticated;
					}
					else {
						continue;
					}
				}
				if (msg.Destination == null || msg.Destination == sock.Socket) {
					if (msg.MessageType == MessageType.Disconnect) {
						CloseSocket(sock, msg);
						sockets.RemoveAt(i);
					}
					else {
						try {
							SocketSend(sock.Socket, msg.GetBytes(_EncodeKey));
							// A successful send counts as activity, which puts off the next ping.
							sock.LastPing = DateTime.Now;
							DataMessageContents data = msg as DataMessageContents;
							// DataSent fires once per object, on its last piece, with the end
							// point of the socket it went to.
							if (data != null && data.IsLast) {
								_Invoker.AsyncInvoke(new InternalDataSent(OnDataSent),
									new DataSentEventArgs((IPEndPoint)sock.Socket.RemoteEndPoint, data.OriginalData));
							}
						} 
						catch (SocketException) {
							// A failed send drops the socket without trying to send it a closing
							// message.
							CloseSocket(sock, null);
							sockets.RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each send is wrapped in the bandwidth regulator's Begin and End calls, with the byte
		/// count passed to EndSend.
		/// </summary>
		private void SocketSend(Socket sock, byte[] data) {
			BandwidthRegulator.BeginSend();
			sock.Send(data, 0, data.Length, SocketFlags.None);
			BandwidthRegulator.EndSend(data.Length);
		}

		/// <summary>
		/// Polls each socket once, going backwards so that removals are safe. A socket with no data
		/// is pinged if it has been quiet longer than ConnectionTimeout. Otherwise all available
		/// bytes are read into its buffer and split into whole messages.
		/// </summary>
		private void ReadIncomingDataInternal(System.Collections.ArrayList sockets) {
			for (int i = sockets.Count - 1; i >= 0; --i) {
				SocketWrapper sock = (SocketWrapper)sockets[i];
				Socket currSock = sock.Socket;
				try {

					if (currSock.Available <= 0) {
						// With the 30-second default, a socket last active 31 s ago is pinged and
						// its time is reset, so if it stays quiet the next ping comes 30 s later.
						if (System.DateTime.Now - sock.LastPing > _ConnectionTimeout) {
							sock.LastPing = System.DateTime.Now;
							SocketSend(currSock, new MessageContents(MessageType.Ping).GetBytes(_EncodeKey));
						}
						continue;
					}

					BandwidthRegulator.BeginReceive();

					byte[] data = new byte[currSock.Available];
					// Captured before handling, since a handled message may close the socket.
					EndPoint endPoint = currSock.RemoteEndPoint;
					int received = currSock.Receive(data);
					if (received == 0) {
						using (Log log = Log.Open("ServerNetwork")) {
							log.WriteLine("{0}: WARNING: Data available but no data received; closing connection",
								currSock.RemoteEndPoint);
						}
						CloseSocket(sock);
						sockets.RemoveAt(i);
						continue;
					}

					BandwidthRegulator.EndReceive(received);

					if (_AcceptTestConnections && data.Length == 4) {
						string check = Encoding.ASCII.GetString(data);
						if (check == "test") {
							sock.Socket.Send(Encoding.ASCII.GetBytes("ok"));
							break;
						}
					}

					// a receive may hold part of a message, or several messages
					sock.Received.Write(data, 0, received);
					// The loop stops early if a handled message closed this socket. Bytes of an
					// incomplete message stay in Received until the next pass.
					while (sock.State != SocketState.Disconnected && (data = sock.NextMessage()) != null) {
						// Decoded with the key the client sent, or with the wrapper's initial key
						// before the key exchange.
						MessageContents msg = MessageContents.ReadMessage(data, sock.DecodeKey);
						if (msg == null) {
							using (Log log = Log.Open("ServerNetwork")) {
								log.WriteLine("{0}: WARNING: Corrupted message stream", currSock.RemoteEndPoint);
							}
						}
						else {
							switch (msg.MessageType)
							{
								case MessageType.Authenticate:
									// Authentication is accepted only after the key exchange; an
									// earlier attempt closes the socket.
									if (sock.State != SocketState.KeysExchanged) {
										using (Log log = Log.Open("ServerNetwork")) {
											log.WriteLine("{0}: ERROR: attempted authentication too early", currSock.RemoteEndPoint);
										}
										CloseSocket(sock, null);
										sockets.RemoveAt(i);
									}
									else {
										sock.LastPing = System.DateTime.Now;
										AuthenticationMessageContents auth = msg as AuthenticationMessageContents;
										sock.Username = auth.UserName;
										ConnectionRequestEventArgs args = new ConnectionRequestEventArgs(currSock, auth.UserName, auth.Password);
										// OnConnectionRequest makes the decision and queues a
										// Connected or a rejection message for this socket.
										_Invoker.AsyncInvoke(new InternalConnectionRequest(OnConnectionRequest), args);
									}
									break;
								case MessageType.Disconnect:
									sock.LastPing = System.DateTime.Now;
									using (Log log = Log.Open("ServerNetwork")) {
										log.WriteLine("{0}: Disconnected", currSock.RemoteEndPoint);
									}
									CloseSocket(sock, null);
									sockets.RemoveAt(i);
									break;

								case MessageType.Message:
									using (Log log = Log.Open("ServerNetwork")) {
										switch (sock.State) {
											// The first Message from a client carries its key. It
											// is stored as DecodeKey, the server's encode key is
											// sent back encoded with the client's key, and the
											// socket moves to KeysExchanged.
											case SocketState.Connected: // waiting for encryption key
												sock.LastPing = System.DateTime.Now;
												log.WriteLine("{0}=>{1}: Got encryption key", 
													currSock.RemoteEndPoint, currSock.LocalEndPoint);
												sock.DecodeKey = (msg as SecureDataMessageContents).Message;
												log.WriteLine("{0}=>{1}: Sending encryption key", 
													currSock.RemoteEndPoint, currSock.LocalEndPoint);
												SecureDataMessageContents response = new SecureDataMessageContents(_EncodeKey);
												SocketSend(currSock, response.GetBytes(sock.DecodeKey));
												sock.State = SocketState.KeysExchanged;
												break;
											case SocketState.Authenticated:
												// nothing yet
												break;
											default:
												log.WriteLine("{0}: ERROR: Data received before connection authenticated", currSock.RemoteEndPoint);
												CloseSocket(sock, null);
												sockets.RemoveAt(i);
												break;
										}
									}
									break;
								case MessageType.Data:
									switch (sock.State) {
										case SocketState.Authenticated:
											sock.LastPing = System.DateTime.Now;
											// Pieces are collected per end point, and the manager
											// returns null until the object is complete.
											object obj = _DataMessages.AddMessage(endPoint, msg as DataMessageContents);
											if (obj != null) {
												_Invoker.AsyncInvoke(new InternalDataReceived(OnDataReceived),
													new DataReceivedEventArgs(endPoint, obj));
											}
											break;
										default:
											using (Log log = Log.Open("ServerNetwork")) {
												log.WriteLine("{0}: ERROR: Data received before connection authenticated", currSock.RemoteEndPoint);
											}
											CloseSocket(sock, null);
											sockets.RemoveAt(i);
											break;
									}
									break;
								case MessageType.Connected:
									// nothing; don't expect this message (only sent, not received)
									break;
							}
						}
						_Invoker.AsyncInvoke(new InternalMessageReceived(OnMessageReceived),
							new MessageReceivedEventArgs(endPoint, msg));
					}
				}
				catch (Exception ex) {
					using (Log log = Log.Open("ServerNetwork")) {
						log.WriteLine("{0}: ERROR: Something failed: {1}", sock.EndPoint, ex.Message);
					}
					CloseSocket(sock, null);
					sockets.RemoveAt(i);
				}
			}
		}

		private delegate void InternalConnectionClosed(ConnectionClosedEventArgs e);
		
		/// <summary>
		/// Runs through the invoker and skips sockets that are no longer connected. A refusal
		/// queues a rejection carrying Reason, and an acceptance queues a Connected message. Both
		/// target this socket, so the worker changes its state when it sends them.
		/// </summary>
		protected virtual void OnConnectionRequest(ConnectionRequestEventArgs e) {
			if (!e.Socket.Connected) {
				return;
			}
			EndPoint endPoint;
			try {
				endPoint = e.Socket.RemoteEndPoint;
			}
			catch {
				return;
			}
			if (ConnectionRequest != null)
				ConnectionRequest(this, e);
			if (!e.Accept) {
				using (Log log = Log.Open("ServerNetwork")) {
					log.WriteLine(
						"{0}: Authentication refused for \"{1}\": {2}",
						endPoint, e.Username, e.Reason);
				}
				AuthenticationRejectedMessageContents msg = new AuthenticationRejectedMessageContents(e.Reason);
				msg.Destination = e.Socket;
				BeginSendMessage(msg);
				return;
			}
			using (Log log = Log.Open("ServerNetwork")) {
				log.WriteLine(
					"{0}: Authentication accepted for \"{1}\"", endPoint, e.Username);
			}
			ConnectedMessageContents m = new ConnectedMessageContents(0);
			m.Destination = e.Socket;
			BeginSendMessage(m);
		}

		public event ConnectionRequestEventHandler ConnectionRequest;
		protected virtual void OnConnectionClosed(ConnectionClosedEventArgs e) {
			if (ConnectionClosed != null)
				ConnectionClosed(this, e);
		}
		public event ConnectionClosedEventHandler ConnectionClosed;
		protected virtual void OnMessageReceived(MessageReceivedEventArgs e) {
			if (MessageReceived != null)
				MessageReceived(this, e);
		}
		public event MessageReceivedEventHandler MessageReceived;
		protected virtual void OnDataReceived(DataReceivedEventArgs e) {
			if (DataReceived != null)
				DataReceived(this, e);
		}
		public event DataReceivedEventHandler DataReceived;
		protected virtual void OnDataSent(DataSentEventArgs e) {
			if (DataSent != null)
				DataSent(this, e);
		}
		public event DataSentEventHandler DataSent;


		public void Dispose() {
			Stop();
			_Invoker.Dispose();
		}


		/// <summary>
		/// State of one client, owned by the worker thread.
		/// </summary>
		private class SocketWrapper {
			public Socket Socket;
			public IPEndPoint EndPoint;	// kept, as a dead socket no longer tells it
			public SocketState State;
			/// <summary>
			/// Time of the last activity, compared with ConnectionTimeout to decide when to ping.
			/// </summary>
			public DateTime LastPing;
			public DateTime TimeOpened;
			public string Username;

			/// <summary>
			/// Same literal as the server's initial _EncodeKey. It is replaced by the key the
			/// client sends in its first Message.
			/// </summary>
			public string DecodeKey = "Selrefen, LLC";
			public MemoryStream Received = new MemoryStream();	// what has come in of a message not yet whole

			public SocketWrapper(Socket sock) {
				Socket = sock;
				EndPoint = (IPEndPoint)sock.RemoteEndPoint;
				State = SocketState.Connected;
				TimeOpened = System.DateTime.Now;
			}

			/// <summary>
			/// Asks MessageContents.MessageLength whether a whole message is buffered; a negative
			/// result means not yet. If one is, its bytes are copied out and the rest is kept in a
			/// new stream. For example, 150 buffered bytes holding a 100-byte message return that
			/// message and leave 50 bytes.
			/// </summary>
			public byte[] NextMessage() {
				int length = MessageContents.MessageLength(Received.GetBuffer(), (int)Received.Length);
				if (length < 0)
					return null;
				byte[] all = Received.ToArray();
				byte[] message = new byte[length];
				Array.Copy(all, message, length);
				Received = new MemoryStream();
				Received.Write(all, length, all.Length - length);
				return message;
			}
		}
		
		private delegate void InternalConnectionRequest(ConnectionRequestEventArgs e);
		private delegate void InternalMessageReceived(MessageReceivedEventArgs e);
		private delegate void InternalDataReceived(DataReceivedEventArgs e);
		private delegate void InternalDataSent(DataSentEventArgs e);
		/// <summary>
		/// A client's states in order: Connected until the key exchange, KeysExchanged until
		/// authentication is accepted, then Authenticated, and Disconnected once closed.
		/// </summary>
		private enum SocketState {
			Disconnected,
			Connected,
			KeysExchanged,
			Authenticated
		}
	}
}
