/*
 * A monitor schedule pairs a set of time elements with the cameras that use it. Static Begin/End
 * calls nest through a counter: while any update is open, change notifications are only recorded,
 * and the last End raises SchedulesChanged once.
 */
using System;
using Selrefen.Controls;
using Selrefen.Common;
using Selrefen.Objects;
using Selrefen.Garrilin;

namespace Selrefen.ObjectData
{
	[Author(Authors.Michael), CreationDate("10/17/2004")]
	[TypeAffinity("Cameras")]
	public class MonitorSchedule : SerializableObject
	{
		ScheduleElementCollection _Elements;
		MonitorCameraCollection _Cameras;

		protected MonitorSchedule()
		{
			_Elements = new ScheduleElementCollection(this);
			_Cameras = new MonitorCameraCollection(this);
		}

		public static MonitorSchedule New()
		{
			MonitorSchedule sched = new MonitorSchedule();
			sched.Activate();
			return sched;
		}

		public static event EventHandler SchedulesChanged;
		static int _ScheduleUpdateCount = 0;
		static bool _SchedulesChanged = false;
		internal static void PerformSchedulesChanged(object sender)
		{
			// Inside a batch the change is only flagged. EndUpdateSchedules raises it later.
			if (_ScheduleUpdateCount > 0) {
				_SchedulesChanged = true;
			}
			else {
				if (SchedulesChanged != null) {
					_SchedulesChanged = false;
					SchedulesChanged(sender, EventArgs.Empty);
				}
			}
		}

		internal static void BeginUpdateSchedules()
		{
			_ScheduleUpdateCount++;
		}
		internal static void EndUpdateSchedules()
		{
			// Only the End call that brings the count back to zero raises the deferred event, and
			// then with a null sender.
			if (--_ScheduleUpdateCount == 0 && _SchedulesChanged) {
				MonitorSchedule.PerformSchedulesChanged(null);
			}
		}

		protected override void OnDelete ()
		{
			// Clearing the cameras detaches each camera from this schedule before the schedule is
			// deleted.
			_Elements.Clear();
			_Cameras.Clear();
		}

		public ScheduleElementCollection Elements { get {return _Elements;} }

		public MonitorCameraCollection Cameras { get { return _Cameras; } }

		public override string ToString()
		{
			return _Elements.ToString();
		}
	}
}
