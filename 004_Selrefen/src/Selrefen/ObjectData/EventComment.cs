/*
 * A note the user writes on a recorded event. Comments are saved inside their event's entry in
 * the day's data file.
 */
using System;

using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[TypeAffinity("Garrilin"), NonRoot]
	public class EventComment : SerializableObject
	{
		[NonSerialized]
		internal CameraEvent _Event;

		private string _Comment;

		protected EventComment()
		{
		}

		public EventComment(CameraEvent forEvent, string comment)
		{
			_Event = forEvent;
			_Comment = comment;
			_Event.Comments.Add(this);

			Activate();
		}

		public string Comment
		{
			get { return _Comment; }
			set
			{
				if (value != _Comment)
				{
					_Comment = value;
					MarkDirty();

					// the comment is written with its event's day
					_Event.MarkDirty();
				}
			}
		}

		protected override void OnDelete()
		{
			_Event.Comments.Remove(this);
		}
	}

	public class EventCommentCollection : SerializableObjectCollection
	{
		public EventCommentCollection(CameraEvent owner) : base(owner, typeof(EventComment))
		{
		}

		protected override void OnSetResults()
		{
			foreach (EventComment comment in InnerList)
				comment._Event = (CameraEvent)Owner;
		}
	}
}
