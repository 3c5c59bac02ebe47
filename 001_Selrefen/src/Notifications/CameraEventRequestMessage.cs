/*
 * Asks for a camera event by its numeric ID. The constructor sets the ID once, and after that it
 * is exposed read-only.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
	[Serializable]
	[Author(Authors.LorraRel)]
	[CreationDate("12/11/2004")]
	[NonCached]
	public class CameraEventRequestMessage: SerializableObject
	{
		private int _EventID;

		protected CameraEventRequestMessage()
		{

		}

		public CameraEventRequestMessage(int eventID)
		{
			_EventID = eventID;
		}

		public int EventID
		{
			get
			{
				return _EventID;
			}
		}

	}
}
