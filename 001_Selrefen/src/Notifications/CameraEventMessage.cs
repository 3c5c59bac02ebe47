/*
 * The server's news of a motion event: the event's ID, the camera's name, when the event started,
 * where the motion was and a snapshot. The snapshot travels after the other fields, as the frame
 * of CameraFrameMessage does. The client sets Host to the server it came from.
 */
using System;
using System.Drawing;
using System.IO;
using Selrefen.Objects;
using Selrefen.Sockets;

namespace Selrefen.Notifications
{
	[Serializable]
	[AdditionalData]
	[NonCached]
	public class CameraEventMessage : NotificationBase
	{
		private int _EventID;
		private string _Host;
		private string _CameraName;
		private DateTime _StartTime;
		private DateTime _Time;
		private Rectangle _MotionArea;

		protected CameraEventMessage()
		{
		}

		public CameraEventMessage(int eventID, string cameraName, DateTime startTime, Rectangle motionArea, Bitmap snapshot)
		{
			_EventID = eventID;
			_CameraName = cameraName;
			_StartTime = startTime;
			_MotionArea = motionArea;
			_Image = snapshot;
			_Time = DateTime.Now;
		}

		public int EventID
		{
			get
			{
				return _EventID;
			}
		}

		public string Host
		{
			get
			{
				return _Host;
			}
			set
			{
				_Host = value;
			}
		}

		public string CameraName
		{
			get
			{
				return _CameraName;
			}
		}

		public DateTime StartTime
		{
			get
			{
				return _StartTime;
			}
		}

		public Rectangle MotionArea
		{
			get
			{
				return _MotionArea;
			}
		}

		public override string Message
		{
			get
			{
				return string.Format("Motion was detected by {0}", _CameraName);
			}
		}

		public override DateTime Time
		{
			get
			{
				return _Time;
			}
		}

		protected void SaveAdditional(Stream s)
		{
			NotificationBase.SaveImage(s, _Image);
		}

		protected void LoadAdditional(Stream s)
		{
			_Image = NotificationBase.LoadImage(s);
		}
	}
}
