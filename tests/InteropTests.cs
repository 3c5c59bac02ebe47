using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RemoteMain = Garrilin.Remote.RemoteMain;
using RemoteMode = Garrilin.Remote.StartupMode;
using Selrefen.Compression;
using Selrefen.Ftp;
using Selrefen.Garrilin;
using Selrefen.Interop;
using Xunit;

namespace Garrilin.Tests
{
	public class InteropTests
	{
		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Starts Debian's python3 with the arguments in folder and waits for it to listen on port.
		/// </summary>
		static Process StartPython(string folder, int port, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", arguments);
			info.UseShellExecute = false;
			info.WorkingDirectory = folder;
			info.RedirectStandardError = true;
			info.RedirectStandardOutput = true;
			Process p = Process.Start(info);
			p.ErrorDataReceived += delegate { };
			p.OutputDataReceived += delegate { };
			p.BeginErrorReadLine();
			p.BeginOutputReadLine();
			ErrorReportTests.WaitForPort(port);
			return p;
		}

		static void Stop(Process p)
		{
			p.Kill();
			p.WaitForExit();
		}

		static byte[] RandomBytes(int length, int seed)
		{
			byte[] data = new byte[length];
			new Random(seed).NextBytes(data);
			return data;
		}

		[Fact]
		public void ArchiveOfFilesInSubfoldersReadsBackTheSameBytesAndCanReadKnowsIt()
		{
			string root = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string[] names = { "notes.txt", Path.Combine("events", "a b.bin"), Path.Combine("events", "2005", "c.bin") };
			FileArchive archive = new FileArchive(root);
			for (int i = 0; i < names.Length; i++)
			{
				string file = Path.Combine(root, names[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllBytes(file, RandomBytes(i * 70000 + 10, i));
				archive.AddFile(file);
			}
			string archiveFile = ObjectStoreTests.TempPath("events.archive");
			archive.Write(archiveFile);
			Assert.True(FileArchive.CanRead(archiveFile));

			string destination = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			FileArchive read = FileArchive.Read(archiveFile, destination);
			Assert.Equal(names.Length, read.FileCount);
			foreach (string name in names)
				Assert.Equal(File.ReadAllBytes(Path.Combine(root, name)), File.ReadAllBytes(Path.Combine(destination, name)));

			// An empty destination is the current folder.
			string current = Environment.CurrentDirectory;
			Environment.CurrentDirectory = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			try
			{
				Assert.Equal(names.Length, FileArchive.Read(archiveFile, "").FileCount);
				Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, names[2])));
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}

			string other = ObjectStoreTests.TempPath("other.bin");
			File.WriteAllBytes(other, RandomBytes(5000, 9));
			Assert.False(FileArchive.CanRead(other));
			Assert.Null(FileArchive.Read(other, destination));
			Assert.False(FileArchive.CanRead(other + ".missing"));
		}

		[Fact]
		public void FtpSessionPublishesThroughTheActionQueueAndListsTheFolder()
		{
			string served = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			int port = FreePort();
			Process server = StartPython(served, port, string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -u u -P p -d \"{1}\" -w", port, served));
			FtpSession session = new FtpSession("WebPublishing");
			try
			{
				session.Open("127.0.0.1", port);
				session.Login("u", "p");
				byte[] snapshot = RandomBytes(100000, 3);
				FtpActionQueue queue = new FtpActionQueue(new ManualResetEvent(false));
				queue.Enqueue(new FtpCreateAndChangeDirectory("FrontDoor"));
				queue.Enqueue(new FtpCreateFile(new MemoryStream(snapshot), "upload.tmp"));
				queue.Enqueue(new FtpRenameFile("upload.tmp", "snapshot.jpg"));
				queue.Execute(session);

				string folder = Path.Combine(served, "FrontDoor");
				Assert.Equal(snapshot, File.ReadAllBytes(Path.Combine(folder, "snapshot.jpg")));
				Assert.False(File.Exists(Path.Combine(folder, "upload.tmp")));
				Assert.Equal("/FrontDoor", session.CurrentDirectory);
				ArrayList listing = session.Listing();
				FtpListEntry entry = (FtpListEntry)Assert.Single(listing);
				Assert.Equal("snapshot.jpg", entry.Name);
				Assert.Equal(snapshot.Length, entry.Size);
				Assert.False(entry.IsDirectory);

				queue.Enqueue(new FtpDeleteFile("snapshot.jpg"));
				queue.Execute(session);
				Assert.Empty(session.Listing());
				Assert.Throws<FtpException>(() => session.CurrentDirectory = "missing");

				session.Close();
				Assert.True(session.IsClosed);

				FtpSession wrong = new FtpSession("WebPublishing");
				wrong.Open("127.0.0.1", port);
				FtpException refused = Assert.Throws<FtpException>(() => wrong.Login("u", "wrong"));
				Assert.Equal(FtpResponseCode.NotLoggedIn, refused.ResponseCode);
				wrong.Close();
			}
			finally
			{
				session.Close();
				Stop(server);
			}
		}

		[Fact]
		public void ASecondStartSeesTheFirstWithItsProcessIdAndHandsItTheMode()
		{
			MainHandle main = new MainHandle();
			int lastProcId;
			SingleApplicationInstance first;
			Assert.False(SingleApplicationInstance.IsApplicationRunning(main.Handle, "GarrilinRemote", (int)RemoteMode.ShowMainForm, out lastProcId, out first));
			try
			{
				Assert.Equal(0, lastProcId);
				int mode = -1;
				main.SecondInstance += delegate(object s, SecondInstanceEventArgs e) { mode = e.Mode; };

				// The remote program started again with /stop finds this instance and hands it its mode.
				string program = typeof(RemoteMain).Assembly.Location;
				Process second = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\" /stop") { UseShellExecute = false });
				try
				{
					Assert.True(SocketTests.WaitUntil(() => mode >= 0, 60));
				}
				finally
				{
					if (!second.WaitForExit(30000))
						second.Kill();
				}
				Assert.Equal((int)RemoteMode.Shutdown, mode);

				mode = -1;
				SingleApplicationInstance again;
				Assert.True(SingleApplicationInstance.IsApplicationRunning(new MainHandle().Handle, "GarrilinRemote", (int)RemoteMode.StartHidden, out lastProcId, out again));
				Assert.Null(again);
				Assert.Equal(Process.GetCurrentProcess().Id, lastProcId);
				Assert.True(SocketTests.WaitUntil(() => mode >= 0));
				Assert.Equal((int)RemoteMode.StartHidden, mode);
			}
			finally
			{
				if (first != null)
					first.Dispose();
				main.Dispose();
			}
		}

		[Fact]
		public void DownloaderFetchesAFileAndReportsAnUnreachableServerAsAnError()
		{
			string served = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			byte[] update = RandomBytes(300000, 4);
			File.WriteAllBytes(Path.Combine(served, "update.exe"), update);
			int port = FreePort();
			Process server = StartPython(served, port, string.Format("-m http.server --bind 127.0.0.1 {0}", port));
			try
			{
				string local = ObjectStoreTests.TempPath("GarrilinRemoteSetup.exe");
				AsyncDownloader download = new AsyncDownloader(string.Format("http://127.0.0.1:{0}/update.exe", port));
				DownloadCompleteEventArgs complete = null;
				DownloadErrorEventArgs error = null;
				DownloadProgressEventArgs progress = null;
				download.DownloadComplete += delegate(object s, DownloadCompleteEventArgs e) { complete = e; };
				download.DownloadError += delegate(object s, DownloadErrorEventArgs e) { error = e; };
				download.DownloadProgress += delegate(object s, DownloadProgressEventArgs e) { progress = e; };
				download.StartFile(local);
				Assert.True(SocketTests.WaitUntil(() => complete != null || error != null));
				Assert.Null(error);
				Assert.Equal(local, complete.Path);
				Assert.Equal(update.Length, progress.Total);
				Assert.Equal(100, progress.PercentComplete);
				ControlPaintTests.Pump(200);
				Assert.Equal(update, File.ReadAllBytes(local));
			}
			finally
			{
				Stop(server);
			}

			AsyncDownloader unreachable = new AsyncDownloader(string.Format("http://127.0.0.1:{0}/update.exe", FreePort()));
			DownloadErrorEventArgs failed = null;
			bool completed = false;
			unreachable.DownloadError += delegate(object s, DownloadErrorEventArgs e) { failed = e; };
			unreachable.DownloadComplete += delegate { completed = true; };
			unreachable.StartFile(ObjectStoreTests.TempPath("GarrilinRemoteSetup.exe"));
			Assert.True(SocketTests.WaitUntil(() => failed != null || completed));
			Assert.False(completed);
			Assert.NotNull(failed.Error);
		}
	}
}
