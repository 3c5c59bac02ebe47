using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Selrefen.Controls;
using Selrefen.Garrilin;
using Selrefen.Interop;
using Xunit;

namespace Garrilin.Tests
{
	public class StartupTests
	{
		// One start of the whole program as GarrilinApplication makes it, in an AppDomain of its own:
		// the object store, the preferences and the stand-in devices are static, so a later start
		// sees only what this one wrote to disk.
		public class GarrilinRun : MarshalByRefObject
		{
			SingleApplicationInstance _Instance;

			public void Start(string basePath, StartupMode mode, bool firstInstance)
			{
				MainHandle main = new MainHandle();
				int lastProcId;
				if (firstInstance)
					Assert.False(SingleApplicationInstance.IsApplicationRunning(main.Handle, "Garrilin", (int)mode, out lastProcId, out _Instance));
				Startup.BasePath = basePath;
				Startup.Create(main, mode);
			}

			public void Stop()
			{
				Startup.Dispose();
				if (_Instance != null)
					_Instance.Dispose();
			}

			// Runs the program's message loop in its AppDomain for a while.
			public void Pump(int milliseconds)
			{
				ControlPaintTests.Pump(milliseconds);
			}

			public bool WaitForMainForm()
			{
				return SocketTests.WaitUntil(() => Tabs() != null, 30);
			}

			// A later start with the kill argument hands its mode to this one (from this process: a real
			// one would then end the process it found, the test runner); true once the program's message
			// loop has ended.
			public bool Kill()
			{
				int lastProcId;
				SingleApplicationInstance none;
				Assert.True(SingleApplicationInstance.IsApplicationRunning(new MainHandle().Handle, "Garrilin", (int)StartupMode.Kill, out lastProcId, out none));
				bool ended = true;
				using (Timer guard = new Timer())
				{
					guard.Interval = 10000;
					guard.Tick += delegate { ended = false; Application.ExitThread(); };
					guard.Start();
					Application.Run();
				}
				return ended;
			}

			public string Tabs()
			{
				MainForm form = Startup.StartupMain.MainForm;
				if (form == null || !form.Visible)
					return null;
				string tabs = "";
				foreach (GelTab tab in form.Tabs.Tabs)
					tabs += tab.Text + (tab == form.Tabs.ActiveTab ? "* " : " ");
				return tabs.Trim();
			}

			public void EnterStealthMode(string password)
			{
				Startup.StartupMain.Preferences.StealthPassword = password;
				Startup.StartupMain.EnterStealthMode();
			}

			// A later start without arguments hands its mode to this one; the stealth password, when
			// asked for, is answered with password. Whether the main form shows then.
			public bool SecondStart(string password)
			{
				int lastProcId;
				SingleApplicationInstance none;
				Assert.True(SingleApplicationInstance.IsApplicationRunning(new MainHandle().Handle, "Garrilin", (int)StartupMode.ShowMainForm, out lastProcId, out none));
				using (Timer answer = new Timer())
				{
					answer.Interval = 100;
					answer.Tick += delegate
					{
						foreach (Form f in new ArrayList(Application.OpenForms))
						{
							TextBox box = ControlTests.Find<TextBox>(f, t => t.PasswordChar == '*');
							if (box != null && f.Modal)
							{
								box.Text = password;
								((Button)f.AcceptButton).PerformClick();
							}
						}
					};
					answer.Start();
					Pump(1000);
				}
				return Tabs() != null;
			}

			// Runs xdotool with args on the display while the program's message loop runs.
			public void Keys(string args)
			{
				Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false });
				while (!xdotool.HasExited)
					Pump(50);
			}

			// Sets the hotkey's letter and the stealth password as the Setup tab does.
			public void SetUp(char hotKey, string password)
			{
				Startup.StartupMain.Preferences.AssignHotKey(hotKey);
				Startup.StartupMain.Preferences.StealthPassword = password;
			}

			// Presses the hotkey (keys, as xdotool names them) and types password into the stealth password
			// prompt when it is asked; whether the main form shows then.
			public bool HotKey(string keys, string password)
			{
				int ticks = 0;
				using (Timer answer = new Timer())
				{
					answer.Interval = 100;
					answer.Tick += delegate
					{
						foreach (Form f in new ArrayList(Application.OpenForms))
						{
							if (!f.Modal || ControlTests.Find<TextBox>(f, t => t.PasswordChar == '*') == null)
								continue;
							if (ticks++ == 0)
							{
								Process.Start("xdotool", "type \"" + password + "\"").WaitForExit();
								Process.Start("xdotool", "key Return").WaitForExit();
							}
							else if (ticks == 30)
								f.Close(); // the typed password did not arrive
						}
					};
					answer.Start();
					Keys("key " + keys);
					return SocketTests.WaitUntil(() => Tabs() != null, 10);
				}
			}

			public string PublishingToggle()
			{
				return ControlTests.Find<GelButton>(Startup.StartupMain.MainForm, b => b.Text.StartsWith("Publishing")).Text;
			}

			// Clicks the status strip's Publishing toggle so that the last click turns publishing on (or
			// off); the toggle's text then.
			public string TurnPublishing(bool on)
			{
				GelButton toggle = ControlTests.Find<GelButton>(Startup.StartupMain.MainForm, b => b.Text.StartsWith("Publishing"));
				if (toggle.Pushed == on)
					toggle.PerformClick();
				toggle.PerformClick();
				return toggle.Text;
			}

			// What the Setup tab and the status strip change, as they change it.
			public void ChangeSettings()
			{
				Startup main = Startup.StartupMain;
				main.Preferences.AutoDeleteDays = 12;
				main.Preferences.WebPageTitle = "Front Door";
				main.Colors.TwoColorScheme(ColorSettings.GreyColor1, Color.FromArgb(200, 40, 40));
				main.CameraManager.StopAllMonitoring();
			}

			// Text put into the Setup tab's days box, as a paste from its menu puts it.
			public void PasteAutoDeleteDays(string text)
			{
				ControlTests.Find<TextBox>(Startup.StartupMain.MainForm, t => t.Name == "oldDays").Text = text;
			}

			public string Settings()
			{
				Startup main = Startup.StartupMain;
				Preferences prefs = main.Preferences;
				return string.Format("{0} {1} {2} {3} {4}", prefs.AutoDeleteDays, prefs.WebPageTitle, prefs.AccentColor.ToArgb(),
					main.CameraManager.IsMonitoring, prefs.FirstRunDate.Ticks);
			}
		}

		internal static GarrilinRun Start(string basePath, StartupMode mode, bool firstInstance = false)
		{
			return Start<GarrilinRun>(basePath, mode, firstInstance);
		}

		internal static T Start<T>(string basePath, StartupMode mode, bool firstInstance = false) where T : GarrilinRun
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", basePath);
			AppDomain domain = AppDomain.CreateDomain("Garrilin " + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
			T run = (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
			run.Start(basePath, mode, firstInstance);
			return run;
		}

		[Fact]
		public void ProgramOpensItsFourTabsAndFindsItsSettingsAgainAfterARestart()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			GarrilinRun run = Start(basePath, StartupMode.ShowMainForm);
			string settings;
			try
			{
				Assert.Equal("Setup Monitor* Notify Archive", run.Tabs());
				run.ChangeSettings();
				run.PasteAutoDeleteDays("1x");
				settings = run.Settings();
			}
			finally
			{
				run.Stop();
			}
			Assert.StartsWith("12 Front Door -3659736 False ", settings);

			run = Start(basePath, StartupMode.StartHidden);
			try
			{
				Assert.Null(run.Tabs());
				Assert.Equal(settings, run.Settings());
			}
			finally
			{
				run.Stop();
			}
		}

		[Fact]
		public void SecondStartShowsTheRunningProgramAndTheKillArgumentEndsIt()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			GarrilinRun run = Start(basePath, StartupMode.StartHidden, true);
			try
			{
				Assert.Null(run.Tabs());
				string program = Path.Combine(Path.GetDirectoryName(typeof(Startup).Assembly.Location), "Garrilin.exe");
				Process second = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false });
				bool ended = second.WaitForExit(30000);
				if (!ended)
					second.Kill();
				Assert.True(ended, "the second start kept running");
				Assert.True(run.WaitForMainForm(), "the running program did not show its main form");
				Assert.True(run.Kill(), "the kill argument did not end the running program");
			}
			finally
			{
				run.Stop();
			}
		}

		[Fact]
		public void InStealthModeALaterStartShowsTheProgramOnlyForTheStealthPassword()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			GarrilinRun run = Start(basePath, StartupMode.ShowMainForm, true);
			try
			{
				run.EnterStealthMode("hide me");
				Assert.Null(run.Tabs());
				Assert.False(run.SecondStart("wrong"));
				Assert.True(run.SecondStart("hide me"));
			}
			finally
			{
				run.Stop();
			}
		}

		// Keys go to the window under the pointer: the middle of the screen, where the program's windows open.
		[Fact]
		public void StealthModeKeysHideTheProgramAndItsHotkeyBringsItBackForTheTypedPassword()
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			GarrilinRun run = Start(basePath, StartupMode.ShowMainForm);
			try
			{
				run.SetUp('K', "hide me");
				run.Keys("mousemove 640 512 keydown ctrl+alt+s sleep 0.5 keyup ctrl+alt+s");
				Assert.Null(run.Tabs());
				Assert.False(run.HotKey("super+y", "hide me"));
				Assert.True(run.HotKey("super+k", "hide me"));
			}
			finally
			{
				run.Stop();
			}
		}
	}
}
