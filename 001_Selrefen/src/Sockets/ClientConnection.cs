using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Collections;
using System.Timers;
using System.Threading;
using System.Text;
using System.Web.Security;
using System.Security.Cryptography;
using Selrefen.Common;

namespace Selrefen.Sockets
{
	/// <summary>
	/// This class implements the bit that talks to the GarrilinServer.
	/// It handles connection/reconnection, encrpytion/decryption,
	/// authentication, etc per the Selrefen "standard protocol". :-)
	/// </summary>
	[CreationDate("7/18/2004")]
	[Author(Authors.NateObnolia)]
	public class ClientConnection : IDisposable
	{
		private delegate void InternalConnectionChanged(ConnectionChangedEventArgs e);
		private delegate void InternalConnectionFailed(ConnectionFailedEventArgs e);
		private delegate void InternalDataReceived(DataReceivedEventArgs e);
		private delegate void InternalDataSent(DataSentEventArgs e);
		private delegate void InternalMessageReceived(MessageReceivedEventArgs e);

		private Assembly[] _MessageAssemblies;
		private AsyncInvoker _Invoker = new AsyncInvoker();
		private Thread _Worker;
		private ManualResetEvent _CloseConnection = new ManualResetEvent(false);
		private bool _Connected = false;
		private bool _Authenticated = false; 
		private bool _ExchangingKeys = false;
		private IPEndPoint _Endpoint;
		private TcpClientSocket _Connection;
		private string _Username;
		private string _Password;
		private string _DecodeKey;
		private string _EncodeKey;
		private RegulatedNetworkStream _Stream;
		private BinaryReader _Reader;
		private BinaryWriter _Writer;
		private TimeSpan _ConnectionTimeout = TimeSpan.FromSeconds(30);
		private Queue _MessageQueue = Queue.Synchronized(new Queue());
		private DataMessageManager _DataMessages;
		private DateTime _LastPing = DateTime.MinValue;

		/// <summary>
		/// Construct an instance of ClientConnection. You will need to
		/// call <see cref="Connect"/> to actually connect to a server.
		/// </summary>
		public ClientConnection(params Assembly[] messageAssemblies)
		{
			_MessageAssemblies = messageAssemblies;
		}

		/// <summary>
		/// Start a connection to the server at the given endpoint.
		/// </summary>
		public void Connect(IPEndPoint endpoint, string username, string password)
		{
			// The password field contains an unencrypted password, so we
			// need to call the overload that will encrypt it.
			ConnectEncrypted(endpoint, username, Utils.EncryptedPassword(password));
		}

		/// <summary>
		/// Start a connection to the server at the given endpoint.
		/// </summary>
		/// <param name="password">The password field must be encrypted using the shared key</param>
		public void ConnectEncrypted(IPEndPoint endpoint, string username, string password)
		{
			this.Disconnect();
			_Endpoint = endpoint;
			_Username = username;
			_Password = password;
			_Worker = new Thread(new ThreadStart(this.Execute));
			_Worker.Name = String.Format("Client Connection to {0}", endpoint);
			_Worker.Start();
		}

		/// <summary>
		/// Disconnect from the server.
		/// </summary>
		public void Disconnect()
		{
			if (_Worker == null)
			{
				return;
			}
			using (Log log = Log.Open("ClientNetwork"))
			{
				log.WriteLine("{0}: Disconnecting...", _Endpoint);
			}
			_CloseConnection.Set();
			_Invoker.FlushEvents();
			_Worker.Join();
			_CloseConnection.Reset();
			_Connected = false;
		}

		/// <summary>
		/// Returns true if the connection is currently connected, otherwise
		/// returns false. Depending on authentication options, a return of
		/// true is not a guarantee that the data path to the server is active.
		/// </summary>
		public bool Connected
		{
			get
			{
				return _Connected;
			}
		}

		/// <summary>
		/// Returns true if authentication has completed and the data path to
		/// the server is ready for messages. If it returns false, there is a
		/// connection of some kind but it's just a tcp/ip connection. 
		/// Client applications must handle the waiting as needed.
		/// </summary>
		public bool Authenticated
		{
			get
			{
				return _Authenticated;
			}
		}

		/// <summary>
		/// Returns the endpoint of the connected server, or null if there is no connection.
		/// </summary>
		public IPEndPoint EndPoint
		{
			get
			{
				return _Endpoint;
			}
		}

		/// <summary>
		/// Time to wait between seneding periodic commmunications. If there's nothing
		/// interesting to send, the socket will send empty messages just to keep the
		/// socket alive. If the other end doesn't see a message come along at least this
		/// often, it will assume that this end is gone and disconnect.
		/// </summary>
		public TimeSpan ConnectionTimeout
		{
			get
			{
				return _ConnectionTimeout;
			}
			set
			{
				_ConnectionTimeout = value;
			}
		}

		/// <summary>
		/// This is the central method of the thread that runs the connection.
		/// </summary>
		private void Execute()
		{
			using (Log log = Log.Open("ClientNetwork"))
			{
				_DataMessages = new DataMessageManager(_MessageAssemblies);
				_Connection = new TcpClientSocket();

				try
				{
					_Connection.ReceiveBufferSize = 256;
					_Connection.LingerState = new LingerOption(false, 0);

					while (true)
					{
						if (_CloseConnection.WaitOne(10, true))
						{
							return;
						}
						if (!_Connected)
						{
							if (!ConnectInternal(log)) return;
						}
						else
						{
							try
							{
								ReadIncomingDataInternal(log);
								SendOutgoingDataInternal(log);
								if (DateTime.Now - _LastPing > _ConnectionTimeout)
								{
									_LastPing = DateTime.Now;
									byte[] ping = (new MessageContents(MessageType.Ping)).GetBytes(_EncodeKey);
									_Stream.Write(ping, 0, ping.Length);
								}
							}
							catch (SocketException e)
							{
								log.WriteLine("{0}: Aborting connection due to error: \"{1}\"", _Endpoint, e.Message);
								return;
							}
						}
					}
				}
				catch (IOException e)
				{
					log.WriteLine("{0}: Connection closed due to error: \"{1}\"", _Endpoint, e.Message);
					return;
				}
				finally
				{
					_Invoker.AsyncInvoke(new InternalConnectionChanged(OnConnectionChanged), new ConnectionChangedEventArgs(_Endpoint, false, false));

					try
					{
						if (_Writer != null && _Connection.Socket.Connected)
						{
							MessageContents disconnect = MessageContents.DisconnectMessage();
							_Writer.Write(disconnect.GetBytes(_EncodeKey));
							_Writer.Flush();
						}
					}
					catch
					{
					}

					_Connected = false;
					_Authenticated = false;
					_ExchangingKeys = false;
					_EncodeKey = null;
					_DecodeKey = null;
					_Connection.Close();

					log.WriteLine("{0}: Client connection closed.", _Endpoint);
				}
			}
		}

		/// <summary>
		/// Connect to the server. Note that the 'connection' is just a tcp/ip
		/// connection that we can write on; we still have to exchange keys
		/// and authenticate.
		/// </summary>
		private bool ConnectInternal(Log log)
		{
			try
			{
				log.WriteLine("{0}: Connecting...", _Endpoint);
				for (int i = 0; i < 5; ++i)
				{
					try
					{
						// See if we should terminate the thread
						if (_CloseConnection.WaitOne(0, true))
						{
							return(false);
						}
						_Connection.Connect(_Endpoint);
						break;
					}
					catch (SocketException e)
					{
						log.WriteLine("{0}: Connection failed: {1}", _Endpoint, e.Message);
						if(e.InnerException != null)
						{
							log.WriteLine("{0}: Details: {1}", _Endpoint, e.InnerException.Message);
						}
						if (i == 4)
						{
							throw;
						}
						else
						{
							if (e.Message.IndexOf("actively refused") >= 0)
							{
								throw new ServerUnreachableException("The server may not be running.");
							}
						}
					}
				}
				_Stream = new RegulatedNetworkStream(_Connection.GetStream());
				_Reader = new BinaryReader(_Stream);
				_Writer = new BinaryWriter(_Stream);
				// Set up the key; we're going to do a one-way sharing of session
				// keys.
				_EncodeKey = ServerConnection.RandomKey();
				_DecodeKey = _EncodeKey;
				log.WriteLine("{0}: Sending encryption key", _Endpoint);
				SecureDataMessageContents setKey = new SecureDataMessageContents(_EncodeKey);
				_ExchangingKeys = true;
				// Even though we are sending this, we don't know what key the
				// server is supposed to use to decrypt it yet, so encode it with
				// a hard-coded "zero key".
				_Writer.Write(setKey.GetBytes("Selrefen, LLC"));
				// We're not connected just yet, but we might as well tell the users.
				// We can't finish authentication until we've exchanged keys.
				_Connected = true;
				_LastPing = DateTime.Now;
				_Invoker.AsyncInvoke(new InternalConnectionChanged(OnConnectionChanged), new ConnectionChangedEventArgs(_Endpoint, true, false));
				return(true);
			}
			catch (SocketException e)
			{
				log.WriteLine("{0}: ERROR: Connection failed: \"{1}\"", _Endpoint, e.Message);
				_Invoker.AsyncInvoke(new InternalConnectionFailed(OnConnectionFailed), new ConnectionFailedEventArgs(_Endpoint, false, e.Message));
				return(false);
			}
			catch (ServerUnreachableException e)
			{
				_Invoker.AsyncInvoke(new InternalConnectionFailed(OnConnectionFailed ), new ConnectionFailedEventArgs(_Endpoint, false, e.Message));
				return(false);
			}
		}

		/// <summary>
		/// Read data from the stream if available.
		/// </summary>
		private void ReadIncomingDataInternal(Log log)
		{
			if (_Stream.DataAvailable)
			{
				_LastPing = DateTime.Now;
				MessageContents message = MessageContents.ReadMessage(_Reader, _DecodeKey);
				if (message == null)
				{
					log.WriteLine("{0}: WARNING: Corrupted message stream", _Endpoint);
					return;
				}
				switch (message.MessageType)
				{
					case MessageType.Message:
						if (_Authenticated)
						{
							log.WriteLine("{0}: WARNING: Got unexpected message after authentication complete.", _Endpoint);
						}
						else if (_ExchangingKeys)
						{
							// If we are still trying to get authentization, consider this message
							// to be a response to our public key message
							SecureDataMessageContents key = message as SecureDataMessageContents;
							_DecodeKey = key.Message;
							log.WriteLine("{0}: Got encryption key", _Endpoint);
							AuthenticationMessageContents authenticate = new AuthenticationMessageContents(_Username, _Password);
							_Writer.Write(authenticate.GetBytes(_EncodeKey));
							_ExchangingKeys = false;
						}
						else
						{
							log.WriteLine("{0}: ERROR: Connection failed: {1}", _Endpoint, (message as SecureDataMessageContents).Message);
							_Invoker.AsyncInvoke(new InternalConnectionFailed(OnConnectionFailed), new ConnectionFailedEventArgs(_Endpoint, true, (message as SecureDataMessageContents).Message));
							_CloseConnection.Set();
							_Connected = false;
							return;
						}
						break;
					case MessageType.Connected:
						_Authenticated = true;
						_ExchangingKeys = false;
						_Invoker.AsyncInvoke(new InternalConnectionChanged(OnConnectionChanged), new ConnectionChangedEventArgs(_Endpoint, true, true));
						break;
					case MessageType.Data:
						if (!_Authenticated)
						{
							log.WriteLine("{0}: WARNING: Received message before authentication complete", _Endpoint);
							break;
						}
						object data = _DataMessages.AddMessage(_Endpoint, message as DataMessageContents);
						if (data != null)
						{
							_Invoker.AsyncInvoke(new InternalDataReceived(OnDataReceived), new DataReceivedEventArgs(_Endpoint, data));
						}
						break;
					case MessageType.Disconnect:
						break;
					case MessageType.Ping:
						// All of these messages don't really take any effort to process.
						break;
				}
				_Invoker.AsyncInvoke(new InternalMessageReceived(OnMessageReceived), new MessageReceivedEventArgs(_Endpoint, message));
				if (message.MessageType == MessageType.Shutdown || message.MessageType == MessageType.Disconnect)
				{
					log.WriteLine("{0}: Server-side disconnect", _Endpoint);
					_CloseConnection.Set();
					_Connected = false;
					return;
				}
				else
				{
					Thread.Sleep(0);
				}
				_CloseConnection.WaitOne(0, true);
			}
		}

		/// <summary>
		/// Sends out any data messages that are queued up to send.
		/// </summary>
		private void SendOutgoingDataInternal(Log log)
		{
			if (_MessageQueue.Count == 0)
			{
				return;
			}
			if (!_Authenticated)
			{
				lock (_MessageQueue.SyncRoot)
				{
					log.WriteLine("{0}: WARNING: Dropping {1} data messages. Not authenticated.", _Endpoint, _MessageQueue.Count);
					_MessageQueue.Clear();
				}
				return;
			}
			MessageContents message;
			lock (_MessageQueue.SyncRoot)
			{
				if (_MessageQueue.Count == 0)
				{
					return;
				}
				message = (MessageContents)_MessageQueue.Dequeue();
			}
			_LastPing = DateTime.Now;
			byte[] bytes = message.GetBytes(_EncodeKey);
			_Stream.Write(bytes, 0, bytes.Length);
			DataMessageContents dataMessage = message as DataMessageContents;
			if (dataMessage != null && dataMessage.IsLast)
			{
				_Invoker.AsyncInvoke(new InternalDataSent(OnDataSent), new DataSentEventArgs(_Endpoint, dataMessage.OriginalData));
			}
			_CloseConnection.WaitOne(0, true);
		}

		/// <summary>
		/// This method is called by the internals of Selrefen to send a message. If
		/// it's returning a non-zero value, that value (and it's corresponding 
		/// DataReceived message on the server) can be expected to ferry a
		/// result of the message back when it's completable. 
		/// </summary>
		public int BeginSendMessage(MessageContents message)
		{
			_MessageQueue.Enqueue(message);
			return (message.ID);
		}

		/// <summary>
		/// This method is called by the private Selrefen messages internally to send
		/// messages that are just strings.
		/// </summary>
		public int BeginSend(string message)
		{
			return (BeginSendMessage(new SecureDataMessageContents(message)));
		}

		/// <summary>
		/// This method is called by the application to send a class derrived from
		/// SerializableObject. It will come out on the other end as the same class.
		/// </summary>
		public void BeginSendData(Objects.SerializableObject data)
		{
			lock (_MessageQueue.SyncRoot)
			{
				foreach (DataMessageContents message in new DataMessageEnumerator(data))
				{
					_MessageQueue.Enqueue(message);
				}
			}
		}

		/// <summary>
		/// Event fired when the connection goes up or down
		/// </summary>
		public event ConnectionChangedEventHandler ConnectionChanged;

		/// <summary>
		/// Event fired when the connection can't be made due to a connection
		/// related error, or when the server rejects the logon.
		/// </summary>
		public event ConnectionFailedEventHandler ConnectionFailed;

		/// <summary>
		/// Event fired when there is any data available from the server.
		/// </summary>
		public event MessageReceivedEventHandler MessageReceived;

		/// <summary>
		/// Event fired when an object is sent over the connection.
		/// </summary>
		public event DataReceivedEventHandler DataReceived;

		/// <summary>
		/// Event fired on the sending side when the last part of an object has been sent
		/// </summary>
		public event DataSentEventHandler DataSent;

		protected virtual void OnConnectionChanged(ConnectionChangedEventArgs e)
		{
			if (this.ConnectionChanged != null)
			{
				this.ConnectionChanged(this,e);
			}
		}

		protected virtual void OnConnectionFailed(ConnectionFailedEventArgs e)
		{
			if (this.ConnectionFailed != null)
			{
				this.ConnectionFailed(this,e);
			}
		}

		protected virtual void OnMessageReceived(MessageReceivedEventArgs e)
		{
			if (this.MessageReceived != null)
			{
				this.MessageReceived(this,e);
			}
		}

		protected virtual void OnDataReceived(DataReceivedEventArgs e)
		{
			if (this.DataReceived != null)
			{
				this.DataReceived(this,e);
			}
		}

		protected virtual void OnDataSent(DataSentEventArgs e)
		{
			if (this.DataSent != null)
			{
				this.DataSent(this,e);
			}
		}

		public void Dispose()
		{
			Disconnect();
			_Invoker.Dispose();
		}
	}
}
