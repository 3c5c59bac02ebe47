/*
 * Packages one camera frame with its camera ID, connection state, local timestamp and view
 * permission. The bitmap does not travel with the other fields. SaveAdditional writes it to a
 * stream and LoadAdditional reads it back, both through NotificationBase.
 */
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System;
using System.Security;
using System.Security.Cryptography;
using Selrefen.Common;
using Selrefen.Objects;
using Selrefen.Sockets;
namespace Selrefen.Notifications
{
	[Serializable]
	[AdditionalData]
	[Author(Authors.LorraRel)]
	[CreationDate("1/6/2005")]
	[NonCached]
	public class CameraFrameMessage: SerializableObject
	{
		/// <summary>
		/// Left out of field serialization, so after deserialization it stays null until
		/// LoadAdditional runs.
		/// </summary>
		[NonSerialized]
		private Bitmap _Frame;
		private int _CameraID;
		private CameraConnectionState _State;
		private DateTime _LocalTime;
		private bool _CanView;

		protected CameraFrameMessage()
		{

		}


		
		public CameraFrameMessage(int cameraID, CameraConnectionState state, Bitmap frame, DateTime localTime, bool canView)
		{
		
			_CameraID =cameraID;
			_State = state;
			_Frame = frame;
			_LocalTime = localTime;
			_CanView = canView;
		}


		public Bitmap Frame
		{
			get
			{
				return _Frame;
			}
		}

		public int CameraID
		{
			get
			{
				return _CameraID;
			}
		}

		public CameraConnectionState State
		{
			get
			{
				return _State;
			}
		}
		
		public DateTime LocalTime
		{
			get
			{
				return _LocalTime;
			}
		}

		public bool CanView
		{
			get
			{
				return _CanView;
			}
		}

		/// <summary>
		/// Paired with LoadAdditional, so what NotificationBase.SaveImage writes here must be what
		/// NotificationBase.LoadImage expects to read.
		/// </summary>
		protected void SaveAdditional(Stream s)
		{
			NotificationBase.SaveImage(s,_Frame);
		}

		protected void LoadAdditional(Stream s)
		{
			_Frame = NotificationBase.LoadImage(s);
		}

	}
}
