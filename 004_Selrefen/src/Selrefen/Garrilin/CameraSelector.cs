/*
 * Fills a selector with one item per cached CameraInformation. Each item's Tag is a monitorable
 * CameraDevice, its image shows the schedule state, and its text shows the name plus schedule
 * info. Populate rebuilds the items, and _Populating holds back the base SelectedChanged event
 * while Items is cleared and refilled. A timer aligned to the next whole minute refreshes the
 * selected item's icon and text every minute after that.
 */
namespace Selrefen.Garrilin{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Selrefen.Controls;
	using Selrefen.Common;
	using Selrefen.ObjectData;

	/// <summary>
	/// Summary description for CameraSelector.
	/// </summary>
	[CreationDate("12/1/2004"), DefaultProperty("PrimaryColor"), DefaultEvent("SelectionChanged")]
	public class CameraSelector : Selrefen.Controls.GelSelector
	{
		/// <summary>
		/// _ClockNo is shown when there is no camera or no schedule, _ClockZ when no schedule
		/// element matches the current time, and _Clock otherwise.
		/// </summary>
		Bitmap _Clock, _ClockNo, _ClockZ;
		bool _IndicateSchedule = true;
		Timer _CheckSchedule;
		bool _Populating;

		public CameraSelector()
		{
			_CheckSchedule = new Timer();
			// The first tick lands on the next minute boundary: at 45 seconds past, the interval
			// is (60-45)*1000 = 15000 ms, and OnCheckSchedule then switches it to 60000.
			_CheckSchedule.Interval = (60-DateTime.Now.Second)*1000;
			_CheckSchedule.Tick+=new EventHandler(OnCheckSchedule);
			_CheckSchedule.Enabled=true;

			_Clock = Selrefen.Images.ImageManager.LoadImage("Clock-32");
			_ClockNo = Selrefen.Images.ImageManager.LoadImage("ClockNo-32");
			_ClockZ = Selrefen.Images.ImageManager.LoadImage("ClockZ-32");
		}

		[DefaultValue(true)]
		public bool IndicateSchedule
		{
			get{ return _IndicateSchedule; }
			set
			{
				if(value != _IndicateSchedule)
				{
					_IndicateSchedule = value;
					// Only the selected item is refreshed; the other items keep their text until
					// Populate rebuilds them.
					UpdateItem(Selected);
					Invalidate();
				}
			}
		}

		public CameraDevice SelectedDevice
		{
			get
			{
				if(Selected != null)
					return (CameraDevice)Selected.Tag;
				else
					return null;
			}
			set
			{
				// If the device has no item, Populate rebuilds the list and the lookup is retried;
				// if it is still missing, Selected is set to null.
				if(value != SelectedDevice)
				{
					if(value == null)
						Selected = null;
					else
					{
						GelItem item = ItemForDevice(value);
						if(item == null)
						{
							Populate();
							item = ItemForDevice(value);
						}
						Selected = item;
					}
				}
			}
		}

		GelItem ItemForDevice(CameraDevice device)
		{
			foreach(GelItem item in this.Items)
			{
				// Matches by reference on the Tag, so a different CameraDevice object for the same
				// camera is not found.
				if(item.Tag == device)
					return item;
			}
			return null;
		}

		public void UpdateSelected()
		{
			UpdateItem(this.Selected);
		}

		protected override void OnSelectedChanged(EventArgs e)
		{
			UpdateSelected();
			// UpdateSelected runs on every change, but the event is not raised while Populate is
			// clearing and refilling Items.
			if(!_Populating)
				base.OnSelectedChanged (e);
		}


		void UpdateItem(GelItem item)
		{
			if(item == null)
				return;
			// Assumes every item's Tag is a CameraDevice, which is how Populate builds them.
			CameraDevice device = (CameraDevice)item.Tag;
			if(device.Camera == null || device.Camera.Schedule == null)
				item.Image = _ClockNo;
			else if(device.Camera.Schedule.Elements.Find(DateTime.Now) == null)
				item.Image = _ClockZ;
			else
				item.Image = _Clock;
			
			string name = device.Camera == null ? device.Name : device.Camera.Name;
			// With IndicateSchedule on, the text has two lines: the name, then ScheduleInfo or
			// "Schedule not found"; with it off, only the name.
			item.Text = _IndicateSchedule ? string.Format("{0}\r\n{1}", name, device.Camera == null ? "Schedule not found" : device.Camera.ScheduleInfo) : name;
		}

		public void Populate()
		{
			_Populating = true;
			try
			{
				Items.Clear();
				foreach(CameraInformation camera in Objects.ObjectCache.FindAll(typeof(CameraInformation)))
				{
					// A connected device is used only if it can monitor, and otherwise the camera
					// is skipped. With no connected device, the first device that can monitor is
					// used, and a camera with none gets no item.
					CameraDevice device = camera.ConnectedDevice;
					if(device == null)
					{
						foreach(CameraDevice d in camera.CameraDevices)
						{
							if(d.CanMonitor)
							{
								device = d;
								break;
							}
						}
					}
					else
					{
						if(!device.CanMonitor)
							continue;
					}
					if(device != null)
					{
						GelItem item = new GelItem(null, null);
						item.Tag = device;
						UpdateItem(item);
						Items.Add(item);
					}
				}
				Items.Sort();
			}
			finally{ _Populating = false; }
		}

		void OnCheckSchedule(object sender, EventArgs e)
		{
			// After the first, minute-aligned tick, later ticks fire every minute.
			_CheckSchedule.Interval = 60000;
			UpdateItem(Selected);
		}
	}
}
