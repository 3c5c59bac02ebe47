/*
 * The strip at the top of the main window: toggles for monitoring, notifications and web
 * publishing, and a Help button. Each toggle raises its event only when the user clicks it;
 * setting Monitoring, Notifications or Publishing from code changes the display alone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class StatusPanel : FastPanel
	{
		private GelButton _Monitoring;
		private GelButton _Notifications;
		private GelButton _Publishing;
		private GelButton _Help;
		private Color _BaseColor;

		public event EventHandler MonitoringChanged;
		public event EventHandler NotificationsChanged;
		public event EventHandler PublishingChanged;
		public event EventHandler HelpClick;

		public StatusPanel()
		{
			_Monitoring = AddButton(true, new EventHandler(OnToggleClick));
			_Notifications = AddButton(true, new EventHandler(OnToggleClick));
			_Publishing = AddButton(true, new EventHandler(OnToggleClick));
			_Help = AddButton(false, new EventHandler(OnHelpClick));
			_Help.Text = "Help";
			Controls.AddRange(new Control[] { _Monitoring, _Notifications, _Publishing, _Help });
			BaseColor = SystemColors.Info;
			UpdateText();
		}

		private GelButton AddButton(bool toggle, EventHandler click)
		{
			GelButton button = new GelButton();
			button.ToggleButton = toggle;
			button.Size = new Size(toggle ? 130 : 60, 23);
			button.Click += click;
			return button;
		}

		public Color BaseColor
		{
			get { return _BaseColor; }
			set
			{
				_BaseColor = value;
				FirstColor = ControlPaint.LightLight(value);
				SecondColor = value;
			}
		}

		public bool Monitoring
		{
			get { return _Monitoring.Pushed; }
			set { _Monitoring.Pushed = value; UpdateText(); }
		}

		public bool Notifications
		{
			get { return _Notifications.Pushed; }
			set { _Notifications.Pushed = value; UpdateText(); }
		}

		public bool Publishing
		{
			get { return _Publishing.Pushed; }
			set { _Publishing.Pushed = value; UpdateText(); }
		}

		private void UpdateText()
		{
			_Monitoring.Text = _Monitoring.Pushed ? "Monitoring: On" : "Monitoring: Off";
			_Notifications.Text = _Notifications.Pushed ? "Notifications: On" : "Notifications: Off";
			_Publishing.Text = _Publishing.Pushed ? "Publishing: On" : "Publishing: Off";
		}

		private void OnToggleClick(object sender, EventArgs e)
		{
			UpdateText();
			EventHandler handler = sender == _Monitoring ? MonitoringChanged : sender == _Notifications ? NotificationsChanged : PublishingChanged;
			if(handler != null)
				handler(this, EventArgs.Empty);
		}

		private void OnHelpClick(object sender, EventArgs e)
		{
			if(HelpClick != null)
				HelpClick(this, EventArgs.Empty);
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			int top = (Height - _Help.Height) / 2;
			int x = 6;
			foreach(GelButton button in new GelButton[] { _Monitoring, _Notifications, _Publishing })
			{
				button.Location = new Point(x, top);
				x += button.Width + 6;
			}
			_Help.Location = new Point(Width - _Help.Width - 6, top);
			base.OnLayout(e);
		}
	}
}
