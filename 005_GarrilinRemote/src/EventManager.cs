/*
 * Keeps received camera motion events in memory and passes each one to a notification window and
 * to subscribers, while a UI timer prunes the list every minute. CameraEventEventArgs pairs an
 * event message with the connection it arrived on. CameraSelector lists camera devices in a
 * selector control, matching items to devices by their Tag. Each item shows an image for its
 * schedule state and, optionally, the schedule text.
 */
namespace Garrilin.Remote
{
	using System;
	using System.ComponentModel;
	using Selrefen.Common;
	using Selrefen.Controls;
	using Selrefen.Notifications;

	[CreationDate("12/11/2004"), Author(Authors.Brad)]
	public class EventManager
	{
		System.Collections.ArrayList _Events = new System.Collections.ArrayList();

		System.Windows.Forms.Timer _CheckEvents;

		public EventManager()
		{
			_CheckEvents = new System.Windows.Forms.Timer();
			_CheckEvents.Tick += new EventHandler(OnCheckEvents);
			// The interval is 60000 ms, so pruning runs once a minute on the UI thread.
			_CheckEvents.Interval = 60000;
			_CheckEvents.Enabled = true;
		}

		void OnCheckEvents(object sender, EventArgs e)
		{
			int i = 0;

			while(i < _Events.Count)
			{
				CameraEventEventArgs evt = this[i];

				// While more than 50 events remain, the entry at i is removed regardless of age.
				// For example, with 53 events, positions 0, 1 and 2 are removed first, which trims
				// the earliest added. After that, only events that started over a day ago are
				// dropped.
				if(_Events.Count > 50 || evt.CameraEvent.StartTime < DateTime.Now.AddDays(-1))
				{
					// clean up old events
					_Events.RemoveAt(i);
				}
				else
				{
					// i advances only when nothing was removed, because RemoveAt shifts the next
					// entry into position i.
					i++;
				}
			}
		}

		public int EventCount
		{
			get{return _Events.Count;}
		}

		public int IndexOf(CameraEventEventArgs evt)
		{
			return _Events.IndexOf(evt);
		}

		public int IndexOf(CameraEventMessage msg)
		{
			for(int i = 0; i < _Events.Count; i++)
			{
				if(((CameraEventEventArgs)_Events[i]).CameraEvent == msg)
					return i;
			}

			return -1;
		}

		public System.Collections.IEnumerable Events
		{
			// Callers get a copy, so enumerating it isn't disturbed by later adds or pruning.
			get{return new System.Collections.ArrayList(_Events);}
		}

		public CameraEventEventArgs this[int index]{get{return (CameraEventEventArgs)_Events[index];}}

		public event CameraEventEventHandler CameraEventReceived;

		protected virtual void OnCameraEventReceived(CameraEventEventArgs e)
		{
			if(CameraEventReceived != null)
				CameraEventReceived(this, e);
		}

		public void QueueCameraEvent(Connection conn, CameraEventMessage msg)
		{
			// The host is stamped on the message before it is stored, so the notification and the
			// handlers see it.
			msg.Host = conn.Host;
			CameraEventEventArgs e = new CameraEventEventArgs(conn, msg);
			_Events.Add(e);

			// show the notification window.
			NotificationForm.ShowNotification(e.CameraEvent);

			// Handlers run after the event is stored, so IndexOf can find it from inside a
			// handler.
			OnCameraEventReceived(e);
		}

	}

	public class CameraEventEventArgs : EventArgs
	{
		CameraEventMessage _CameraEvent;
		Connection _Connection;

		public CameraEventEventArgs(Connection connection, CameraEventMessage cameraEvent)
		{
			_Connection = connection;
			_CameraEvent = cameraEvent;
		}

		public CameraEventMessage CameraEvent{get{return _CameraEvent;}}
		public Connection Connection{get{return _Connection;}}

		public override string ToString()
		{
			return string.Format("Motion was detected by {0} at {1}",
				_CameraEvent.CameraName,
				_CameraEvent.StartTime);
		}
	}

	[CreationDate("12/1/2004"), Author(Authors.Brad),
	DefaultProperty("PrimaryColor"),
	DefaultEvent("SelectionChanged")]
	public class CameraSelector : GelSelector
	{
		System.Drawing.Bitmap _Clock;
		System.Drawing.Bitmap _ClockNo;
		System.Drawing.Bitmap _ClockZ;
		bool _IndicateSchedule = true;

		public CameraSelector()
		{
			_Clock = Selrefen.Images.ImageManager.LoadImage("Clock-32");
			_ClockNo = Selrefen.Images.ImageManager.LoadImage("ClockNo-32");
			_ClockZ = Selrefen.Images.ImageManager.LoadImage("ClockZ-32");
		}


		[DefaultValue(true)]
		public bool IndicateSchedule
		{
			get{return _IndicateSchedule;}
			set
			{
				// Setting the same value does nothing. A change rewrites every item's text and
				// repaints.
				if(value != _IndicateSchedule)
				{
					_IndicateSchedule = value;
					foreach(GelItem item in Items)
						UpdateItem(item);
					Invalidate();
				}
			}
		}

		public CameraDevice SelectedDevice
		{
			get{return Selected != null ? (CameraDevice)Selected.Tag : null;}
			set
			{
				// A device that no item carries leaves the current selection as it was.
				if(value != SelectedDevice)
				{
					// find the selected device...
					foreach(GelItem item in Items)
					{
						if(item.Tag == value)
						{
							Selected = item;
							break;
						}
					}
				}
			}
		}

		public void UpdateSelected()
		{
			UpdateItem(Selected);
		}

		protected override void OnSelectedChanged(EventArgs e)
		{
			UpdateSelected();
			base.OnSelectedChanged (e);
		}

		private void UpdateItem(GelItem item)
		{
			if(item == null)
				return;

			// update the state image.
			CameraDevice cam = (CameraDevice)item.Tag;

			// Both manual states use _ClockNo, scheduled active uses _Clock and scheduled inactive
			// uses _ClockZ. Any other state clears the image.
			switch(cam.State)
			{
				case CameraConnectionState.ManualActive:
				case CameraConnectionState.ManualInactive:
					item.Image = _ClockNo;
					break;

				case CameraConnectionState.ScheduledActive:
					item.Image = _Clock;
					break;

				case CameraConnectionState.ScheduledInactive:
					item.Image = _ClockZ;
					break;

				default:
					item.Image = null;
					break;
			}

			string txt = cam.Name;
			// The schedule text goes on a second line under the name.
			item.Text = _IndicateSchedule ? string.Format("{0}\r\n{1}", txt, cam.ScheduleText) : txt;			
		}

		private GelItem ItemForCamera(CameraDevice camera)
		{
			foreach(GelItem item in Items)
			{
				if(item.Tag == camera)
					return item;
			}

			return null;
		}

		public void AddCamera(CameraDevice camera)
		{
			// see if the item is already here...
			GelItem item = ItemForCamera(camera);

			// Repeated calls for the same device only refresh its item instead of adding a
			// duplicate.
			if(item != null)
			{
				// already exists; update it.
				UpdateItem(item);
			}
			else
			{
				// add it.
				item = new GelItem(null, null);

				item.Tag = camera;

				UpdateItem(item);

				Items.Add(item);
				Items.Sort();
			}
		}

		public void RemoveCamera(CameraDevice camera)
		{
			GelItem item = ItemForCamera(camera);

			// An unknown device is ignored here and in UpdateCamera.
			if(item != null)
				Items.Remove(item);
		}

		public void UpdateCamera(CameraDevice camera)
		{
			GelItem item = ItemForCamera(camera);

			if(item != null)
				UpdateItem(item);
		}

	}
}
