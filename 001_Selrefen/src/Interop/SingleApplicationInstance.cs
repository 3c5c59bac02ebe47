/*
 * Keeps one running instance of a program. The first instance locks a file named after the program in the
 * temp folder and writes into it its process id and the local port (on 127.0.0.1) it listens on. A later
 * start finds the lock held, connects to that port, hands over its start mode and learns the process id of
 * the first, which raises SecondInstance on its MainHandle with that mode.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Selrefen.Interop
{
	public class SingleApplicationInstance : IDisposable
	{
		const int LockOffset = 1024; /// Locked byte, past the process id and port written at the start of the file.

		static Hashtable _Running = new Hashtable(); /// Names whose first instance is this process.

		string _AppName;
		string[] _Info; /// The process id and the port, as written into the lock file.
		FileStream _LockFile;
		TcpListener _Listener;
		MainHandle _Main;

		private SingleApplicationInstance(string appName, FileStream lockFile, MainHandle main)
		{
			_AppName = appName;
			_LockFile = lockFile;
			_Main = main;
			_Listener = new TcpListener(IPAddress.Loopback, 0);
			_Listener.Start();
			_Info = new string[] { Process.GetCurrentProcess().Id.ToString(), ((IPEndPoint)_Listener.LocalEndpoint).Port.ToString() };
			byte[] info = Encoding.ASCII.GetBytes(string.Join(" ", _Info));
			_LockFile.SetLength(0);
			_LockFile.Write(info, 0, info.Length);
			_LockFile.Flush();
			Thread listen = new Thread(new ThreadStart(Listen));
			listen.Name = appName + " Instance Listener";
			listen.IsBackground = true;
			listen.Start();
		}

		/// <summary>
		/// Checks whether the application already runs. If it does, hands it the start mode and returns true with the
		/// process id of the running instance; otherwise this becomes the running instance, returned in instance.
		/// </summary>
		/// <param name="handle">The handle of this program's MainHandle, told when a later start hands over its mode.</param>
		/// <param name="appName">The name the instances of the program share.</param>
		/// <param name="mode">The start mode handed to the running instance.</param>
		/// <param name="lastProcId">The process id of the running instance, or 0 when there is none.</param>
		/// <param name="instance">The new running instance, to be disposed when the program ends; null when one already runs.</param>
		public static bool IsApplicationRunning(IntPtr handle, string appName, int mode, out int lastProcId, out SingleApplicationInstance instance)
		{
			lastProcId = 0;
			string[] info;
			lock (_Running)
			{
				instance = (SingleApplicationInstance)_Running[appName];
				if (instance != null)
					// This process runs the first instance; its lock file is not opened again, as closing
					// another handle to it would end the lock on some systems.
					info = instance._Info;
				else
				{
					FileStream lockFile = new FileStream(Path.Combine(Path.GetTempPath(), appName + ".instance"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
					bool locked = true;
					try
					{
						lockFile.Lock(LockOffset, 1);
					}
					catch (IOException)
					{
						// Another process holds the lock.
						locked = false;
					}
					if (locked)
					{
						instance = new SingleApplicationInstance(appName, lockFile, MainHandle.FromHandle(handle));
						_Running[appName] = instance;
						return false;
					}
					using (lockFile)
						info = ReadInfo(lockFile);
				}
			}
			instance = null;
			if (info == null)
				return true;
			lastProcId = int.Parse(info[0]);
			using (TcpClient client = new TcpClient())
			{
				client.ReceiveTimeout = 5000;
				client.Connect(IPAddress.Loopback, int.Parse(info[1]));
				StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII);
				writer.WriteLine(mode);
				writer.Flush();
				string reply = new StreamReader(client.GetStream(), Encoding.ASCII).ReadLine();
				if (reply != null)
					lastProcId = int.Parse(reply);
			}
			return true;
		}

		/// <summary>
		/// Reads the process id and port of the running instance, waiting a moment for a first instance that has
		/// just taken the lock to write them.
		/// </summary>
		private static string[] ReadInfo(FileStream lockFile)
		{
			for (int attempt = 0; attempt < 20; attempt++)
			{
				byte[] data = new byte[LockOffset];
				lockFile.Position = 0;
				int read = lockFile.Read(data, 0, data.Length);
				string[] info = Encoding.ASCII.GetString(data, 0, read).Split(' ');
				if (info.Length == 2)
					return info;
				Thread.Sleep(100);
			}
			return null;
		}

		private void Listen()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _Listener.AcceptTcpClient();
				}
				catch
				{
					// The listener was stopped.
					return;
				}
				try
				{
					NetworkStream stream = client.GetStream();
					int mode = int.Parse(new StreamReader(stream, Encoding.ASCII).ReadLine());
					if (_Main != null)
						_Main.PostSecondInstance(mode);
					byte[] reply = Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id + "\r\n");
					stream.Write(reply, 0, reply.Length);
				}
				catch
				{
					// Not a start of this program; ignore it.
				}
				finally
				{
					client.Close();
				}
			}
		}

		/// <summary>
		/// Stops being the running instance, so that a later start runs on its own.
		/// </summary>
		public void Dispose()
		{
			lock (_Running)
			{
				if (_LockFile == null)
					return;
				_Listener.Stop();
				_LockFile.Unlock(LockOffset, 1);
				_LockFile.Close();
				_LockFile = null;
				_Running.Remove(_AppName);
			}
		}
	}
}
