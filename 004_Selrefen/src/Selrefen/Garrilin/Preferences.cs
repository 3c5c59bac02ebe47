/*
 * The settings of Garrilin. One object, PreferencesMain, loaded from and saved to the Preferences
 * data file that the DataManager writes whenever a setting changes. Starting at login is kept in
 * the user's Run registry value rather than in the file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

using Selrefen.Common;
using Selrefen.Objects;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
	[TypeAffinity("Preferences")]
	public class Preferences : SerializableObject
	{
		private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

		private static Preferences _Main;

		private bool _WebPublishingEnabled;
		private WebPublishingMode _WebPublishingMode = WebPublishingMode.None;
		private string _LocalWebPath;
		private string _FtpServer;
		private int _FtpPort = 21;
		private string _FtpRootPath;
		private string _FtpUsername;
		private string _FtpPassword;
		private string _WebTemplate;
		private string _WebPageTitle = "Garrilin";
		private bool _LiveViewPinned;
		private bool _LiveViewMulti;
		private char _HotKeyChar = 'Y';
		private int _VideoQuality = 75;
		private int _FramesPerSecond = 30;
		private bool _AutoDeleteEvents;
		private int _AutoDeleteDays = 30;
		private long _DiskUsageLimit = -1;
		private string _EventBasePath;
		private string _StealthPassword;
		private string _StealthEmail;
		private string _EmailServer;
		private int _EmailPort = 25;
		private string _EmailUsername;
		private string _EmailPassword;
		private string _EmailAddress;
		private bool _MonitoringEnabled = true;
		private bool _NotificationsEnabled = true;
		private Color _AccentColor = Color.Empty;
		private DateTime _FirstRunDate;
		private SerializableStringCollection _CategoryImages;
		private SerializableStringCollection _UserImages;
		private SerializableStringCollection _CustomSounds;

		public event EventHandler WebPublishingEnabledChanged;
		public event EventHandler HotKeyChanged;

		protected Preferences()
		{
			_CategoryImages = new SerializableStringCollection(this);
			_UserImages = new SerializableStringCollection(this);
			_CustomSounds = new SerializableStringCollection(this);
		}

		/// <summary>
		/// Loads the preferences from their data file, or creates them on the first run, when the
		/// trial begins. The DataManager must be initialized first.
		/// </summary>
		public static Preferences Load()
		{
			Preferences prefs = null;
			ArrayList loaded = DataManager.Active.Loader.Load(FileName);
			if(loaded != null)
				foreach(object o in loaded)
					if(o is Preferences)
						prefs = (Preferences)o;
			if(prefs == null)
			{
				prefs = new Preferences();
				prefs._FirstRunDate = DateTime.Now;
				prefs.Activate();
			}
			_Main = prefs;
			return prefs;
		}

		/// <summary>
		/// Lets go of the loaded preferences once they are saved, so that a later Load reads them again.
		/// </summary>
		public static void Unload()
		{
			if(_Main == null)
				return;
			ObjectCache.CacheForType(typeof(Preferences)).Forget(_Main);
			_Main = null;
		}

		public static Preferences PreferencesMain
		{
			get { return _Main; }
		}

		public static string FileName
		{
			get { return Path.Combine(Startup.BasePath, "Preferences.data"); }
		}

		public static string DefaultEventBasePath
		{
			get { return Utils.EnsureTrailingBackslash(Path.Combine(Startup.BasePath, "Events")); }
		}

		public static string GarrilinExePath
		{
			get { return Utils.ExecutablePath; }
		}

		public static Version GarrilinVersion
		{
			get { return Assembly.GetEntryAssembly().GetName().Version; }
		}

		/// <summary>
		/// Causes Windows to run Garrilin, hidden in the tray, when the user logs on.
		/// </summary>
		public static bool StartGarrilinOnLogin
		{
			get
			{
				try
				{
					using(RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey, false))
						return key != null && !Utils.IsEmpty((string)key.GetValue("Garrilin", ""));
				}
				catch
				{
					return false;
				}
			}
			set
			{
				try
				{
					using(RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
					{
						if(value)
							key.SetValue("Garrilin", string.Format("\"{0}\" /start", GarrilinExePath));
						else
							key.DeleteValue("Garrilin", false);
					}
				}
				catch
				{
				}
			}
		}

		private void Set(ref string field, string value)
		{
			if(value == field)
				return;
			field = value;
			MarkDirty();
		}

		private void Set(ref int field, int value)
		{
			if(value == field)
				return;
			field = value;
			MarkDirty();
		}

		private void Set(ref bool field, bool value)
		{
			if(value == field)
				return;
			field = value;
			MarkDirty();
		}

		public bool WebPublishingEnabled
		{
			get { return _WebPublishingEnabled; }
			set
			{
				if(value == _WebPublishingEnabled)
					return;
				_WebPublishingEnabled = value;
				MarkDirty();
				if(WebPublishingEnabledChanged != null)
					WebPublishingEnabledChanged(this, EventArgs.Empty);
			}
		}

		public WebPublishingMode WebPublishingMode
		{
			get { return _WebPublishingMode; }
			set
			{
				if(value == _WebPublishingMode)
					return;
				_WebPublishingMode = value;
				MarkDirty();
			}
		}

		public string LocalWebPath
		{
			get { return _LocalWebPath; }
			set { Set(ref _LocalWebPath, value); }
		}

		public string FtpServer
		{
			get { return _FtpServer; }
			set { Set(ref _FtpServer, value); }
		}

		public int FtpPort
		{
			get { return _FtpPort; }
			set { Set(ref _FtpPort, value); }
		}

		public string FtpRootPath
		{
			get { return _FtpRootPath; }
			set { Set(ref _FtpRootPath, value); }
		}

		public string FtpUsername
		{
			get { return _FtpUsername; }
			set { Set(ref _FtpUsername, value); }
		}

		public string FtpPassword
		{
			get { return _FtpPassword; }
			set { Set(ref _FtpPassword, value); }
		}

		public string WebTemplate
		{
			get { return _WebTemplate; }
			set { Set(ref _WebTemplate, value); }
		}

		public string WebPageTitle
		{
			get { return _WebPageTitle; }
			set { Set(ref _WebPageTitle, value); }
		}

		public bool LiveViewPinned
		{
			get { return _LiveViewPinned; }
			set { Set(ref _LiveViewPinned, value); }
		}

		public bool LiveViewMulti
		{
			get { return _LiveViewMulti; }
			set { Set(ref _LiveViewMulti, value); }
		}

		public SerializableStringCollection CategoryImages
		{
			get { return _CategoryImages; }
		}

		public SerializableStringCollection UserImages
		{
			get { return _UserImages; }
		}

		public SerializableStringCollection CustomSounds
		{
			get { return _CustomSounds; }
		}

		/// <summary>
		/// The letter or digit that, with the Windows key, activates Garrilin.
		/// </summary>
		public char HotKeyChar
		{
			get { return _HotKeyChar; }
		}

		/// <summary>
		/// Takes a letter or digit as the new activation hotkey; anything else is refused.
		/// </summary>
		public bool AssignHotKey(char c)
		{
			c = char.ToUpper(c);
			if((c < 'A' || c > 'Z') && (c < '0' || c > '9'))
				return false;
			if(c != _HotKeyChar)
			{
				_HotKeyChar = c;
				MarkDirty();
				if(HotKeyChanged != null)
					HotKeyChanged(this, EventArgs.Empty);
			}
			return true;
		}

		public int VideoQuality
		{
			get { return _VideoQuality; }
			set { Set(ref _VideoQuality, value); }
		}

		public int FramesPerSecond
		{
			get { return _FramesPerSecond; }
			set { Set(ref _FramesPerSecond, value); }
		}

		public bool AutoDeleteEvents
		{
			get { return _AutoDeleteEvents; }
			set { Set(ref _AutoDeleteEvents, value); }
		}

		public int AutoDeleteDays
		{
			get { return _AutoDeleteDays; }
			set { Set(ref _AutoDeleteDays, value); }
		}

		/// <summary>
		/// The most disk space events may take, in bytes; -1 for no limit.
		/// </summary>
		public long DiskUsageLimit
		{
			get { return _DiskUsageLimit; }
			set
			{
				if(value == _DiskUsageLimit)
					return;
				_DiskUsageLimit = value;
				MarkDirty();
			}
		}

		public string EventBasePath
		{
			get { return Utils.IsEmpty(_EventBasePath) ? DefaultEventBasePath : _EventBasePath; }
			set { Set(ref _EventBasePath, value); }
		}

		public string StealthPassword
		{
			get { return _StealthPassword; }
			set { Set(ref _StealthPassword, value); }
		}

		public string StealthEmail
		{
			get { return _StealthEmail; }
			set { Set(ref _StealthEmail, value); }
		}

		/// <summary>
		/// The mail server and sender address that notifications are sent with.
		/// </summary>
		public string EmailServer
		{
			get { return _EmailServer; }
			set { Set(ref _EmailServer, value); }
		}

		public int EmailPort
		{
			get { return _EmailPort; }
			set { Set(ref _EmailPort, value); }
		}

		public string EmailUsername
		{
			get { return _EmailUsername; }
			set { Set(ref _EmailUsername, value); }
		}

		public string EmailPassword
		{
			get { return _EmailPassword; }
			set { Set(ref _EmailPassword, value); }
		}

		public string EmailAddress
		{
			get { return _EmailAddress; }
			set { Set(ref _EmailAddress, value); }
		}

		/// <summary>
		/// Whether the cameras were being monitored when Garrilin last ran.
		/// </summary>
		public bool MonitoringEnabled
		{
			get { return _MonitoringEnabled; }
			set { Set(ref _MonitoringEnabled, value); }
		}

		/// <summary>
		/// Whether contacts were being notified when Garrilin last ran.
		/// </summary>
		public bool NotificationsEnabled
		{
			get { return _NotificationsEnabled; }
			set { Set(ref _NotificationsEnabled, value); }
		}

		/// <summary>
		/// The accent of the two-colour scheme, or Color.Empty for the multi-colour scheme.
		/// </summary>
		public Color AccentColor
		{
			get { return _AccentColor; }
			set
			{
				if(value == _AccentColor)
					return;
				_AccentColor = value;
				MarkDirty();
			}
		}

		/// <summary>
		/// When Garrilin first ran on this computer, where its trial period begins.
		/// </summary>
		public DateTime FirstRunDate
		{
			get { return _FirstRunDate; }
		}
	}
}
