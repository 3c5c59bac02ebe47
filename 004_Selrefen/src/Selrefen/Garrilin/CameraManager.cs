/*
 * Watches the cameras. DiscoverCameras finds the capture devices, gives each its CameraDevice (a
 * new one is assigned to a camera) and starts it. Every frame a device captures is measured for
 * motion in its camera's unmasked area, stamped with the time where the camera asks for it, shown
 * in the preview boxes of that device and of the active camera, and queued for web publishing at
 * the camera's live-image interval. While monitoring is on and the camera's schedule says to watch,
 * motion above the camera's sensitivity, after its warm-up and lasting its minimum motion time,
 * records an event: the leading seconds before it, the frames while motion stays above the
 * continuing sensitivity and the trailing seconds after, into
 * <event folder>/yyyy/MM/dd/<yyyy-MM-dd [hh.mm.ssam|pm]-<device id>>.asf with a .jpg of the frame
 * that set it off; the event starts at the whole second its name holds. Record Now records until
 * stopped. The manager's events are raised on the UI thread.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.DirectShow;
using Selrefen.DirectShow.WindowsMedia;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Selrefen.Sounds;

namespace Selrefen.Garrilin
{
	public class CameraManager
	{
		/// <summary>The days an unregistered copy runs in full from its first run.</summary>
		public const int TrialDays = 30;

		private const int AnalysisWidth = 88;
		private const int AnalysisHeight = 72;

		private static ImageCodecInfo _JpegCodec;

		private AsyncInvoker _Invoker = new AsyncInvoker();
		private Hashtable _Sessions = Hashtable.Synchronized(new Hashtable());
		private ArrayList _ActivePreviews = new ArrayList();
		private CameraDevice _ActiveCamera;
		private volatile bool _IsMonitoring = true;
		private bool _ShowPreviewMask;
		private int _Quality;
		private WebManager _WebManager;
		private Bitmap _NoCamera;

		public event EventHandler ActiveCameraChanged;
		public event CameraEventHandler CameraConnection;
		public event CameraMotionEventHandler CameraMotion;
		/// <summary>Raised with the CameraDevice as sender.</summary>
		public event EventHandler ManualRecordingChanged;
		public event EventHandler MonitoringChanged;
		/// <summary>An event started (Complete false) or ended (Complete true).</summary>
		public event EventHandler<CameraEventEventArgs> CameraEventNotification;
		/// <summary>An event being recorded grew; raised about once a second.</summary>
		public event EventHandler<CameraEventEventArgs> CameraMotionNotification;

		public CameraManager()
		{
			_Quality = Preferences.PreferencesMain.VideoQuality;
			_WebManager = new WebManager();
			if(Preferences.PreferencesMain.WebPublishingEnabled && !IsExpired && _WebManager.IsSetupComplete())
				_WebManager.Enabled = true;
		}

		#region Licence

		/// <summary>
		/// True once an unregistered copy is past its trial; a registration key that the key code
		/// accepts and that has not run out keeps it false.
		/// </summary>
		public static bool IsExpired
		{
			get
			{
				string userName, email, key;
				if(RegistrationDialog.GetRegistrationInfo(out userName, out email, out key))
				{
					try
					{
						DateTime expires;
						byte[] keyData;
						FileEncryption.ExtractKey(FileEncryption.RecoverPrivateKey(key, userName, email), out expires, out keyData);
						if(DateTime.Now < expires)
							return false;
					}
					catch(Exception)
					{
					}
				}
				return DateTime.Now >= Preferences.PreferencesMain.FirstRunDate.AddDays(TrialDays);
			}
		}

		#endregion

		#region Properties and events

		public WebManager WebManager
		{
			get { return _WebManager; }
		}

		public event EventHandler TotalDiskUsageChanged
		{
			add { DataManager.TotalDiskUsageChanged += value; }
			remove { DataManager.TotalDiskUsageChanged -= value; }
		}

		public CameraDevice ActiveCamera
		{
			get { return _ActiveCamera; }
			set
			{
				if(value == _ActiveCamera)
					return;
				_ActiveCamera = value;
				ShowActivePreviews();
				if(ActiveCameraChanged != null)
					ActiveCameraChanged(this, EventArgs.Empty);
			}
		}

		public Bitmap NoCamera
		{
			get
			{
				if(_NoCamera == null)
				{
					_NoCamera = new Bitmap(352, 288, PixelFormat.Format24bppRgb);
					using(Graphics g = Graphics.FromImage(_NoCamera))
					using(Font font = new Font("Tahoma", 14f, FontStyle.Bold))
					using(StringFormat format = new StringFormat())
					{
						g.Clear(Color.DimGray);
						format.Alignment = format.LineAlignment = StringAlignment.Center;
						g.DrawString("No Camera", font, Brushes.Gainsboro, new RectangleF(0, 0, 352, 288), format);
					}
				}
				return _NoCamera;
			}
		}

		/// <summary>Shows the active camera's mask over its frames in the active-camera previews.</summary>
		public bool ShowPreviewMask
		{
			set
			{
				_ShowPreviewMask = value;
				ShowActivePreviews();
			}
		}

		public bool IsMonitoring
		{
			get { return _IsMonitoring; }
		}

		public void StartAllMonitoring()
		{
			SetMonitoring(true);
		}

		public void StopAllMonitoring()
		{
			SetMonitoring(false);
		}

		private void SetMonitoring(bool value)
		{
			if(value == _IsMonitoring)
				return;
			_IsMonitoring = value;
			if(MonitoringChanged != null)
				MonitoringChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Previews

		/// <summary>Shows the active camera's frames in the box, whichever camera that is.</summary>
		public void AddPreviewBox(FastImageBox box)
		{
			if(!_ActivePreviews.Contains(box))
				_ActivePreviews.Add(box);
			box.Image = ActiveImage();
		}

		/// <summary>Shows the frames of one device in the box; setup is true for the wizard's previews.</summary>
		public void AddPreviewBox(FastImageBox box, CameraDevice device, bool setup)
		{
			if(device == null)
				return;
			if(!device.Previews.Contains(box))
				device.Previews.Add(box);
			DeviceSession s = Session(device);
			box.Image = (s != null && s.Display != null) ? s.Display : NoCamera;
		}

		public void RemovePreviewBox(FastImageBox box)
		{
			_ActivePreviews.Remove(box);
			foreach(CameraDevice device in ObjectCache.FindAll(typeof(CameraDevice)))
				device.Previews.Remove(box);
			box.Image = NoCamera;
		}

		private Bitmap ActiveImage()
		{
			DeviceSession s = Session(_ActiveCamera);
			if(s == null || s.Display == null)
				return NoCamera;
			if(!_ShowPreviewMask || s.Device.Camera == null)
				return s.Display;
			if(s.MaskedDisplay == null)
			{
				using(Bitmap overlay = s.Device.Camera.BuildMask(s.Display.Width, s.Display.Height, false, SmoothingMode.AntiAlias, Color.FromArgb(128, Color.Red), Color.Transparent, PixelFormat.Format32bppArgb))
				{
					if(overlay == null)
						return s.Display;
					s.MaskedDisplay = new Bitmap(s.Display);
					using(Graphics g = Graphics.FromImage(s.MaskedDisplay))
						g.DrawImage(overlay, 0, 0, overlay.Width, overlay.Height);
				}
			}
			return s.MaskedDisplay;
		}

		private void ShowActivePreviews()
		{
			Bitmap image = ActiveImage();
			foreach(FastImageBox box in _ActivePreviews)
				box.Image = image;
		}

		private delegate void FrameHandler(DeviceSession s, Bitmap frame, double motion, Rectangle area);

		private void ShowFrame(DeviceSession s, Bitmap frame, double motion, Rectangle area)
		{
			s.PreviewPending = false;
			if(!s.Connected)
			{
				frame.Dispose();
				return;
			}
			Bitmap old = s.Display, oldMasked = s.MaskedDisplay;
			s.Display = frame;
			s.MaskedDisplay = null;
			foreach(FastImageBox box in s.Device.Previews)
				box.Image = frame;
			if(s.Device == _ActiveCamera)
				ShowActivePreviews();
			if(old != null)
				old.Dispose();
			if(oldMasked != null)
				oldMasked.Dispose();
			if(CameraMotion != null)
				CameraMotion(this, new CameraMotionEventArgs(s.Device, motion, area));
		}

		#endregion

		#region Devices

		/// <summary>
		/// Finds the capture devices and starts those not running. A new device is assigned to a
		/// camera through the assignment dialog when ask is true (and one set up as a new camera is
		/// taken through the setup wizard), else to a new camera of its own; a device once ignored or
		/// removed is offered again only when ask is true.
		/// </summary>
		public void DiscoverCameras(bool ask)
		{
			foreach(CaptureDevice capture in CaptureDevice.FindDevices())
			{
				CameraDevice device = CameraDevice.FindDevice(capture.DevicePath);
				if(device != null && Session(device) != null)
					continue;
				bool isNew = device == null || device.Camera == null || !device.CanMonitor;
				if(isNew && device != null && !ask)
					continue;
				if(device == null)
				{
					device = new CameraDevice(null, capture.Name, capture.Description, capture.DevicePath, "");
					device.WebCameraType = WebCameraType.Invalid;
				}

				bool setup = false;
				if(isNew)
				{
					CameraInformation camera = null;
					if(ask && CameraAssignmentDialog.Execute(device, out camera) != DialogResult.OK)
						continue;
					if(!ask)
						device.CanMonitor = true;
					if(!device.CanMonitor)
						continue;
					setup = ask && camera == null;
					device.Camera = camera != null ? camera : new CameraInformation(UniqueCameraName(device.Name));
				}
				device.AssignFormats(capture.Formats);
				Connect(device, capture, isNew);
				if(setup)
					SetupCamera(device);
			}
		}

		private static string UniqueCameraName(string name)
		{
			string result = name;
			for(int i = 2; CameraInformation.Find(result) != null; i++)
				result = string.Format("{0} {1}", name, i);
			return result;
		}

		private void Connect(CameraDevice device, CaptureDevice capture, bool isNew)
		{
			DeviceSession s = new DeviceSession(this, device, capture);
			_Sessions[device] = s;
			device.IsConnected = true;
			capture.FrameCaptured += new FrameCapturedHandler(s.OnFrame);
			Start(s);
			if(_ActiveCamera == null)
				ActiveCamera = device;
			if(CameraConnection != null)
				CameraConnection(this, new CameraEventArgs(device, true, isNew));
		}

		private void Start(DeviceSession s)
		{
			s.Started = DateTime.Now;
			s.Width = s.Device.CaptureWidth;
			s.Height = s.Device.CaptureHeight;
			s.Capture.Start(s.Device.CaptureWidth, s.Device.CaptureHeight, Preferences.PreferencesMain.FramesPerSecond);
		}

		private DeviceSession Session(CameraDevice device)
		{
			return device == null ? null : (DeviceSession)_Sessions[device];
		}

		private ArrayList Sessions()
		{
			return new ArrayList(_Sessions.Values);
		}

		/// <summary>Stops the device and ends its recording; no frame of it arrives after this.</summary>
		private void StopSession(DeviceSession s)
		{
			s.Capture.Stop();
			s.Capture.FrameCaptured -= new FrameCapturedHandler(s.OnFrame);
			lock(s)
			{
				s.Connected = false;
				EndRecording(s);
			}
			foreach(FastImageBox box in s.Device.Previews)
				box.Image = NoCamera;
		}

		public void ShutdownCamera(CameraDevice device)
		{
			DeviceSession s = Session(device);
			if(s == null)
				return;
			StopSession(s);
			_Sessions.Remove(device);
			device.IsConnected = false;
			if(_ActiveCamera == device)
			{
				ArrayList others = Sessions();
				ActiveCamera = others.Count > 0 ? ((DeviceSession)others[0]).Device : null;
			}
			ShowActivePreviews();
			if(s.Manual)
				OnManualRecordingChanged(device);
			if(CameraConnection != null)
				CameraConnection(this, new CameraEventArgs(device, false, false));
		}

		/// <summary>Restarts every device, so that a new frame rate takes effect.</summary>
		public void Restart()
		{
			foreach(DeviceSession s in Sessions())
			{
				s.Capture.Stop();
				Start(s);
			}
		}

		/// <summary>Stops every device and finishes the events being recorded; called on exit.</summary>
		public void Shutdown()
		{
			foreach(DeviceSession s in Sessions())
				StopSession(s);
			_Invoker.FlushEvents();
			_WebManager.Close();
		}

		/// <summary>Takes up a camera's changed mask and video size.</summary>
		public void UpdateCameraSettings(CameraDevice device)
		{
			DeviceSession s = Session(device);
			if(s == null)
				return;
			lock(s)
				s.MaskBuilt = false;
			if(device.CaptureWidth != s.Width || device.CaptureHeight != s.Height)
			{
				s.Capture.Stop();
				lock(s)
				{
					EndRecording(s);
					s.Previous = null;
				}
				Start(s);
			}
		}

		/// <summary>The video quality of the preferences applies to the events recorded from now on.</summary>
		public void ProfileChanged()
		{
			_Quality = Preferences.PreferencesMain.VideoQuality;
		}

		/// <summary>Whether the drive of an event folder is there to be written to.</summary>
		public bool ConnectToEventsPath(string path)
		{
			try
			{
				return Directory.Exists(Path.GetPathRoot(Path.GetFullPath(path)));
			}
			catch(Exception)
			{
				return false;
			}
		}

		public void SetupCamera(CameraDevice device)
		{
			SetupPages.CameraSetupForm.ShowDialog(this, device);
		}

		/// <summary>The device's options at a screen point: its video sizes when stream is true.</summary>
		public void ShowCameraOptions(int x, int y, CameraDevice device, bool stream)
		{
			DeviceSession s = Session(device);
			if(s == null)
				return;
			if(!stream)
			{
				s.Capture.ShowProperties(x, y);
				return;
			}
			ContextMenuStrip menu = new ContextMenuStrip();
			foreach(Size size in device.Formats)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(string.Format("{0} x {1}", size.Width, size.Height));
				item.Checked = size.Width == device.CaptureWidth && size.Height == device.CaptureHeight;
				item.Tag = size;
				item.Click += delegate(object sender, EventArgs e)
				{
					Size chosen = (Size)((ToolStripItem)sender).Tag;
					device.CaptureWidth = chosen.Width;
					device.CaptureHeight = chosen.Height;
					UpdateCameraSettings(device);
				};
				menu.Items.Add(item);
			}
			menu.Closed += delegate { menu.BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(new Point(x, y));
		}

		/// <summary>
		/// Adds a web (IP) camera: asks for its address, finds its format by probing it, and assigns
		/// it to a camera.
		/// </summary>
		public void AddWebCamera()
		{
			string address = "";
			if(!InputForm.ShowDialog("Add Web Camera", "Enter the camera's address (IP or IP:port):", ref address) || Utils.IsEmpty(address))
				return;

			WebCameraType type;
			Exception error;
			if(TestWebConnectionDialog.ShowDialog(address, "", "", out type, out error) != DialogResult.OK)
			{
				MessageBox.Show(error != null ? error.Message : string.Format("No supported camera answered at {0}.", address),
					"Add Web Camera", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			int port = 80;
			string ip = address;
			int colon = address.LastIndexOf(':');
			if(colon >= 0)
			{
				ip = address.Substring(0, colon);
				port = Utils.TryParse(address.Substring(colon + 1), 80);
			}
			CameraDevice device = CameraDevice.FindDevice(ip, port);
			if(device == null)
				device = new CameraDevice(null, address, "Web camera", ip, port);
			device.WebCameraType = type;

			CameraInformation camera;
			if(CameraAssignmentDialog.Execute(device, out camera) != DialogResult.OK || !device.CanMonitor)
				return;
			device.Camera = camera != null ? camera : new CameraInformation(UniqueCameraName(device.Name));
		}

		#endregion

		#region Recording

		public bool IsManualRecording(CameraDevice device)
		{
			DeviceSession s = Session(device);
			return s != null && s.Manual;
		}

		/// <summary>Record Now: records the device until ManualStopRecording; refused once expired.</summary>
		public void ManualStartRecording(CameraDevice device)
		{
			DeviceSession s = Session(device);
			if(s != null && !IsExpired)
				s.Manual = true;
			OnManualRecordingChanged(device);
		}

		public void ManualStopRecording(CameraDevice device)
		{
			DeviceSession s = Session(device);
			if(s != null)
				s.Manual = false;
			OnManualRecordingChanged(device);
		}

		private void OnManualRecordingChanged(CameraDevice device)
		{
			if(ManualRecordingChanged != null)
				ManualRecordingChanged(device, EventArgs.Empty);
		}

		/// <summary>Runs on the device's capture thread for each frame.</summary>
		private void ProcessFrame(DeviceSession s, Bitmap frame, DateTime time)
		{
			try
			{
				lock(s)
				{
					CameraInformation camera = s.Device.Camera;
					if(!s.Connected || camera == null)
					{
						frame.Dispose();
						return;
					}
					Rectangle area;
					double motion = MeasureMotion(s, camera, frame, out area);
					StampTime(camera, frame, time);
					Record(s, camera, frame, time, motion, area);

					if(_WebManager.Enabled && camera.PublishingEnabled && (time - s.LastWebFrame).TotalMilliseconds >= camera.LiveImageRefreshTime)
					{
						s.LastWebFrame = time;
						_WebManager.QueueFrame(s.Device, new Bitmap(frame), time);
					}

					if(s.PreviewPending)
					{
						frame.Dispose();
						return;
					}
					s.PreviewPending = true;
					_Invoker.AsyncInvoke(new FrameHandler(ShowFrame), s, frame, motion, area);
				}
			}
			catch(Exception e)
			{
				GlobalExceptionHandler.LogException(string.Format("Camera \"{0}\" could not process a frame.", s.Device.DisplayName), e, false);
			}
		}

		private void Record(DeviceSession s, CameraInformation camera, Bitmap frame, DateTime time, double motion, Rectangle area)
		{
			bool watching = _IsMonitoring && s.Device.CanMonitor && camera.ShouldMonitorNow
				&& time >= s.Started.AddSeconds(camera.WarmUpSeconds);
			double continuing = camera.MotionSensitivity * (camera.ContinuingMotionSensitivity + 1) / 3.0;

			Recording r = s.Recording;
			if(r != null)
			{
				r.Writer.WriteFrame(Encode(frame), time);
				r.End = time;
				if(motion > continuing)
					r.LastMotion = time;
				if(s.Manual)
					r.Manual = true;
				if(r.Manual ? !s.Manual : (!watching || (time - r.LastMotion).TotalSeconds > camera.TrailingSeconds))
					EndRecording(s);
				else if((time - r.LastNotified).TotalSeconds >= 1)
				{
					r.LastNotified = time;
					_Invoker.AsyncInvoke(new RecordingHandler(EventGrowing), r);
				}
				return;
			}

			if(s.Manual)
			{
				byte[] snapshot = Encode(frame);
				s.Lead.Clear();
				s.Lead.Enqueue(new LeadFrame(snapshot, time));
				StartRecording(s, camera, frame, snapshot, Rectangle.Empty, true);
				return;
			}
			if(!watching)
			{
				s.MotionStart = DateTime.MinValue;
				s.Lead.Clear();
				return;
			}

			byte[] jpeg = Encode(frame);
			if(s.MotionStart == DateTime.MinValue)
			{
				if(motion > camera.MotionSensitivity)
				{
					s.MotionStart = time;
					s.Trigger = jpeg;
					s.TriggerArea = area;
				}
			}
			else if(motion <= continuing)
				s.MotionStart = DateTime.MinValue;

			s.Lead.Enqueue(new LeadFrame(jpeg, time));
			DateTime keepFrom = (s.MotionStart == DateTime.MinValue ? time : s.MotionStart).AddSeconds(-camera.LeadingSeconds);
			while(((LeadFrame)s.Lead.Peek()).Time < keepFrom)
				s.Lead.Dequeue();

			if(s.MotionStart != DateTime.MinValue && (time - s.MotionStart).TotalSeconds >= camera.MinimumMotionTime)
				StartRecording(s, camera, frame, s.Trigger, s.TriggerArea, false);
		}

		/// <summary>
		/// The name, less its extension, of the files of an event of a device starting at a time, in the
		/// form DataManager and the web publisher read back.
		/// </summary>
		public static string EventFileName(DateTime start, int deviceID)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd [hh.mm.ss}{1}]-{2}", start, start.Hour < 12 ? "am" : "pm", deviceID);
		}

		private void StartRecording(DeviceSession s, CameraInformation camera, Bitmap frame, byte[] snapshot, Rectangle area, bool manual)
		{
			object[] frames = s.Lead.ToArray();
			s.Lead.Clear();
			s.MotionStart = DateTime.MinValue;

			Recording r = new Recording();
			r.Device = s.Device;
			r.Camera = camera;
			r.Start = ((LeadFrame)frames[0]).Time;
			r.Start = r.Start.AddTicks(-(r.Start.Ticks % TimeSpan.TicksPerSecond));
			r.End = r.LastMotion = r.LastNotified = ((LeadFrame)frames[frames.Length - 1]).Time;
			r.Area = area;
			r.Manual = manual;

			string folder = DataManager.EventPath(r.Start);
			string name = Path.Combine(folder, EventFileName(r.Start, s.Device.PrimaryKey));
			r.Video = name + ".asf";
			r.Image = name + ".jpg";
			// The loader removes day folders that hold no video: create the folder and the video together.
			lock(ObjectCache.GlobalLock)
			{
				Directory.CreateDirectory(folder);
				r.Writer = new AsfWriter(r.Video, frame.Width, frame.Height);
			}
			File.WriteAllBytes(r.Image, snapshot);
			foreach(LeadFrame lead in frames)
				r.Writer.WriteFrame(lead.Jpeg, lead.Time);

			s.Recording = r;
			_Invoker.AsyncInvoke(new RecordingHandler(EventStarted), r);
		}

		private void EndRecording(DeviceSession s)
		{
			Recording r = s.Recording;
			if(r == null)
				return;
			s.Recording = null;
			r.Writer.Close();
			_Invoker.AsyncInvoke(new RecordingHandler(EventEnded), r);
		}

		private delegate void RecordingHandler(Recording r);

		private void EventStarted(Recording r)
		{
			r.Event = new CameraEvent(r.Device, r.Start, r.Start, r.Video, r.Image, r.Area, r.Manual);
			OnCameraEvent(r.Event, false);
			if(!Utils.IsEmpty(r.Camera.SoundFile))
				SoundManager.PlaySound(r.Camera.SoundFile);
			if(!r.Camera.LaunchProgramAfterEvent)
				Launch(r.Camera, r.Event);
		}

		private void EventGrowing(Recording r)
		{
			if(CameraMotionNotification != null)
				CameraMotionNotification(this, new CameraEventEventArgs(r.Event, false));
		}

		private void EventEnded(Recording r)
		{
			// An event whose end equals its start would count as still recording.
			r.Event.EndTime = r.End > r.Start ? r.End : r.Start.AddSeconds(1);
			OnCameraEvent(r.Event, true);
			if(r.Event.IsDeleted)
				return;
			_WebManager.EventCreated(r.Event);
			if(r.Camera.LaunchProgramAfterEvent)
				Launch(r.Camera, r.Event);
		}

		private void OnCameraEvent(CameraEvent evt, bool complete)
		{
			if(CameraEventNotification != null)
				CameraEventNotification(this, new CameraEventEventArgs(evt, complete));
		}

		private static void Launch(CameraInformation camera, CameraEvent evt)
		{
			try
			{
				ProcessStartInfo info = camera.GetProcessStartInfo(evt);
				if(info != null)
					Process.Start(info);
			}
			catch(Exception e)
			{
				GlobalExceptionHandler.LogException(string.Format("The program for camera \"{0}\" could not be started.", camera.Name), e, false);
			}
		}

		#endregion

		#region Frame analysis

		/// <summary>
		/// The share, in percent, of the camera's unmasked area whose brightness changed by more than
		/// its noise threshold since the previous frame, and the bounds of that change.
		/// </summary>
		private static double MeasureMotion(DeviceSession s, CameraInformation camera, Bitmap frame, out Rectangle area)
		{
			byte[] current = Luminance(frame);
			byte[] previous = s.Previous;
			s.Previous = current;
			area = Rectangle.Empty;
			if(previous == null)
				return 0;
			if(!s.MaskBuilt)
			{
				s.Mask = BuildMask(camera);
				s.MaskBuilt = true;
			}

			int counted = 0, changed = 0;
			int left = AnalysisWidth, top = AnalysisHeight, right = -1, bottom = -1;
			for(int y = 0; y < AnalysisHeight; y++)
			{
				for(int x = 0; x < AnalysisWidth; x++)
				{
					int i = y * AnalysisWidth + x;
					if(s.Mask != null && s.Mask[i])
						continue;
					counted++;
					if(Math.Abs(current[i] - previous[i]) <= camera.NoiseThreshold)
						continue;
					changed++;
					left = Math.Min(left, x);
					top = Math.Min(top, y);
					right = Math.Max(right, x);
					bottom = Math.Max(bottom, y);
				}
			}
			if(changed == 0)
				return 0;
			double scaleX = (double)frame.Width / AnalysisWidth, scaleY = (double)frame.Height / AnalysisHeight;
			area = Rectangle.FromLTRB((int)(left * scaleX), (int)(top * scaleY), (int)Math.Ceiling((right + 1) * scaleX), (int)Math.Ceiling((bottom + 1) * scaleY));
			return 100.0 * changed / counted;
		}

		/// <summary>Which analysis pixels the camera's mask covers, or null for no mask.</summary>
		private static bool[] BuildMask(CameraInformation camera)
		{
			using(Bitmap mask = camera.BuildMask(AnalysisWidth, AnalysisHeight, false))
			{
				if(mask == null)
					return null;
				bool[] masked = new bool[AnalysisWidth * AnalysisHeight];
				for(int y = 0; y < AnalysisHeight; y++)
					for(int x = 0; x < AnalysisWidth; x++)
						masked[y * AnalysisWidth + x] = mask.GetPixel(x, y).R < 128;
				return masked;
			}
		}

		private static byte[] Luminance(Bitmap frame)
		{
			using(Bitmap small = new Bitmap(AnalysisWidth, AnalysisHeight, PixelFormat.Format24bppRgb))
			{
				using(Graphics g = Graphics.FromImage(small))
				{
					g.InterpolationMode = InterpolationMode.HighQualityBilinear;
					g.DrawImage(frame, 0, 0, AnalysisWidth, AnalysisHeight);
				}
				BitmapData data = small.LockBits(new Rectangle(0, 0, AnalysisWidth, AnalysisHeight), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				byte[] bytes = new byte[data.Stride * AnalysisHeight];
				Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
				int stride = data.Stride;
				small.UnlockBits(data);

				byte[] luminance = new byte[AnalysisWidth * AnalysisHeight];
				for(int y = 0; y < AnalysisHeight; y++)
				{
					for(int x = 0; x < AnalysisWidth; x++)
					{
						int o = y * stride + x * 3;
						luminance[y * AnalysisWidth + x] = (byte)((bytes[o] * 29 + bytes[o + 1] * 150 + bytes[o + 2] * 77) >> 8);
					}
				}
				return luminance;
			}
		}

		private static void StampTime(CameraInformation camera, Bitmap frame, DateTime time)
		{
			TimestampDisplay where = camera.TimestampDisplay;
			if(where == TimestampDisplay.None || where == TimestampDisplay.WebOnly)
				return;
			string text = time.ToString(camera.TimestampFormat);
			using(Graphics g = Graphics.FromImage(frame))
			using(Font font = new Font("Tahoma", 8.25f, FontStyle.Bold))
			{
				SizeF size = g.MeasureString(text, font);
				bool left = where == TimestampDisplay.TopLeft || where == TimestampDisplay.BottomLeft;
				bool top = where == TimestampDisplay.TopLeft || where == TimestampDisplay.TopRight;
				float x = left ? 4 : frame.Width - size.Width - 4;
				float y = top ? 4 : frame.Height - size.Height - 4;
				g.DrawString(text, font, Brushes.Black, x + 1, y + 1);
				g.DrawString(text, font, Brushes.White, x, y);
			}
		}

		private byte[] Encode(Bitmap frame)
		{
			if(_JpegCodec == null)
			{
				foreach(ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
					if(codec.MimeType == "image/jpeg")
						_JpegCodec = codec;
			}
			using(MemoryStream ms = new MemoryStream())
			using(EncoderParameters parameters = new EncoderParameters(1))
			{
				parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)_Quality);
				frame.Save(ms, _JpegCodec, parameters);
				return ms.ToArray();
			}
		}

		#endregion

		#region Per-device state

		private class DeviceSession
		{
			public CameraManager Manager;
			public CameraDevice Device;
			public CaptureDevice Capture;
			public bool Connected = true;
			public DateTime Started;
			public int Width, Height;
			public byte[] Previous;
			public bool[] Mask;
			public bool MaskBuilt;
			public Queue Lead = new Queue();
			public DateTime MotionStart = DateTime.MinValue;
			public byte[] Trigger;
			public Rectangle TriggerArea;
			public Recording Recording;
			public volatile bool Manual;
			public DateTime LastWebFrame = DateTime.MinValue;
			public volatile bool PreviewPending;
			public Bitmap Display, MaskedDisplay;

			public DeviceSession(CameraManager manager, CameraDevice device, CaptureDevice capture)
			{
				Manager = manager;
				Device = device;
				Capture = capture;
			}

			public void OnFrame(CaptureDevice capture, Bitmap frame, DateTime frameTime)
			{
				Manager.ProcessFrame(this, frame, frameTime);
			}
		}

		private class LeadFrame
		{
			public byte[] Jpeg;
			public DateTime Time;

			public LeadFrame(byte[] jpeg, DateTime time)
			{
				Jpeg = jpeg;
				Time = time;
			}
		}

		private class Recording
		{
			public CameraDevice Device;
			public CameraInformation Camera;
			public AsfWriter Writer;
			public string Video, Image;
			public DateTime Start, End, LastMotion, LastNotified;
			public Rectangle Area;
			public bool Manual;
			public CameraEvent Event;
		}

		#endregion
	}
}
