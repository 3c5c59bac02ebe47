/*
 * The weekly time ranges of one schedule (a monitor schedule or a user's notification schedule),
 * saved inside the schedule that owns them.
 */
using System;
using System.Text;

using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	public class ScheduleElementCollection : SerializableObjectCollection
	{
		public ScheduleElementCollection(SerializableObject owner) : base(owner, typeof(ScheduleElement))
		{
		}

		public ScheduleElement Add(DayOfWeek day, TimeSpan startTime, TimeSpan endTime)
		{
			ScheduleElement element = new ScheduleElement(day, startTime, endTime);
			Add(element);
			return element;
		}

		/// <summary>The range that holds the given time, or null when none does.</summary>
		public ScheduleElement Find(DateTime date)
		{
			return ScheduleElement.Find(this, date);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ScheduleElement element in InnerList)
			{
				if (sb.Length > 0)
					sb.Append(", ");
				sb.Append(element.ToString());
			}
			return sb.ToString();
		}
	}
}
