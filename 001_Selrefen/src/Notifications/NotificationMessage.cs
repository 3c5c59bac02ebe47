/*
 * A notification of the program itself: a text with the icon of its kind, and optionally an action
 * link with its own handler, a help topic and a tag. Built with a help topic alone, the topic is
 * the tag and the action link offers it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Notifications
{
	public class NotificationMessage : NotificationBase
	{
		private string _Message;
		private bool _AutoDismiss;
		private string _ActionMessage;
		private ActionClickEventHandler _ActionClick;
		private string _HelpUrl;
		private object _Tag;
		private DateTime _Time;

		public NotificationMessage(string message, MessageBoxIcon icon)
			: this(message, icon, true, null, null, null, null)
		{
		}

		public NotificationMessage(string message, MessageBoxIcon icon, string helpTopic)
			: this(message, icon, true, "More information...", null, null, helpTopic)
		{
		}

		/// <param name="autoDismiss">false keeps the pop-up open until the user closes it, whatever NotificationForm.AutoDismiss says</param>
		public NotificationMessage(string message, MessageBoxIcon icon, bool autoDismiss, string actionMessage,
			ActionClickEventHandler actionClick, string helpUrl, object tag)
		{
			_Message = message;
			_AutoDismiss = autoDismiss;
			_ActionMessage = actionMessage;
			_ActionClick = actionClick;
			_HelpUrl = helpUrl;
			_Tag = tag;
			_Time = DateTime.Now;
			switch (icon)
			{
				case MessageBoxIcon.Error:
					_Image = SystemIcons.Error.ToBitmap();
					break;
				case MessageBoxIcon.Warning:
					_Image = SystemIcons.Warning.ToBitmap();
					break;
				case MessageBoxIcon.Information:
					_Image = SystemIcons.Information.ToBitmap();
					break;
				case MessageBoxIcon.Question:
					_Image = SystemIcons.Question.ToBitmap();
					break;
			}
		}

		public override string Message
		{
			get
			{
				return _Message;
			}
		}

		public override string ActionMessage
		{
			get
			{
				return _ActionMessage;
			}
		}

		public override DateTime Time
		{
			get
			{
				return _Time;
			}
		}

		public object Tag
		{
			get
			{
				return _Tag;
			}
		}

		internal bool AutoDismiss
		{
			get
			{
				return _AutoDismiss;
			}
		}

		internal string HelpUrl
		{
			get
			{
				return _HelpUrl;
			}
		}

		internal void OnActionClick(ActionClickEventArgs e)
		{
			if (_ActionClick != null)
				_ActionClick(this, e);
		}
	}
}
