/*
 * Holds the ID of one camera whose frames have stopped. It has the same shape as
 * CameraFrameStopMessage, so only the type tells the two apart.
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
	public class CameraFrameStoppedMessage: SerializableObject
	{
		private int _CameraID;


		protected CameraFrameStoppedMessage()
		{

		}
		
		public CameraFrameStoppedMessage(int cameraID)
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
