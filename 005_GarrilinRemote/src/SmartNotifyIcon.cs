/*
 * A tray icon that can flash between two icons: AnimateIcon shows the first and switches icons the
 * given number of times, so an odd count ends on the second. ResetIcon stops any flashing and shows
 * the icon given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrilin.Remote
{
	public class SmartNotifyIcon
	{
		private NotifyIcon _NotifyIcon = new NotifyIcon();
		private Timer _Timer = new Timer();
		private Icon _First;
		private Icon _Second;
		private int _Remaining;

		public SmartNotifyIcon()
		{
			_Timer.Tick += new EventHandler(OnTick);
		}

		public NotifyIcon NotifyIcon
		{
			get { return _NotifyIcon; }
		}

		public void AnimateIcon(int interval, int count, Icon first, Icon second)
		{
			_First = first;
			_Second = second;
			_Remaining = count;
			_NotifyIcon.Icon = first;
			_Timer.Interval = interval;
			_Timer.Enabled = count > 0;
		}

		public void ResetIcon(Icon icon)
		{
			_Timer.Enabled = false;
			_NotifyIcon.Icon = icon;
		}

		private void OnTick(object sender, EventArgs e)
		{
			_NotifyIcon.Icon = _NotifyIcon.Icon == _First ? _Second : _First;
			if(--_Remaining <= 0)
				_Timer.Enabled = false;
		}
	}
}
