using System;

namespace Selrefen.Notifications
{
	/// <summary>
	/// The action link of a notification was clicked; a handler may ask to close the pop-up.
	/// </summary>
	public class ActionClickEventArgs : EventArgs
	{
		private NotificationBase _Notification;
		private bool _DismissNotification;

		public ActionClickEventArgs(NotificationBase notification)
		{
			_Notification = notification;
		}

		public NotificationBase Notification
		{
			get
			{
				return _Notification;
			}
		}

		public bool DismissNotification
		{
			get
			{
				return _DismissNotification;
			}
			set
			{
				_DismissNotification = value;
			}
		}
	}
}
