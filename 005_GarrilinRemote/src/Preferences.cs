using System;
using System.IO;
using System.Reflection;
using System.Drawing;

using Microsoft.Win32;

using Selrefen.Common;
using Selrefen.Objects;
using Selrefen.Notifications;

namespace Garrilin.Remote
{
	/// <summary>
	/// This object can be saved as Xml.
	/// </summary>
	[Author(Authors.AaronContrelli)]
	[CreationDate("12/11/2004")]
	public class Preferences : SerializableObject
	{
		protected Preferences()
		{
			_CustomSounds = new SerializableStringCollection(this);
			_Servers = new ServerPreferencesCollection(this);
		}

		public static string SettingsPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Selrefen\\Garrilin"); }
		}

		public static string FileName
		{
			get { return Path.Combine(SettingsPath, "GarrilinRemote.config"); }
		}

		/// <summary>
		/// Will attempt to load a preferences object.
		/// Will delete the config file if it cannot be interpreted.
		/// </summary>
		public static Preferences Load()
		{
			string fileName = FileName;

			Preferences prefs = new Preferences();
			if(File.Exists(fileName))
				try
				{
					XmlLoader loader = new XmlLoader(new Assembly[] {typeof(Preferences).Assembly});
					System.Collections.ArrayList objects = loader.Load(fileName);
					if(objects.Count > 0)
					{
						prefs = (Preferences)objects[0];
					}
				}
				catch
				{
					//Ignore bad config files.
					File.Delete(fileName);
				}

			NotificationForm.AutoDismiss = prefs._AutoDismiss;
			return prefs;
		}
		/// <summary>
		/// Save the preferences object.
		/// It gets saved to "[Local Application Data]\Selrefen\Garrilin\GarrilinRemote.config"
		/// </summary>
		public void Save()
		{
			try
			{
				Directory.CreateDirectory(SettingsPath);

				XmlSaver saver = new XmlSaver();
				saver.AddObject(this);
				saver.Save(FileName);
			}
			catch{}//If it didn't save, oh well.
		}

		private bool _AutoDismiss;
		public bool AutoDismiss
		{
			get { return _AutoDismiss; }
			set
			{
				if(value != _AutoDismiss)
				{
					_AutoDismiss = value;
					NotificationForm.AutoDismiss = value;
					MarkDirty();
				}
			}
		}
		private bool _AllowNotifications = true;
		/// <summary>
		/// If this is false, then no notifications will be allowed to come through on this computer.
		/// </summary>
		public bool AllowNotifications
		{
			get	{ return _AllowNotifications; }
			set
			{
				if(value != _AllowNotifications)
				{
					_AllowNotifications = value;
					MarkDirty();
					if(AllowNotificationsChanged!=null)
						AllowNotificationsChanged(this,EventArgs.Empty);
				}
			}
		}
		private ServerPreferencesCollection _Servers;
		public ServerPreferencesCollection Servers
		{
			get { return _Servers; }
		}
		private SerializableStringCollection _CustomSounds;
		public SerializableStringCollection CustomSounds
		{
			get { return _CustomSounds;	}
		}
		public event EventHandler AllowNotificationsChanged;
		/// <summary>
		/// Causes Windows to run Garrilin Remote when the user logs on.
		/// </summary>
		public static bool AutoStartGarrilinRemote
		{
			get
			{
				try
				{
					using(RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false))
					{
						string value = (string)key.GetValue("GarrilinRemote", "");
						return !Selrefen.Common.Utils.IsEmpty(value);
					}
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
					using(RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
					{
						if(value)
							key.SetValue("GarrilinRemote", string.Format("\"{0}\"", GarrilinRemoteExePath));
						else
							key.DeleteValue("GarrilinRemote",false);

					}
				}
				catch
				{
				}
			}
		}
		private Color _AccentColor = Color.Empty;
		public Color AccentColor
		{
			get { return _AccentColor; }
			set
			{
				if(value == _AccentColor)
					return;
				_AccentColor = value;
				Save();
			}
		}
		public static string GarrilinRemoteExePath
		{
			get { return Utils.ExecutablePath; }
		}
		public static string GarrilinRemotePath
		{
			get { return Path.GetDirectoryName(GarrilinRemoteExePath); }
		}
		public static Version GarrilinRemoteVersion
		{
			get { return Assembly.GetEntryAssembly().GetName().Version; }
		}
	}
}
