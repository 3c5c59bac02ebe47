using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Microsoft.Win32;
using Selrefen.Controls;
using Selrefen.DirectShow;
using Selrefen.Garrilin;
using Selrefen.ObjectData;
using Xunit;

namespace Garrilin.Tests
{
	public class SetupTests
	{
		// The program with what the Setup tab does to the events, the storage and the settings.
		public class SetupRun : StartupTests.GarrilinRun
		{
			const string RegistrationKey = @"SOFTWARE\Selrefen\Garrilin\1.0\Registration";

			static CameraEvent Find(DateTime start)
			{
				foreach (CameraEvent e in CameraEvent.FindEvents(start.Date, start.Date.AddDays(1)))
					if (e.StartTime == start)
						return e;
				return null;
			}

			// An event of the stand-in camera as CameraManager records one: its video, the event and its snapshot.
			public void Record(DateTime start, string tag, string comment)
			{
				new DataTests.DataRun().Record("Test Camera", start, 3, tag, comment);
				File.WriteAllText(Find(start).ImageFileName, "snapshot");
			}

			public void AddComment(DateTime start, string comment)
			{
				Find(start).AddComment(comment);
			}

			// The events of the last two years as the event list shows them, and whether their files are there.
			public string Events()
			{
				SortedList found = new SortedList();
				foreach (CameraEvent e in CameraEvent.FindEvents(DateTime.Today.AddYears(-2), DateTime.Today.AddDays(1)))
				{
					StringBuilder sb = new StringBuilder(string.Format("-{0} {1:HH:mm}", (DateTime.Today - e.StartTime.Date).Days, e.StartTime));
					foreach (EventTag t in e.Tags)
						sb.Append(" " + t.Description);
					foreach (EventComment c in e.Comments)
						sb.Append(" " + c.Comment);
					sb.Append(File.Exists(e.VideoFileName) && File.Exists(e.ImageFileName) ? " files" : " no files");
					found[e.StartTime] = sb.ToString();
				}
				return string.Join(", ", (string[])new ArrayList(found.Values).ToArray(typeof(string)));
			}

			public bool AutoDeleteEvents
			{
				set
				{
					Preferences prefs = Startup.StartupMain.Preferences;
					prefs.AutoDeleteDays = 30;
					prefs.AutoDeleteEvents = value;
				}
			}

			// Record Now on the stand-in camera, the publishing and the registration, as the licence rule leaves them.
			public string Licence()
			{
				CameraManager cameras = Startup.StartupMain.CameraManager;
				CameraDevice device = CameraDevice.FindDevice(CaptureDevice.FindDevices()[0].DevicePath);
				cameras.ManualStartRecording(device);
				bool recording = cameras.IsManualRecording(device);
				cameras.ManualStopRecording(device);
				string user, email, key;
				return string.Format("expired {0}, Record Now {1}, publishing {2}, registered {3}", CameraManager.IsExpired, recording,
					cameras.WebManager.Enabled, RegistrationDialog.GetRegistrationInfo(out user, out email, out key));
			}

			public void PublishToFolder(string folder)
			{
				Preferences prefs = Startup.StartupMain.Preferences;
				prefs.WebPublishingMode = WebPublishingMode.Local;
				prefs.LocalWebPath = folder;
				prefs.WebPublishingEnabled = true;
			}

			public void StoreRegistration(string user, string email, string key)
			{
				using (RegistryKey k = Registry.LocalMachine.CreateSubKey(RegistrationKey))
				{
					k.SetValue("User Name", user);
					k.SetValue("Email Address", email);
					k.SetValue("License Key", key);
				}
			}

			// Removes the registration and the keys above it that it leaves empty.
			public void RemoveRegistration()
			{
				for (string key = RegistrationKey; key != ""; key = key.Substring(0, Math.Max(0, key.LastIndexOf('\\'))))
				{
					using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
						if (k != null && (k.SubKeyCount > 0 || k.ValueCount > 0) && key != RegistrationKey)
							return;
					Registry.LocalMachine.DeleteSubKeyTree(key, false);
				}
			}

			// Moves the storage as MoveEventStorage does, closing the message boxes it shows; their number.
			public int MoveEventStorageRefused(string folder)
			{
				int closed = 0;
				using (Timer close = new Timer())
				{
					close.Interval = 100;
					close.Tick += delegate
					{
						foreach (Form f in new ArrayList(Application.OpenForms))
							if (f.Text == "Event Storage")
							{
								f.Close();
								closed++;
							}
					};
					close.Start();
					string moved = MoveEventStorage(folder);
					Assert.Equal(Preferences.DefaultEventBasePath, moved);
					Assert.Equal(Preferences.DefaultEventBasePath, Startup.StartupMain.Preferences.EventBasePath);
				}
				return closed;
			}

			// What the Setup tab does once a new folder for the event storage is chosen; the folder the
			// events are in afterwards.
			public string MoveEventStorage(string folder)
			{
				CameraManager cameras = Startup.StartupMain.CameraManager;
				Assert.True(cameras.ConnectToEventsPath(folder));
				cameras.StopAllMonitoring();
				try
				{
					if (MoveEventStorageDialog.ShowDialog(ref folder) == DialogResult.OK)
					{
						Preferences.PreferencesMain.EventBasePath = folder;
						CameraEvent.EventBasePath = folder;
					}
				}
				finally
				{
					cameras.StartAllMonitoring();
				}
				return CameraEvent.EventBasePath;
			}
		}

		static string Files(string folder)
		{
			ArrayList files = new ArrayList();
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
					if (Path.GetFileName(file) != "Garrilin.data")
						files.Add(file.Substring(folder.Length).TrimStart('/'));
			files.Sort(StringComparer.Ordinal);
			return string.Join(" ", (string[])files.ToArray(typeof(string)));
		}

		static string EventFile(DateTime start, string extension)
		{
			return string.Format("{0:yyyy/MM/dd}/{1}{2}", start, CameraManager.EventFileName(start, 1), extension);
		}

		[Fact]
		public void AutoDeleteRemovesOnlyUncategorisedEventsOlderThanItsDaysWithTheirFiles()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			DateTime today = DateTime.Today;
			SetupRun run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			try
			{
				run.Record(today.AddDays(-40).AddHours(10), null, "Mail carrier");
				run.Record(today.AddDays(-40).AddHours(11), "Visitors", null);
				run.Record(today.AddDays(-31).AddHours(9), null, null);
				run.Record(today.AddDays(-30).AddHours(9), null, null);
				run.Record(today.AddDays(-2).AddHours(9), null, null);
				run.AutoDeleteEvents = true;
			}
			finally
			{
				run.Stop();
			}

			// Auto-delete runs at the start.
			string kept = "-40 11:00 Visitors files, -30 09:00 files, -2 09:00 files";
			run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			try
			{
				Assert.Equal(kept, run.Events());
				DateTime[] starts = { today.AddDays(-40).AddHours(11), today.AddDays(-30).AddHours(9), today.AddDays(-2).AddHours(9) };
				ArrayList files = new ArrayList();
				foreach (DateTime start in starts)
				{
					files.Add(EventFile(start, ".asf"));
					files.Add(EventFile(start, ".jpg"));
				}
				files.Sort(StringComparer.Ordinal);
				Assert.Equal(string.Join(" ", (string[])files.ToArray(typeof(string))), Files(Path.Combine(basePath, "Events")));
				run.AutoDeleteEvents = false;
			}
			finally
			{
				run.Stop();
			}

			run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			try
			{
				Assert.Equal(kept, run.Events());
			}
			finally
			{
				run.Stop();
			}
		}

		[Fact]
		public void MovingTheEventStorageMovesTheFilesAndTheRecordsThatLaterChangesAndStartsUse()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string storage = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			DateTime old = DateTime.Today.AddDays(-3).AddHours(10), recent = DateTime.Today.AddDays(-1).AddHours(8);
			SetupRun run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			string events;
			try
			{
				run.Record(old, "Visitors", "Mail carrier");
				run.Record(recent, null, null);
				events = run.Events();
				string files = Files(Path.Combine(basePath, "Events"));

				Assert.Equal(Path.Combine(storage, "Events") + "/", run.MoveEventStorage(storage));
				Assert.False(Directory.Exists(Path.Combine(basePath, "Events")));
				Assert.Equal(files, Files(Path.Combine(storage, "Events")));
				Assert.Equal(events, run.Events());
				run.AddComment(old, "Moved");
			}
			finally
			{
				run.Stop();
			}

			run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			try
			{
				Assert.Equal(events.Replace("Mail carrier", "Mail carrier Moved"), run.Events());
				Assert.False(Directory.Exists(Path.Combine(basePath, "Events")));
			}
			finally
			{
				run.Stop();
			}
		}

		[Fact]
		public void EventsAreNotMovedIntoTheirOwnFolderAndAFailedMoveLeavesThemWhereTheyWere()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string storage = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			DateTime lastYear = DateTime.Today.AddYears(-1).AddHours(10), recent = DateTime.Today.AddDays(-1).AddHours(8);
			SetupRun run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			try
			{
				run.Record(lastYear, null, null);
				run.Record(recent, null, null);
				string events = run.Events(), files = Files(Path.Combine(basePath, "Events"));

				Assert.Equal(1, run.MoveEventStorageRefused(Path.Combine(basePath, "Events")));
				Assert.Equal(files, Files(Path.Combine(basePath, "Events")));

				// A file where the folder of this year's events is to go stops the copy.
				Directory.CreateDirectory(Path.Combine(storage, "Events"));
				File.WriteAllText(Path.Combine(storage, "Events", recent.ToString("yyyy")), "in the way");
				Assert.Equal(1, run.MoveEventStorageRefused(storage));
				Assert.False(Directory.Exists(Path.Combine(storage, "Events")));
				Assert.Equal(files, Files(Path.Combine(basePath, "Events")));
				Assert.Equal(events, run.Events());
			}
			finally
			{
				run.Stop();
			}
		}

		[Fact]
		public void TrialPastItsEndIsExpiredAndRefusesRecordNowAndPublishingWhateverAMadeUpKeySays()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string site = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			SetupRun run = StartupTests.Start<SetupRun>(basePath, StartupMode.StartHidden);
			try
			{
				Assert.Equal("expired False, Record Now True, publishing False, registered False", run.Licence());
				run.PublishToFolder(site);
			}
			finally
			{
				run.Stop();
			}

			// The trial began 31 days ago.
			string prefsFile = Path.Combine(basePath, "Preferences.data");
			string prefs = File.ReadAllText(prefsFile);
			string backdated = Regex.Replace(prefs, "_FirstRunDate=\"\\d+\"", "_FirstRunDate=\"" + DateTime.Now.AddDays(-31).Ticks + "\"");
			Assert.NotEqual(prefs, backdated);
			File.WriteAllText(prefsFile, backdated);

			run = StartupTests.Start<SetupRun>(basePath, StartupMode.ShowMainForm);
			try
			{
				run.StoreRegistration("Made Up", "made.up@example.com", "MADEUPKEY0MADEUPKEY1MADEUPKEY2MADEUPKEY3ABA");
				Assert.Equal("expired True, Record Now False, publishing False, registered False", run.Licence());
				Assert.Equal("Publishing: Off", run.PublishingToggle());
				Assert.Equal("Publishing: Off", run.TurnPublishing(true));
				Assert.Equal("expired True, Record Now False, publishing False, registered False", run.Licence());
			}
			finally
			{
				run.RemoveRegistration();
				run.Stop();
			}
		}
	}
}
