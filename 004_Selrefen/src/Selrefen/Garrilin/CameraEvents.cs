/*
 * Event argument types that carry a camera device or camera event, plus values specific to each
 * event, and an exception that has no message. Each type stores its constructor arguments in
 * private fields. Most values are read-only, but IsNew, AssignToCamera, Frame, IsFrame and
 * FrameTime have setters, so handlers can change them on the shared instance.
 */
namespace Selrefen.Garrilin
{
	using System;
	using Selrefen.ObjectData;

	public class CameraEventEventArgs : EventArgs
	{
		private CameraEvent _CameraEvent;
		private bool _Complete;

		public CameraEventEventArgs(CameraEvent cameraEvent, bool complete)
		{
			_CameraEvent = cameraEvent;
			_Complete = complete;
		}

		public CameraEvent CameraEvent
		{
			get { return _CameraEvent; }
		}

		public bool Complete
		{
			get { return _Complete; }
		}
	}

	public class CameraDeviceEventArgs : EventArgs
	{
		private CameraDevice _Camera;

		public CameraDeviceEventArgs(CameraDevice camera)
		{
			_Camera = camera;
		}

		public CameraDevice Camera
		{
			get { return _Camera; }
		}
	}

	/// <summary>
	/// This type derives from CameraDeviceEventArgs, so the camera comes from the base constructor,
	/// and handlers that take the base type also accept this one.
	/// </summary>
	public class CameraDeviceErrorEventArgs : CameraDeviceEventArgs
	{
		private bool _AccessDenied;
		private CameraErrorSource _Source;
		private int _ErrorCode;

		public CameraDeviceErrorEventArgs(CameraDevice camera, CameraErrorSource source, int errorCode, bool accessDenied)
			: base(camera)
		{
			_Source = source;
			_ErrorCode = errorCode;
			_AccessDenied = accessDenied;
		}

		public bool AccessDenied
		{
			get { return _AccessDenied; }
		}

		public CameraErrorSource Source
		{
			get { return _Source; }
		}

		public int ErrorCode
		{
			get { return _ErrorCode; }
		}
	}

	/// <summary>
	/// The exception only calls the parameterless base constructor, so it has no inner exception
	/// and carries the default Exception message.
	/// </summary>
	public class CameraAccessDeniedException : Exception
	{
		public CameraAccessDeniedException() : base()
		{
		}
	}

	public class CameraEventArgs : EventArgs
	{
		private CameraDevice _Camera;
		private bool _IsConnected;
		private bool _IsNew;

		public CameraEventArgs(CameraDevice camera, bool connected, bool isNew)
		{
			_Camera = camera;
			_IsConnected = connected;
			_IsNew = isNew;
		}

		public CameraDevice Camera
		{
			get { return _Camera; }
		}

		public bool IsConnected
		{
			get { return _IsConnected; }
		}

		public bool IsNew
		{
			get { return _IsNew; }
			// Unlike Camera and IsConnected, IsNew can be overwritten after construction.
			set { _IsNew = value; }
		}
	}

	public class CameraAssignmentEventArgs : CameraEventArgs
	{
		private CameraInformation _AssignToCamera;

		/// <summary>
		/// The base constructor is always called with connected and isNew both true.
		/// </summary>
		public CameraAssignmentEventArgs(CameraDevice camera)
			: base(camera, true, true)
		{
			// AssignToCamera stays null until a handler assigns it.
			_AssignToCamera = null;
		}

		public CameraInformation AssignToCamera
		{
			get { return _AssignToCamera; }
			set { _AssignToCamera = value; }
		}
	}

	public class CameraMotionEventArgs : EventArgs
	{
		private CameraDevice _Camera;
		private double _Motion;
		/// <summary>
		/// Rectangle is a struct, so MotionArea hands out a copy, and changing that copy does not
		/// alter the stored area.
		/// </summary>
		private System.Drawing.Rectangle _MotionArea;

		public CameraMotionEventArgs(CameraDevice camera, double motion, System.Drawing.Rectangle area)
		{
			_Camera = camera;
			_Motion = motion;
			_MotionArea = area;
		}

		public CameraDevice Camera
		{
			get { return _Camera; }
		}

		public double Motion
		{
			get { return _Motion; }
		}

		public System.Drawing.Rectangle MotionArea
		{
			get { return _MotionArea; }
		}
	}

	public class CaptureFrameEventArgs : EventArgs
	{
		private CameraDevice _Camera;
		private System.Drawing.Bitmap _Frame;
		private object _Cookie;
		private bool _IsFrame;
		private DateTime _FrameTime;

		public CaptureFrameEventArgs(CameraDevice camera, System.Drawing.Bitmap frame, object cookie)
		{
			_Camera = camera;
			_Frame = frame;
			_Cookie = cookie;
			// IsFrame starts false and FrameTime starts at DateTime.MinValue until a setter
			// changes them. Cookie keeps the object passed in and has no setter.
			_IsFrame = false;
			_FrameTime = DateTime.MinValue;
		}

		public CameraDevice Camera
		{
			get { return _Camera; }
		}

		public System.Drawing.Bitmap Frame
		{
			get { return _Frame; }
			set { _Frame = value; }
		}

		public object Cookie
		{
			get { return _Cookie; }
		}

		public bool IsFrame
		{
			get { return _IsFrame; }
			set { _IsFrame = value; }
		}

		public DateTime FrameTime
		{
			get { return _FrameTime; }
			set { _FrameTime = value; }
		}
	}
}
