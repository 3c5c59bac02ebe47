/*
 * Answers a camera event request with the event ID, a success flag and a message string. It is
 * stamped with the time it was built.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{

	
	[Serializable]
	[Author(Authors.LorraRel)]
	[CreationDate("1/24/2004")]
	[NonCached]
	public class CameraEventResponseMessage: SerializableObject
	{
		private DateTime _LocalTime;
		private int _EventID;
		private bool _Success;
		private string _Message;
		

		protected CameraEventResponseMessage()
		{

		}



		public CameraEventResponseMessage(int eventID, bool success, string message)
		{
			_EventID = eventID;
			_Success = success;
			_Message = message;
			// DateTime.Now reads the local clock of the machine that builds the response, not UTC.
			// The protected constructor skips this step and leaves DateTime.MinValue.
			_LocalTime = DateTime.Now;
		}

		public DateTime LocalTime
		{
			get
			{
				return _LocalTime;
			}
		}

		public int EventID
		{
			get
			{
				return _EventID;
			}
		}

		public bool Success
		{
			get
			{
				return _Success;
			}
		}

		public string Message
		{
			get
			{
				return _Message;
			}
		}
	}
}
