/*
 * Runs a tray-resident client whose constructor loads preferences and colours, builds the tray
 * icon and menu, creates the event and connection managers, may show the main form, and starts an
 * update check. Each connection status change rewrites the tray tooltip and icon. While
 * _EventsPending is set, the tray uses the alternate "B" icon; showing the main form clears the
 * flag, and so do some activations and dismissals. Closing the main form normally only hides it.
 * Shutdown must be called to detach handlers, cancel any download, stop connections and save
 * preferences.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Interop;
using Selrefen.Images;
using Selrefen.Notifications;

namespace Garrilin.Remote
{
	[Author(Authors.JamesJoseph), CreationDate("11/21/2004")]
	public class Startup
	{
		private Icon _IconRed;
		private Icon _IconRedB;
		private Icon _IconYellow;
		private Icon _IconYellowB;
		private Icon _IconGreen;
		private Icon _IconGreenB;
		private SmartNotifyIcon _TrayIcon;
		private MenuItem _Enable;
		private MenuItem _AutoDismiss;
 		private MenuItem _Reshow;
		private MenuItem _Show;
		private MenuItem _AutoStart;
		private MainHandle _MainHandle = null;
		private Preferences _Preferences;
		private EventManager _EventManager;
		private ConnectionManager _ConnectionManager;
		private MainForm _MainForm;
		private ColorSettings _Colors;
		/// <summary>
		/// Set by the constructor and exposed through StartupMain; constructing a second instance
		/// replaces it.
		/// </summary>
		private static Startup _Main;
		/// <summary>
		/// Records whether the main form was already the foreground window when Animate ran, so
		/// activating it later does not wrongly count as the user noticing new events.
		/// </summary>
		private bool _WasActive;
		/// <summary>
		/// Selects the "B" icon variants in CurrentIcon; Animate sets it, while ShowMainForm, some
		/// activations and user dismissals clear it.
		/// </summary>
		private bool _EventsPending;
		/// <summary>
		/// Click carries no button information, so MouseDown stores the button for NotifyIcon_Click
		/// to read.
		/// </summary>
		private MouseButtons _LastTrayButton;
		/// <summary>
		/// MinValue makes the first one-day test in CheckForUpdates pass immediately.
		/// </summary>
		private DateTime _LastCheckedUpdates = DateTime.MinValue;
		private bool _CanUpdateRemote;
		/// <summary>
		/// Last update offered to the user, kept so the same version is not prompted for twice.
		/// </summary>
		private ApplicationUpdate _AskedAboutUpdate;
		private AsyncDownloader _DownloadUpdate;

		#region Common

		public Preferences Preferences { get { return _Preferences; } }
		public EventManager EventManager { get { return _EventManager; } }
		public ConnectionManager ConnectionManager { get { return _ConnectionManager; } }
		public MainForm MainForm { get { return _MainForm; } }
		public Icon IconGreen { get { return _IconGreen; } }
		public Icon IconYellow { get { return _IconYellow; } }
		public Icon IconRed { get { return _IconRed; } }
		public ColorSettings Colors {get {return _Colors;} }
		public static Startup StartupMain { get { return _Main; } }

		#endregion

		#region Startup

		public Startup(MainHandle mainHandle, string[] args)
		{
			try
			{
				Log.Product = "Garrilin";
				// Assigned first so StartupMain already works for anything created later in this
				// constructor.
				_Main = this;
				_MainHandle = mainHandle;
				_MainHandle._Owner = this;
				FormBase.FormShowing += new EventHandler(OnFormShowing);
				GlobalExceptionHandler.Error += new Selrefen.Common.ErrorEventHandler(OnGlobalException);
				_Colors = new ColorSettings();
				_Colors.ColorsChanged += new EventHandler(OnColorsChanged);
				_Preferences = Preferences.Load();
				// Color.Empty means no accent was saved; OnColorsChanged stores Empty for
				// single-scheme colours, so the two sides round-trip.
				if (_Preferences.AccentColor != Color.Empty)
					_Colors.TwoColorScheme(ColorSettings.GreyColor1, _Preferences.AccentColor);
				HelpManager.HelpFile = "GarrilinRemote.chm";
				NotificationForm.HelpUrl = "remotepopups.html";
				NotificationForm.ActionClick += new ActionClickEventHandler(OnActionClick);
				ProxyAuthenticationDialog.AttemptConnectionAndAuthenticate("http://www.google.com/");
				if(ProxySettings.ProxySettingsInvalid)
					NotificationForm.ShowNotification(new NotificationMessage("Garrilin Remote is having trouble connecting to the internet. Your proxy settings may be causing the problem. Please open the Internet Options Control Panel to check these settings.", MessageBoxIcon.Warning, "remoteproxysettings.html"));
				// The tray icon must exist before the connection status handler runs, because that
				// handler writes the tooltip and icon.
				SetupTrayIcon();
				_Preferences.AllowNotificationsChanged += new EventHandler(OnAllowPreferencesChanged);
				_EventManager = new EventManager();
				_ConnectionManager = new ConnectionManager();
				_ConnectionManager.StatusChanged += new EventHandler(OnConnectionStatusChanged);
				// Called directly so the tooltip and icon reflect the initial state before any
				// StatusChanged event fires.
				OnConnectionStatusChanged(null, EventArgs.Empty);
				// Only StartHidden suppresses the form; every other mode, Shutdown included, shows
				// it.
				if(ParseArgs(args) != StartupMode.StartHidden)
					ShowMainForm();
				NotificationForm.Dismissed += new DismissedEventHandler(NotificationForm_Dismissed);
				// Self-update is enabled only when no Garrilin.exe sits in the same directory as
				// this assembly.
				string localPath = Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath);
				_CanUpdateRemote = !File.Exists(Path.Combine(localPath, "Garrilin.exe"));
				ApplicationUpdates.UpdatesRetrieved += new EventHandler(OnUpdatesRetreived);
				CheckForUpdates();
				Utils.MinimizeMemoryUsage(true);
			}
			catch (Exception ex)
			{
				// The failure is logged and then rethrown so the caller still sees the exception.
				using (Log log = Log.Open("Errors"))
					log.WriteLine("Startup failed: {0}", ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Download handlers are detached before Cancel, so no event raised during or after
		/// cancellation reaches this instance; the tray icon is hidden last.
		/// </summary>
		public void Shutdown()
		{
			NotificationForm.Shutdown();
			FormBase.FormShowing -= new EventHandler(OnFormShowing);
			ApplicationUpdates.UpdatesRetrieved -= new EventHandler(OnUpdatesRetreived);
			if(_DownloadUpdate != null)
			{
				_DownloadUpdate.DownloadComplete -= new DownloadCompleteEventHandler(OnDownloadComplete);
				_DownloadUpdate.DownloadError -= new DownloadErrorEventHandler(OnDownloadError);
				_DownloadUpdate.DownloadProgress -= new DownloadProgressEventHandler(OnDownloadProgress);
				_DownloadUpdate.Cancel();
			}
			_ConnectionManager.Stop();
			_Preferences.Save();
			_TrayIcon.NotifyIcon.Visible = false;
		}

		/// <summary>
		/// The first recognised argument wins, after stripping leading slashes and dashes and
		/// lower-casing, e.g. "/START" becomes "start" and gives StartHidden, and "--stop" gives
		/// Shutdown. With no recognised or no arguments, the result is ShowMainForm.
		/// </summary>
		public static StartupMode ParseArgs(string[] args)
		{
			foreach (string s in args)
			{
				string arg = s.TrimStart('/', '-').ToLower();
				if (arg == "start")
					return StartupMode.StartHidden;
				else if (arg == "stop")
					return StartupMode.Shutdown;
			}
			return StartupMode.ShowMainForm;
		}

		public void ShowMainForm()
		{
			// Showing the form counts as the user seeing pending events.
			_EventsPending = false;

			// A disposed form is dropped and rebuilt, and its handlers are attached only at
			// creation, so each form instance gets them exactly once.
			if (_MainForm != null && _MainForm.IsDisposed)
				_MainForm = null;
			if (_MainForm == null)
			{
				_MainForm = new MainForm();
				_MainForm.InitTabs();
				_MainForm.Closing += new System.ComponentModel.CancelEventHandler(_MainForm_Closing);
				_MainForm.Activated += new EventHandler(_MainForm_Activated);
			}
			_MainForm.Visible = true;
			_MainForm.Activate();
		}

		#endregion

		#region Tray Icon

		private void SetupTrayIcon()
		{
			_Show = new MenuItem("Show Garrilin Remote", new EventHandler(OnShow));
			_Show.DefaultItem = true;
			_Enable = new MenuItem("Allow notifications", new EventHandler(OnToggleNotifications));
			_Enable.Checked = _Preferences.AllowNotifications;
			_Reshow = new MenuItem("Show me again", new EventHandler(OnShowNotification));
			_AutoDismiss = new MenuItem("Auto-dismiss popups", new EventHandler(OnToggleAutoDismiss));
			_AutoDismiss.Checked = _Preferences.AutoDismiss;
			_AutoStart = new MenuItem("Auto-start Garrilin Remote", new EventHandler(OnToggleAutoStart));
			_AutoStart.Checked = Preferences.AutoStartGarrilinRemote;
			ContextMenu menu = new ContextMenu(new MenuItem[]
				{
					_Show, 
					_Reshow, 
					new MenuItem("-"), 
					_AutoDismiss, 
					_Enable, 
					new MenuItem("-"),
					_AutoStart,
					new MenuItem("Close Garrilin Remote", new EventHandler(ExitClick))
				});

			_TrayIcon = new SmartNotifyIcon();
			_TrayIcon.NotifyIcon.ContextMenu = menu;
			_TrayIcon.NotifyIcon.DoubleClick += new EventHandler(NotifyIcon_DoubleClick);
			_TrayIcon.NotifyIcon.MouseDown += new MouseEventHandler(NotifyIcon_MouseDown);
			_TrayIcon.NotifyIcon.Click += new EventHandler(NotifyIcon_Click);

			// The "B" icons are the alternates shown while events are pending.
			_IconGreen = ImageManager.LoadIcon("RemoteGreen");
			_IconGreenB = ImageManager.LoadIcon("RemoteGreenB");
			_IconRed = ImageManager.LoadIcon("RemoteRed");
			_IconRedB = ImageManager.LoadIcon("RemoteRedB");
			_IconYellow = ImageManager.LoadIcon("RemoteYellow");
			_IconYellowB = ImageManager.LoadIcon("RemoteYellowB");

			// The icon starts red with "Disconnected" until the first status update replaces it.
			_TrayIcon.NotifyIcon.Icon = _IconRed;
			_TrayIcon.NotifyIcon.Visible = true;
			_TrayIcon.NotifyIcon.Text = "Disconnected";
		}

		private void OnToggleNotifications(object sender, EventArgs e)
		{
			// The menu check mark is the source of truth here; OnAllowPreferencesChanged syncs it
			// back when the preference changes elsewhere.
			_Enable.Checked = !_Enable.Checked;
			_Preferences.AllowNotifications = _Enable.Checked;
		}

		private void OnToggleAutoDismiss(object sender, EventArgs e)
		{
			_AutoDismiss.Checked = !_AutoDismiss.Checked;
			_Preferences.AutoDismiss = _AutoDismiss.Checked;
		}

		private void OnToggleAutoStart(object sender, EventArgs e)
		{
			_AutoStart.Checked = !_AutoStart.Checked;
			Preferences.AutoStartGarrilinRemote = _AutoStart.Checked;
		}

		private void ExitClick(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void ShowMainForm(object sender, EventArgs e)
		{
			ShowMainForm();
		}

		public void Animate()
		{
			// This must be captured before the pending flag is set so _MainForm_Activated can tell
			// prior focus from new focus.
			_WasActive = _MainForm != null && Win32.Api.GetForegroundWindow() == _MainForm.Handle;
			_EventsPending = true;
			_TrayIcon.AnimateIcon(500, 11, _IconGreen, _IconGreenB);
		}

		/// <summary>
		/// Recomputes the tooltip and resets the icon through the status handler rather than
		/// keeping separate animation state.
		/// </summary>
		public void ResetAnimation()
		{
			OnConnectionStatusChanged(null, EventArgs.Empty);
		}

		private void OnShowNotification(object sender, EventArgs e)
		{
			Animate();
			NotificationForm.ShowNotification(NotificationForm.Current);
		}

		private void OnShow(object sender, EventArgs e)
		{
			ShowMainForm();
		}

		/// <summary>
		/// The colour follows the connection state and the variant follows _EventsPending. Any
		/// state other than Connecting or Connected, Errors included, yields red.
		/// </summary>
		private Icon CurrentIcon
		{
			get
			{
				switch (_ConnectionManager.State)
				{
					case AllConnectionState.Connecting:
						return _EventsPending ? _IconYellowB : _IconYellow;
					case AllConnectionState.Connected:
						return _EventsPending ? _IconGreenB : _IconGreen;
					default:
						return _EventsPending ? _IconRedB : _IconRed;
				}
			}
		}

		private void OnConnectionStatusChanged(object sender, EventArgs e)
		{
			string text;
			// In the Errors state, each connection is listed as "host: status" on its own line;
			// otherwise the text is a pluralised connected-server count.
			if (_ConnectionManager.State == AllConnectionState.Errors)
			{
				StringBuilder sb = new StringBuilder();
				foreach (Connection c in _ConnectionManager.Connections)
				{
					if (sb.Length > 0)
						sb.Append("\r\n");
					sb.AppendFormat("{0}: {1}", c.Host, c.Status);
				}
				text = sb.ToString();
			}
			else
				text = ControlUtils.PluralText("Connected to {0} Garrilin server{1}", _ConnectionManager.ConnectedCount);
			// NotifyIcon tooltip text is limited to 63 characters in Windows Forms. For example,
			// an 80-character text becomes its first 62 characters plus an ellipsis, giving 63.
			if (!Utils.IsEmpty(text) && text.Length > 63)
				text = text.Substring(0, 62) + "…";
			_TrayIcon.NotifyIcon.Text = text;
			_TrayIcon.ResetIcon(CurrentIcon);
		}

		private void _MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Holding Control or a flagged shutdown really exits. Otherwise the close is
			// cancelled, the form hidden, updates rechecked and memory trimmed.
			if (_MainForm.ShuttingDown || (Control.ModifierKeys & Keys.Control) == Keys.Control)
			{
				Application.Exit();
			}
			else
			{
				e.Cancel = true;
				_MainForm.Hide();
				CheckForUpdates();
				Utils.MinimizeMemoryUsage(true);
			}
		}

		private void NotifyIcon_DoubleClick(object sender, EventArgs e)
		{
			ShowMainForm();
		}

		private void OnAllowPreferencesChanged(object sender, EventArgs e)
		{
			_Enable.Checked = _Preferences.AllowNotifications;
		}

		private void _MainForm_Activated(object sender, EventArgs e)
		{
			// If the form was already foreground when Animate ran, activating it does not clear
			// pending events.
			if (!_WasActive)
				_EventsPending = false;
			ResetAnimation();
		}

		private void NotificationForm_Dismissed(object sender, DismissedEventArgs e)
		{
			// Only user-invoked dismissals clear the pending flag; automatic ones leave the "B"
			// icon in place.
			if (e.UserInvoked)
				_EventsPending = false;
			ResetAnimation();
		}

		public void BringMainFormToFront()
		{
			if (_MainForm == null)
				return;
			_MainForm.Show();
			_MainForm.WindowState = FormWindowState.Normal;
			_MainForm.BringToFront();
			Win32.Api.SetForegroundWindow(_MainForm.Handle);
		}

		private void NotifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			_LastTrayButton = e.Button;
		}

		private void NotifyIcon_Click(object sender, EventArgs e)
		{
			// A left click brings the form forward only when it is already visible; right clicks
			// fall through to the context menu.
			if (_LastTrayButton == MouseButtons.Left && _MainForm != null && _MainForm.Visible)
				BringMainFormToFront();
		}
		#endregion
		#region Checking Updates

		private void CheckForUpdates()
		{
			// Checks are skipped within a day of the last retrieval. For example, after a
			// retrieval at 09:00, a call at 08:59 the next day does nothing and one at 09:01
			// proceeds.
			if (_CanUpdateRemote && DateTime.Now > _LastCheckedUpdates.AddDays(1.0))
				ApplicationUpdates.RetrieveUpdates();
		}

		private void OnUpdatesRetreived(object sender, EventArgs e)
		{
			// The timestamp is recorded even when the sender is not ApplicationUpdates or no
			// update is available.
			_LastCheckedUpdates = DateTime.Now;
			ApplicationUpdates updates = sender as ApplicationUpdates;
			if (updates == null || !updates.UpdateAvailable("Garrilin Remote", Preferences.GarrilinRemoteVersion))
				return;
			ApplicationUpdate update = updates["Garrilin Remote"];
			if (_AskedAboutUpdate != null && _AskedAboutUpdate.Version == update.Version)
				return;

			// This is set before the prompt, so answering No also suppresses asking again for this
			// version.
			_AskedAboutUpdate = update;
			if (MessageBox.Show(_MainForm,
				string.Format("An Garrilin Remote update is available.\r\n\r\n{0}\r\nWould you like to download it now?", update.ToString()),
				"Garrilin Remote Update Available",
				MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
				return;
			_DownloadUpdate = new AsyncDownloader(update.UpdateUrl);
			_DownloadUpdate.DownloadComplete += new DownloadCompleteEventHandler(OnDownloadComplete);
			_DownloadUpdate.DownloadError += new DownloadErrorEventHandler(OnDownloadError);
			_DownloadUpdate.DownloadProgress += new DownloadProgressEventHandler(OnDownloadProgress);
			// The installer is written to a fixed file name in the temp folder, replacing nothing
			// else.
			_DownloadUpdate.StartFile(Path.Combine(Path.GetTempPath(), "GarrilinRemoteSetup.exe"));
		}

		private void OnDownloadComplete(object sender, DownloadCompleteEventArgs e)
		{
			if (MessageBox.Show(_MainForm,
				"The update has been successfully downloaded. Would you like to go ahead and install it now?",
				"Garrilin Update Downloaded",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
			{
				// A declined install deletes the download, ignoring any failure to do so.
				try { File.Delete(e.Path); }
				catch { }
			}
			else
			{
				// The installer is started with the "/S" argument.
				Application.Exit();
				Utils.Launch(e.Path, "/S");
			}
		}

		private void OnDownloadError(object sender, DownloadErrorEventArgs e)
		{
			NotificationForm.ShowNotification(new NotificationMessage("Could not successfully finish downloading the update.", MessageBoxIcon.Warning));
		}

		private void OnDownloadProgress(object sender, DownloadProgressEventArgs e)
		{
		}

		#endregion

		#region Event Handlers

		private void OnActionClick(object sender, ActionClickEventArgs e)
		{
			// Only NotificationMessage instances whose Tag is a string open a help topic, and that
			// string is the topic id.
			NotificationMessage m = e.Notification as NotificationMessage;
			if (m == null)
				return;
			string topicId = m.Tag as string;
			if (topicId == null)
				return;
			HelpManager.ShowTopic(_MainForm, topicId);
		}

		private void OnColorsChanged(object sender, EventArgs e)
		{
			// The accent is persisted only for a two-colour scheme, then the new colours are
			// applied to the main form and the active notification.
			_Preferences.AccentColor = _Colors.IsTwoColorScheme ? _Colors.AccentColor : Color.Empty;
			_Colors.Apply(_MainForm);
			_Colors.Apply(NotificationForm.Active);
		}

		private void OnFormShowing(object sender, EventArgs e)
		{
			// Each FormBase being shown picks up the current colours through this shared hook.
			_Colors.Apply((Form)sender);
		}

		private void OnGlobalException(object sender, Selrefen.Common.ErrorEventArgs e)
		{
			// Terminal errors exit through the same path as the Close menu item.
			if (e.IsTerminal)
				ExitClick(null, null);
		}

		#endregion
	}
}
