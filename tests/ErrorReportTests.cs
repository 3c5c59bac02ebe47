using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using ErrorReporting;
using Selrefen.Common;
using Xunit;

namespace Garrilin.Tests
{
	public class ErrorReportTests
	{
		internal static string RepoPath(string relative)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Garrilin.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return Path.Combine(dir, relative);
		}

		internal static Process StartServer(string script, params string[] args)
		{
			Process p = Process.Start(new ProcessStartInfo("python3", "\"" + RepoPath(script) + "\" " + string.Join(" ", args)) { UseShellExecute = false });
			return p;
		}

		internal static void WaitForPort(int port)
		{
			for (int i = 0; i < 100; i++)
			{
				try { using (new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			throw new TimeoutException("nothing listens on port " + port);
		}

		static ErrorReportEventArgs Send(string email, out int progressEvents)
		{
			ErrorReport.ReportUrl = "http://127.0.0.1:8766/report";
			ErrorReportEventArgs result = null;
			int progress = 0;
			using (ErrorReport report = new ErrorReport())
			{
				report.SendProgress += delegate(object s, PostProgressEventArgs e) { progress++; Assert.True(e.Position <= e.Total); };
				report.SendComplete += delegate(object s, ErrorReportEventArgs e) { result = e; };
				report.Send(email, "The camera stops after an hour.", null, "00:11:22:33:44:55");
				DateTime end = DateTime.Now.AddSeconds(20);
				while (result == null && DateTime.Now < end)
				{
					System.Windows.Forms.Application.DoEvents();
					Thread.Sleep(10);
				}
			}
			progressEvents = progress;
			return result;
		}

		[Fact]
		public void ReportReachesTheServerWithItsTextAndFollowUpAddress()
		{
			string folder = ObjectStoreTests.TempPath("reports");
			Process server = StartServer("stubs/ReportServer/report_server.py", folder, "8766");
			try
			{
				WaitForPort(8766);
				int progress;
				ErrorReportEventArgs result = Send("ann@example.com", out progress);
				Assert.NotNull(result);
				Assert.True(result.Succeeded, result.Exception == null ? "" : result.Exception.Message);
				Assert.True(progress > 0);
				string[] files = Directory.GetFiles(folder);
				Assert.Single(files);
				string body = Uri.UnescapeDataString(File.ReadAllText(files[0]).Replace('+', ' '));
				Assert.Contains("message=The camera stops after an hour.", body);
				Assert.Contains("email=ann@example.com", body);
				Assert.Contains("mac=00:11:22:33:44:55", body);
			}
			finally
			{
				server.Kill();
				server.WaitForExit();
			}
		}

		[Fact]
		public void ReportToAServerThatIsNotRunningFails()
		{
			int progress;
			ErrorReportEventArgs result = Send(null, out progress);
			Assert.NotNull(result);
			Assert.False(result.Succeeded);
			Assert.NotNull(result.Exception);
		}
	}
}
