/*
 * Holds the cameras assigned to a monitor schedule. Clearing it sets each camera's Schedule to
 * null inside one batched update, so SchedulesChanged fires at most once.
 */
using System.Collections;
using Selrefen.Controls;
using Selrefen.Common;
using Selrefen.Objects;
using Selrefen.Garrilin;

namespace Selrefen.ObjectData
{
	public class MonitorCameraCollection : SerializableObjectReferenceCollection
	{
		MonitorSchedule _Owner;

		internal MonitorCameraCollection(MonitorSchedule schedule) : base(schedule, typeof(CameraInformation))
		{
			_Owner = schedule;
		}

		// When we're cleared, set all cameras' schedule to null
		protected override void OnClear()
		{
			MonitorSchedule.BeginUpdateSchedules();
			try {
				// The loop walks a copy, so it is not affected if changing Schedule alters the
				// inner list.
				ArrayList cameras = new ArrayList(this.InnerList);
				foreach (CameraInformation camera in cameras)
					camera.Schedule = null;
			} finally {
				MonitorSchedule.EndUpdateSchedules();
			}
		}
	}
}
