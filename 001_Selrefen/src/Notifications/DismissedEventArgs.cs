using System;

namespace Selrefen.Notifications
{
	/// <summary>
	/// Tells whether the user closed the notification or it went away by itself.
	/// </summary>
	public class DismissedEventArgs : EventArgs
	{
		private bool _UserInvoked;

		public DismissedEventArgs(bool userInvoked)
		{
			_UserInvoked = userInvoked;
		}

		public bool UserInvoked
		{
			get
			{
				return _UserInvoked;
			}
		}
	}
}
