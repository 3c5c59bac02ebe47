/*
 * The Garrilin program object. Create builds it: the data store, the preferences, the colours, the
 * camera and notification managers, the tray icon, the activation hotkey and the main form; it
 * starts the cameras, with monitoring and notifications as the preferences say. Dispose saves and
 * ends it all.
 * A later start of the program hands its mode to this one through the MainHandle: show the main
 * form, or end. Stealth mode hides the window and the tray icon until the hotkey or a later start
 * brings Garrilin back, after asking for the stealth password when one is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.Interop;
using Selrefen.ObjectData;
using Selrefen.Objects;

using Win32;

namespace Selrefen.Garrilin
{
	public class Startup
	{
		private const int HotKeyId = 1;

		private static Startup _Main;
		private static string _BasePath;

		private MainHandle _MainHandle;
		private DataManager _DataManager;
		private Preferences _Preferences;
		private ColorSettings _Colors;
		private CameraManager _CameraManager;
		private NotifyManager _NotifyManager;
		private MainForm _MainForm;
		private LiveViewForm _LiveView;
		private NotifyIcon _TrayIcon;
		private MenuItem _LiveViewItem;
		private HotKeyWindow _HotKey;
		private bool _ShuttingDown;
		private bool _Exiting;
		private bool _Stealth;

		public event EventHandler LiveViewShowingChanged;

		#region Common

		public static Startup StartupMain { get { return _Main; } }
		public Preferences Preferences { get { return _Preferences; } }
		public CameraManager CameraManager { get { return _CameraManager; } }
		public NotifyManager NotifyManager { get { return _NotifyManager; } }
		public ColorSettings Colors { get { return _Colors; } }
		public MainForm MainForm { get { return _MainForm; } }

		/// <summary>
		/// The folder of Garrilin's data and preferences: Garrilin in the user's application data,
		/// unless set to another before Create.
		/// </summary>
		public static string BasePath
		{
			get { return _BasePath != null ? _BasePath : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Garrilin"); }
			set { _BasePath = value; }
		}

		#endregion

		#region Startup

		public static StartupMode ParseArgs(string[] args)
		{
			foreach (string s in args)
			{
				string arg = s.TrimStart('/', '-').ToLower();
				if (arg == "start")
					return StartupMode.StartHidden;
				else if (arg == "kill")
					return StartupMode.Kill;
			}
			return StartupMode.ShowMainForm;
		}

		public static void Create(MainHandle main, StartupMode mode)
		{
			new Startup(main, mode);
		}

		public static void Dispose()
		{
			if (_Main == null)
				return;
			_Main.Shutdown();
			_Main = null;
		}

		private Startup(MainHandle main, StartupMode mode)
		{
			_Main = this;
			Log.Product = "Garrilin";
			_MainHandle = main;
			_MainHandle._Owner = this;
			_MainHandle.SecondInstance += new SecondInstanceEventHandler(OnSecondInstance);
			GlobalExceptionHandler.Error += new Selrefen.Common.ErrorEventHandler(OnGlobalException);
			FormBase.FormShowing += new EventHandler(OnFormShowing);
			HelpManager.HelpFile = "Garrilin.chm";

			_DataManager = new DataManager();
			_DataManager.Initialize(BasePath);
			_Preferences = Preferences.Load();
			CameraEvent.EventBasePath = _Preferences.EventBasePath;

			_Colors = new ColorSettings();
			if (_Preferences.AccentColor != Color.Empty)
				_Colors.TwoColorScheme(ColorSettings.GreyColor1, _Preferences.AccentColor);
			_Colors.ColorsChanged += new EventHandler(OnColorsChanged);

			_CameraManager = new CameraManager();
			_CameraManager.MonitoringChanged += new EventHandler(OnMonitoringChanged);
			_CameraManager.CameraEventNotification += new EventHandler<CameraEventEventArgs>(OnCameraEvent);
			_CameraManager.CameraMotionNotification += new EventHandler<CameraEventEventArgs>(OnCameraMotion);
			_NotifyManager = new NotifyManager();
			_NotifyManager.Enabled = _Preferences.NotificationsEnabled;

			SetupTrayIcon();
			_HotKey = new HotKeyWindow(this);
			RegisterHotKey();
			_Preferences.HotKeyChanged += new EventHandler(OnHotKeyChanged);

			if (!_Preferences.MonitoringEnabled)
				_CameraManager.StopAllMonitoring();
			_CameraManager.DiscoverCameras(false);
			DeleteOldEventsDialog.StartAutoDelete();

			if (mode == StartupMode.ShowMainForm)
				ShowMainForm();
		}

		/// <summary>
		/// Saves and closes everything; called once the message loop has ended.
		/// </summary>
		private void Shutdown()
		{
			ShuttingDown();
			_Preferences.HotKeyChanged -= new EventHandler(OnHotKeyChanged);
			Api.UnregisterHotKey(_HotKey.Handle, HotKeyId);
			_TrayIcon.Visible = false;
			_TrayIcon.Dispose();
			if (_LiveView != null)
				_LiveView.Close();
			if (_MainForm != null)
				_MainForm.Dispose();
			_CameraManager.MonitoringChanged -= new EventHandler(OnMonitoringChanged);
			_CameraManager.CameraEventNotification -= new EventHandler<CameraEventEventArgs>(OnCameraEvent);
			_CameraManager.CameraMotionNotification -= new EventHandler<CameraEventEventArgs>(OnCameraMotion);
			_CameraManager.Shutdown();
			_Preferences.NotificationsEnabled = _NotifyManager.Enabled;
			_NotifyManager.Shutdown();
			_DataManager.Shutdown();
			Preferences.Unload();
			_MainHandle.SecondInstance -= new SecondInstanceEventHandler(OnSecondInstance);
			GlobalExceptionHandler.Error -= new Selrefen.Common.ErrorEventHandler(OnGlobalException);
			FormBase.FormShowing -= new EventHandler(OnFormShowing);
		}

		/// <summary>
		/// Marks that Garrilin is ending, so that closing the main form ends the program instead of
		/// hiding it, and the data store stops loading.
		/// </summary>
		public void ShuttingDown()
		{
			_ShuttingDown = true;
			_DataManager.ShuttingDown();
		}

		private void Exit()
		{
			if (_Exiting)
				return;
			_Exiting = true;
			Application.Exit();
		}

		#endregion

		#region Windows

		public void ShowMainForm()
		{
			if (_Stealth)
				return;
			if (_MainForm == null || _MainForm.IsDisposed)
			{
				_MainForm = new MainForm();
				_MainForm.Closing += new CancelEventHandler(OnMainFormClosing);
				_MainForm.Closed += new EventHandler(OnMainFormClosed);
			}
			_MainForm.Show();
			if (_MainForm.WindowState == FormWindowState.Minimized)
				_MainForm.WindowState = FormWindowState.Normal;
			_MainForm.Activate();
		}

		private void OnMainFormClosing(object sender, CancelEventArgs e)
		{
			if (_ShuttingDown)
				return;
			e.Cancel = true;
			_MainForm.Hide();
		}

		private void OnMainFormClosed(object sender, EventArgs e)
		{
			if (_ShuttingDown)
				Exit();
		}

		/// <summary>
		/// The external live view needs a camera to show.
		/// </summary>
		public bool CanShowLiveView
		{
			get { return _CameraManager.ActiveCamera != null; }
		}

		public bool LiveViewShowing
		{
			get { return _LiveView != null; }
			set
			{
				if (value == LiveViewShowing)
					return;
				if (value)
					ShowLiveView();
				else
					_LiveView.Close();
			}
		}

		public void ShowLiveView()
		{
			if (_LiveView != null)
			{
				_LiveView.Activate();
				return;
			}
			_LiveView = new LiveViewForm();
			_LiveView.Closed += new EventHandler(OnLiveViewClosed);
			_LiveView.Showing();
			_LiveView.Show();
			if (LiveViewShowingChanged != null)
				LiveViewShowingChanged(this, EventArgs.Empty);
		}

		private void OnLiveViewClosed(object sender, EventArgs e)
		{
			_LiveView = null;
			if (LiveViewShowingChanged != null)
				LiveViewShowingChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Stealth Mode

		/// <summary>
		/// Hides every sign of Garrilin until the hotkey or a later start brings it back; entered from a
		/// key, only once its modifier keys are released, so that their release still reaches Garrilin.
		/// </summary>
		public void EnterStealthMode()
		{
			while (Control.ModifierKeys != Keys.None)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			_Stealth = true;
			LiveViewShowing = false;
			if (_MainForm != null)
				_MainForm.Hide();
			_TrayIcon.Visible = false;
		}

		/// <summary>
		/// Shows the main form; in stealth mode only once the stealth password is given.
		/// </summary>
		private void Activate()
		{
			if (_Stealth)
			{
				if (!Utils.IsEmpty(_Preferences.StealthPassword) && !AskStealthPassword())
					return;
				_Stealth = false;
				_TrayIcon.Visible = true;
			}
			ShowMainForm();
		}

		private bool AskStealthPassword()
		{
			using (Form form = new Form())
			{
				Label label = new Label();
				label.Text = "Enter the stealth mode password:";
				label.SetBounds(10, 12, 260, 16);
				TextBox password = new TextBox();
				password.PasswordChar = '*';
				password.SetBounds(10, 32, 260, 20);
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(114, 64, 75, 23);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(195, 64, 75, 23);
				form.Controls.AddRange(new Control[] { label, password, ok, cancel });
				form.Text = "Garrilin";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.ClientSize = new Size(280, 97);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				form.MinimizeBox = form.MaximizeBox = false;
				return form.ShowDialog() == DialogResult.OK && password.Text == _Preferences.StealthPassword;
			}
		}

		#endregion

		#region Hotkey

		/// <summary>
		/// Receives the activation hotkey.
		/// </summary>
		private class HotKeyWindow : NativeWindow
		{
			private const int WM_HOTKEY = 0x0312;
			private Startup _Owner;

			public HotKeyWindow(Startup owner)
			{
				_Owner = owner;
				CreateParams cp = new CreateParams();
				cp.Caption = "Garrilin Hotkey";
				CreateHandle(cp);
			}

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				if (m.Msg == WM_HOTKEY)
					_Owner.Activate();
				base.WndProc(ref m);
			}
		}

		private void RegisterHotKey()
		{
			Api.UnregisterHotKey(_HotKey.Handle, HotKeyId);
			Api.RegisterHotKey(_HotKey.Handle, HotKeyId, HotKeyModifiers.MOD_WIN, (int)_Preferences.HotKeyChar);
		}

		private void OnHotKeyChanged(object sender, EventArgs e)
		{
			RegisterHotKey();
		}

		#endregion

		#region Tray Icon

		private void SetupTrayIcon()
		{
			MenuItem show = new MenuItem("Show Garrilin", new EventHandler(OnShow));
			show.DefaultItem = true;
			_LiveViewItem = new MenuItem("External Live View", new EventHandler(OnToggleLiveView));
			ContextMenu menu = new ContextMenu(new MenuItem[]
				{
					show,
					_LiveViewItem,
					new MenuItem("-"),
					new MenuItem("About Garrilin...", new EventHandler(OnAbout)),
					new MenuItem("-"),
					new MenuItem("Exit Garrilin", new EventHandler(OnExit))
				});
			menu.Popup += new EventHandler(OnMenuPopup);

			_TrayIcon = new NotifyIcon();
			_TrayIcon.ContextMenu = menu;
			_TrayIcon.DoubleClick += new EventHandler(OnShow);
			_TrayIcon.Icon = ImageManager.LoadIcon("Garrilin");
			UpdateIcon();
			_TrayIcon.Visible = true;
		}

		/// <summary>
		/// Shows in the tray icon's text whether Garrilin monitors and how many events are new.
		/// </summary>
		public void UpdateIcon()
		{
			int unviewed = 0;
			foreach (CameraEvent e in ObjectCache.FindAll(typeof(CameraEvent)))
				if (!e.Viewed && !e.IsRecycled)
					unviewed++;
			string text = _CameraManager.IsMonitoring ? "Garrilin is monitoring" : "Garrilin is not monitoring";
			if (unviewed > 0)
				text += "\r\n" + ControlUtils.PluralText("{0} new event{1}", unviewed);
			_TrayIcon.Text = text;
		}

		private void OnMenuPopup(object sender, EventArgs e)
		{
			_LiveViewItem.Enabled = CanShowLiveView;
			_LiveViewItem.Checked = LiveViewShowing;
		}

		private void OnShow(object sender, EventArgs e)
		{
			ShowMainForm();
		}

		private void OnToggleLiveView(object sender, EventArgs e)
		{
			LiveViewShowing = !LiveViewShowing;
		}

		private void OnAbout(object sender, EventArgs e)
		{
			AboutDialog.ShowAbout();
		}

		private void OnExit(object sender, EventArgs e)
		{
			ShuttingDown();
			Exit();
		}

		#endregion

		#region Event Handlers

		private void OnSecondInstance(object sender, SecondInstanceEventArgs e)
		{
			if ((StartupMode)e.Mode == StartupMode.Kill)
			{
				ShuttingDown();
				Exit();
			}
			else if ((StartupMode)e.Mode == StartupMode.ShowMainForm)
				Activate();
		}

		private void OnCameraEvent(object sender, CameraEventEventArgs e)
		{
			if (_MainForm != null)
				_MainForm.CameraEventNotification(sender, e);
			UpdateIcon();
		}

		private void OnCameraMotion(object sender, CameraEventEventArgs e)
		{
			if (_MainForm != null)
				_MainForm.CameraMotionNotification(sender, e);
		}

		private void OnMonitoringChanged(object sender, EventArgs e)
		{
			if (!_ShuttingDown)
				_Preferences.MonitoringEnabled = _CameraManager.IsMonitoring;
			UpdateIcon();
		}

		private void OnColorsChanged(object sender, EventArgs e)
		{
			_Preferences.AccentColor = _Colors.IsTwoColorScheme ? _Colors.AccentColor : Color.Empty;
			_Colors.Apply(_MainForm);
			_Colors.Apply(_LiveView);
		}

		private void OnFormShowing(object sender, EventArgs e)
		{
			_Colors.Apply((Form)sender);
		}

		private void OnGlobalException(object sender, Selrefen.Common.ErrorEventArgs e)
		{
			if (e.IsTerminal)
			{
				ShuttingDown();
				Exit();
			}
		}

		#endregion
	}
}
