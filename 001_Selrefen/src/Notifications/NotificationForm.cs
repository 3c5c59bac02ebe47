/*
 * The pop-up in the corner of the screen that shows one notification at a time, above the other
 * windows and without taking the focus: its image, its text, its action as a link and a help link.
 * A new notification takes the place of the one shown. It goes away by its close button, by an
 * action whose handler asks for it, or, with AutoDismiss on, after DismissSeconds. It also keeps
 * the snapshots of camera events as JPEG bytes for the pages that show them: LockImage gives a
 * bitmap of the snapshot that stays until the matching UnlockImage.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Selrefen.Controls;

namespace Selrefen.Notifications
{
	public class NotificationForm : FormBase
	{
		private const int DismissSeconds = 10;

		private class CachedImage
		{
			public byte[] Data;
			public Bitmap Image;
			public int Locks;
		}

		private static NotificationForm _Active;
		private static NotificationBase _Current;
		private static string _HelpUrl;
		private static bool _AutoDismiss;
		private static Hashtable _Images = new Hashtable();     // CachedImage by CameraEventMessage

		private NotificationBase _Notification;
		private GelBorderPanel _Panel;
		private PictureBox _Picture;
		private Label _Text;
		private LinkLabel _Action;
		private LinkLabel _Help;
		private CloseButton _Close;
		private Timer _DismissTimer;

		private NotificationForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			ClientSize = new Size(320, 110);

			_Panel = new GelBorderPanel();
			_Panel.Dock = DockStyle.Fill;
			_Panel.BorderWidth = 8;
			_Panel.BaseColor = SystemColors.Info;

			_Picture = new PictureBox();
			_Picture.SetBounds(10, 10, 64, 64);
			_Picture.SizeMode = PictureBoxSizeMode.Zoom;
			_Picture.BackColor = Color.Transparent;

			_Text = new Label();
			_Text.SetBounds(82, 10, 206, 70);
			_Text.BackColor = Color.Transparent;
			_Text.UseMnemonic = false;

			_Action = new LinkLabel();
			_Action.SetBounds(82, 84, 170, 18);
			_Action.BackColor = Color.Transparent;
			_Action.LinkClicked += new LinkLabelLinkClickedEventHandler(OnActionClicked);

			_Help = new LinkLabel();
			_Help.SetBounds(260, 84, 50, 18);
			_Help.Text = "Help";
			_Help.TextAlign = ContentAlignment.TopRight;
			_Help.BackColor = Color.Transparent;
			_Help.LinkClicked += new LinkLabelLinkClickedEventHandler(OnHelpClicked);

			_Close = new CloseButton();
			_Close.Location = new Point(294, 8);
			_Close.Click += new EventHandler(OnCloseClick);

			_Panel.Controls.AddRange(new Control[] { _Picture, _Text, _Action, _Help, _Close });
			Controls.Add(_Panel);

			_DismissTimer = new Timer();
			_DismissTimer.Interval = DismissSeconds * 1000;
			_DismissTimer.Tick += new EventHandler(OnDismissTimer);
		}

		protected override bool ShowWithoutActivation
		{
			get
			{
				return true;
			}
		}

		#region static members

		/// <summary>
		/// The notification shown last, or null.
		/// </summary>
		public static NotificationBase Current
		{
			get
			{
				return _Current;
			}
		}

		/// <summary>
		/// The pop-up window, or null before the first notification.
		/// </summary>
		public static Form Active
		{
			get
			{
				return _Active;
			}
		}

		/// <summary>
		/// The help topic of the help link, where a notification names none.
		/// </summary>
		public static string HelpUrl
		{
			get
			{
				return _HelpUrl;
			}
			set
			{
				_HelpUrl = value;
			}
		}

		public static bool AutoDismiss
		{
			get
			{
				return _AutoDismiss;
			}
			set
			{
				_AutoDismiss = value;
			}
		}

		public static event ActionClickEventHandler ActionClick;
		public static event DismissedEventHandler Dismissed;

		public static void ShowNotification(NotificationBase notification)
		{
			if (notification == null)
				return;
			_Current = notification;
			if (_Active == null || _Active.IsDisposed)
				_Active = new NotificationForm();
			_Active.Display(notification);
		}

		public static void Shutdown()
		{
			if (_Active != null)
			{
				_Active.Release();
				_Active.Dispose();
				_Active = null;
			}
			foreach (CachedImage cached in _Images.Values)
			{
				if (cached.Image != null)
					cached.Image.Dispose();
			}
			_Images.Clear();
		}

		/// <summary>
		/// Keeps the event's snapshot as JPEG bytes and lets go of the message's bitmap.
		/// </summary>
		public static void CacheImage(CameraEventMessage message)
		{
			if (message == null || _Images.Contains(message))
				return;
			CachedImage cached = new CachedImage();
			MemoryStream stream = new MemoryStream();
			NotificationBase.SaveImage(stream, message.Image);
			cached.Data = stream.ToArray();
			_Images[message] = cached;
			if (message.Image != null)
			{
				message.Image.Dispose();
				message.Image = null;
			}
		}

		public static Image LockImage(CameraEventMessage message)
		{
			if (message == null)
				return null;
			CacheImage(message);
			CachedImage cached = (CachedImage)_Images[message];
			if (cached.Locks++ == 0)
				cached.Image = NotificationBase.LoadImage(new MemoryStream(cached.Data));
			return cached.Image;
		}

		public static void UnlockImage(CameraEventMessage message)
		{
			CachedImage cached = message == null ? null : (CachedImage)_Images[message];
			if (cached == null || cached.Locks == 0)
				return;
			if (--cached.Locks == 0 && cached.Image != null)
			{
				cached.Image.Dispose();
				cached.Image = null;
			}
		}

		#endregion

		private void Display(NotificationBase notification)
		{
			Release();
			_Notification = notification;
			CameraEventMessage cameraEvent = notification as CameraEventMessage;
			_Picture.Image = cameraEvent != null ? LockImage(cameraEvent) : notification.Image;
			_Text.Text = notification.Message;
			_Action.Text = notification.ActionMessage;
			_Action.Visible = notification.ActionMessage != null;
			_Help.Visible = HelpTopic != null;

			NotificationMessage message = notification as NotificationMessage;
			_DismissTimer.Stop();
			if (_AutoDismiss && (message == null || message.AutoDismiss))
				_DismissTimer.Start();

			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(area.Right - Width - 8, area.Bottom - Height - 8);
			if (!Visible)
				Show();
		}

		/// <summary>
		/// Lets go of the snapshot of the camera event shown.
		/// </summary>
		private void Release()
		{
			CameraEventMessage cameraEvent = _Notification as CameraEventMessage;
			_Picture.Image = null;
			_Notification = null;
			if (cameraEvent != null)
				UnlockImage(cameraEvent);
		}

		private string HelpTopic
		{
			get
			{
				NotificationMessage message = _Notification as NotificationMessage;
				return message != null && message.HelpUrl != null ? message.HelpUrl : _HelpUrl;
			}
		}

		private void Dismiss(bool userInvoked)
		{
			_DismissTimer.Stop();
			Release();
			Hide();
			if (Dismissed != null)
				Dismissed(this, new DismissedEventArgs(userInvoked));
		}

		private void OnActionClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			NotificationBase notification = _Notification;
			ActionClickEventArgs args = new ActionClickEventArgs(notification);
			NotificationMessage message = notification as NotificationMessage;
			if (message != null)
				message.OnActionClick(args);
			if (ActionClick != null)
				ActionClick(this, args);
			if (args.DismissNotification && _Notification == notification)
				Dismiss(true);
		}

		private void OnHelpClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			HelpManager.ShowTopic(this, HelpTopic);
		}

		private void OnCloseClick(object sender, EventArgs e)
		{
			Dismiss(true);
		}

		private void OnDismissTimer(object sender, EventArgs e)
		{
			Dismiss(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_DismissTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
