/*
 * Carries the ID of one camera for a frame-stop notice. The constructor sets the ID once, and
 * after that it can only be read.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
	[Serializable]
	[Author(Authors.LorraRel)]
	[CreationDate("10/29/2005")]
	[NonCached]
	public class CameraFrameStopMessage: SerializableObject
	{
		private int _CameraID;

		/// <summary>
		/// Leaves the camera ID at zero.
		/// </summary>
		protected CameraFrameStopMessage()
		{

		}

		
		public CameraFrameStopMessage(int cameraID)
		{
			_CameraID = cameraID;
		}

		public int CameraID
		{
			get
			{
				return _CameraID;
			}
		}


		
	}
}
