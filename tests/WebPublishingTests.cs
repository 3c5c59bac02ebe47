using System;
using System.Collections;
using System.IO;
using System.Threading;
using Selrefen.Controls;
using Selrefen.DirectShow;
using Selrefen.Garrilin;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Xunit;

namespace Garrilin.Tests
{
	public class WebPublishingTests
	{
		// The program with what the web publishing settings and the wizard's web page set.
		public class WebRun : StartupTests.GarrilinRun
		{
			CameraEvent _Recorded;

			public void PublishToFolder(string folder)
			{
				Preferences prefs = Startup.StartupMain.Preferences;
				prefs.WebPublishingMode = WebPublishingMode.Local;
				prefs.LocalWebPath = folder;
				prefs.WebTemplate = "Basic";
				prefs.WebPageTitle = "Front Door";
				prefs.WebPublishingEnabled = true;
				foreach (CameraInformation camera in ObjectCache.FindAll(typeof(CameraInformation)))
				{
					camera.PublishingEnabled = true;
					camera.LiveImageRefreshTime = 300;
				}
			}

			// Record Now on the first camera for a second; returns the event's published file name without
			// its extension, and its time and length as the page shows them.
			public string[] RecordNow()
			{
				CameraManager cameras = Startup.StartupMain.CameraManager;
				CameraDevice device = CameraDevice.FindDevice(CaptureDevice.FindDevices()[0].DevicePath);
				CameraEvent recorded = null;
				EventHandler<CameraEventEventArgs> ended = delegate(object s, CameraEventEventArgs e)
				{
					if (e.Complete)
						recorded = e.CameraEvent;
				};
				cameras.CameraEventNotification += ended;
				cameras.ManualStartRecording(device);
				Pump(1000);
				cameras.ManualStopRecording(device);
				Assert.True(SocketTests.WaitUntil(() => recorded != null), "no event was recorded");
				cameras.CameraEventNotification -= ended;
				_Recorded = recorded;
				return new string[] { FtpAction.SafeFtpPath(CameraManager.EventFileName(_Recorded.StartTime, device.PrimaryKey)),
					ControlUtils.DateTimeToRelativeString(_Recorded.StartTime), ControlUtils.DurationText(_Recorded.Duration) };
			}

			public void Recycle()
			{
				_Recorded.IsRecycled = true;
			}

			// Whether the publisher's listing of the folder that holds the recorded event's files finds that event.
			public bool Listed()
			{
				FrameQueue queue = new FrameQueue(_Recorded.Camera, new ManualResetEvent(false));
				queue.RetrieveListing(Path.GetDirectoryName(_Recorded.VideoFileName));
				return queue.PublishedEvents.Contains(_Recorded);
			}
		}

		static WebRun StartWithTwoCameras(string basePath, StartupMode mode)
		{
			Environment.SetEnvironmentVariable("GARRILIN_CAMERAS", "2");
			try
			{
				return StartupTests.Start<WebRun>(basePath, mode);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GARRILIN_CAMERAS", null);
			}
		}

		// The files of the site; the images folder's category images are left out, as they depend on the
		// categories there are when publishing begins.
		static string Files(string folder)
		{
			ArrayList files = new ArrayList();
			foreach (string file in Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories))
				if (!file.Substring(folder.Length + 1).StartsWith("images/"))
					files.Add(file.Substring(folder.Length + 1));
			files.Sort(StringComparer.Ordinal);
			return string.Join(" ", (string[])files.ToArray(typeof(string)));
		}

		static string Page(string site, string name)
		{
			string file = Path.Combine(site, name);
			return File.Exists(file) ? File.ReadAllText(file).Replace("\r\n", "\n") : "";
		}

		static string CameraLink(string name, string eventLine)
		{
			string folder = name.Replace(" ", "");
			return string.Format("<h2><a href=\"{0}.html\">{1}</a></h2>\n<p><a href=\"{0}.html\"><img src=\"{0}/Frame-000.jpg\" width=\"352\" height=\"288\" alt=\"{1}\"></a></p>\n{2}\n",
				folder, name, eventLine);
		}

		// The index page in either order of the cameras, which the publisher keeps in a hash table.
		static string[] Index(string eventLine)
		{
			string head = "<html>\n<head>\n<title>Front Door</title>\n<meta http-equiv=\"refresh\" content=\"60\">\n</head>\n<body>\n<h1>Front Door</h1>\n";
			string first = CameraLink("Test Camera", eventLine), second = CameraLink("Test Camera 2", ""), tail = "\n</body>\n</html>\n";
			return new string[] { head + first + second + tail, head + second + first + tail };
		}

		// Waits until the event's video and its mention on the index and camera pages are all there, or all gone.
		static void WaitUntilPublished(WebRun run, string site, string name, bool published)
		{
			Func<bool>[] shown =
			{
				() => Page(site, "index.html").Contains(name),
				() => Page(site, "TestCamera.html").Contains(name),
				() => File.Exists(Path.Combine(site, "TestCamera", name + ".asf"))
			};
			Assert.True(SocketTests.WaitUntil(() =>
				{
					run.Pump(100);
					return Array.TrueForAll(shown, s => s() == published);
				}), name + (published ? " was not published" : " stayed published"));
		}

		[Fact]
		public void PublishersListingOfARecordedEventsFilesFindsTheEvent()
		{
			WebRun run = StartupTests.Start<WebRun>(Path.GetDirectoryName(ObjectStoreTests.TempPath("x")), StartupMode.StartHidden);
			try
			{
				run.RecordNow();
				Assert.True(run.Listed());
			}
			finally
			{
				run.Stop();
			}
		}

		[Fact]
		public void PublishingToAFolderWritesEachCamerasImagesItsEventsAndTheTemplatesPagesAndDropsRecycledEvents()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string site = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			WebRun run = StartWithTwoCameras(basePath, StartupMode.StartHidden);
			try
			{
				run.PublishToFolder(site);
			}
			finally
			{
				run.Stop();
			}

			// Publishing set on, the next start publishes from the first frames on.
			string[] second;
			run = StartWithTwoCameras(basePath, StartupMode.ShowMainForm);
			try
			{
				string[] evt = run.RecordNow();
				string video = evt[0] + ".asf", image = evt[0] + ".jpg";
				WaitUntilPublished(run, site, evt[0], true);

				Assert.Equal("TestCamera TestCamera.html TestCamera/" + video + " TestCamera/" + image + " TestCamera/Frame-000.jpg TestCamera/Frame-001.jpg"
					+ " TestCamera2 TestCamera2.html TestCamera2/Frame-000.jpg TestCamera2/Frame-001.jpg images index.html", Files(site));
				Assert.Contains(Page(site, "index.html"), Index(string.Format("<p>Latest event: <a href=\"TestCamera/{0}\">{1}</a>, {2}</p>\n", video, evt[1], evt[2])));
				Assert.Contains(string.Format("<p><a href=\"TestCamera/{0}\"><img src=\"TestCamera/{1}\" width=\"146\" height=\"120\" alt=\"{1}\"></a>\n{2}, {3}, ", video, image, evt[1], evt[2]),
					Page(site, "TestCamera.html"));
				Assert.Contains("<h2>Snapshots</h2>\n<p><img src=\"TestCamera/Frame-001.jpg\" width=\"146\" height=\"120\" alt=\"\">\n</p>", Page(site, "TestCamera.html"));

				run.Recycle();
				WaitUntilPublished(run, site, evt[0], false);
				Assert.Contains(Page(site, "index.html"), Index(""));
				Assert.False(File.Exists(Path.Combine(site, "TestCamera", image)));

				// An event recycled while publishing is off leaves the site when publishing is turned on again.
				second = run.RecordNow();
				WaitUntilPublished(run, site, second[0], true);
				Assert.Equal("Publishing: Off", run.TurnPublishing(false));
				run.Recycle();
				run.Pump(1000);
				WaitUntilPublished(run, site, second[0], true);
			}
			finally
			{
				run.Stop();
			}

			run = StartWithTwoCameras(basePath, StartupMode.ShowMainForm);
			try
			{
				Assert.Equal("Publishing: On", run.TurnPublishing(true));
				WaitUntilPublished(run, site, second[0], false);
				Assert.False(File.Exists(Path.Combine(site, "TestCamera", second[0] + ".jpg")));
			}
			finally
			{
				run.Stop();
			}
		}
	}
}
