using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Selrefen.DirectShow;
using Selrefen.DirectShow.WindowsMedia;
using Selrefen.Garrilin;
using Selrefen.ObjectData;
using Xunit;

namespace Garrilin.Tests
{
	public class CameraTests
	{
		[Serializable]
		public class Recorded
		{
			public DateTime Start, End;
			public string Video, Image;
			public int Device;
			public bool Manual;
		}

		// The program's data store, preferences and CameraManager on the stand-in capture device, joined
		// as Startup joins them, in an AppDomain of their own (ObjectCache and the device are static).
		public class CameraRun : MarshalByRefObject
		{
			DataManager _Data;
			CameraManager _Manager;
			ArrayList _Recorded = new ArrayList();
			int _Started, _Frames;
			double _MaxMotion;

			public void Start(string basePath)
			{
				Startup.BasePath = basePath;
				_Data = new DataManager();
				_Data.Initialize(basePath);
				Preferences.Load().FramesPerSecond = 10;
				CameraEvent.EventBasePath = Path.Combine(basePath, "Events");
				_Manager = new CameraManager();
				_Manager.CameraEventNotification += delegate(object sender, CameraEventEventArgs e)
				{
					if (!e.Complete)
					{
						_Started++;
						return;
					}
					Recorded r = new Recorded();
					r.Start = e.CameraEvent.StartTime;
					r.End = e.CameraEvent.EndTime;
					r.Video = e.CameraEvent.VideoFileName;
					r.Image = e.CameraEvent.ImageFileName;
					r.Device = e.CameraEvent.Camera.PrimaryKey;
					r.Manual = e.CameraEvent.ManualRecord;
					_Recorded.Add(r);
				};
				_Manager.CameraMotion += delegate(object sender, CameraMotionEventArgs e)
				{
					_Frames++;
					_MaxMotion = Math.Max(_MaxMotion, e.Motion);
				};
				_Manager.DiscoverCameras(false);
				CameraInformation camera = _Manager.ActiveCamera.Camera;
				camera.WarmUpSeconds = 0;
				camera.LeadingSeconds = 1;
				camera.TrailingSeconds = 1;
				camera.MotionSensitivity = 2;
			}

			public void Stop()
			{
				CaptureDevice.Motion = false;
				if (_Manager != null)
					_Manager.Shutdown();
				if (_Data != null)
					_Data.Shutdown();
			}

			public bool Motion
			{
				set { CaptureDevice.Motion = value; }
			}

			// Masks the band the stand-in's block moves in, as the wizard's mask page does.
			public void MaskMovingBand()
			{
				CameraDevice device = _Manager.ActiveCamera;
				new CameraMask(device.Camera, CameraMaskStyle.Rectangle, new Rectangle(0, 80, device.Camera.MaskWidth, 128));
				_Manager.UpdateCameraSettings(device);
			}

			public void ScheduleExcludingNow()
			{
				MonitorSchedule schedule = MonitorSchedule.New();
				schedule.Elements.Add(DateTime.Now.AddDays(3).DayOfWeek, TimeSpan.Zero, TimeSpan.Zero);
				_Manager.ActiveCamera.Camera.Schedule = schedule;
			}

			public bool RecordNow
			{
				set
				{
					if (value)
						_Manager.ManualStartRecording(_Manager.ActiveCamera);
					else
						_Manager.ManualStopRecording(_Manager.ActiveCamera);
				}
			}

			public void Pump(int milliseconds)
			{
				ControlPaintTests.Pump(milliseconds);
			}

			public Recorded[] WaitForEvents(int count, int seconds)
			{
				SocketTests.WaitUntil(() => _Recorded.Count >= count, seconds);
				return (Recorded[])_Recorded.ToArray(typeof(Recorded));
			}

			public int EventsStarted { get { return _Started; } }
			public int FramesShown { get { return _Frames; } }
			public double MaxMotion { get { return _MaxMotion; } }
		}

		// Starts the cameras with their data in a new folder and stops them however the body ends.
		static void Run(Action<CameraRun, string> body)
		{
			string basePath = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			AppDomain domain = AppDomain.CreateDomain("Cameras " + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
			CameraRun run = (CameraRun)domain.CreateInstanceAndUnwrap(typeof(CameraRun).Assembly.FullName, typeof(CameraRun).FullName);
			try
			{
				run.Start(basePath);
				body(run, basePath);
			}
			finally
			{
				run.Stop();
			}
		}

		static void AssertNear(DateTime expected, DateTime actual, double before, double after)
		{
			Assert.InRange(actual, expected.AddSeconds(-before), expected.AddSeconds(after));
		}

		[Fact]
		public void MotionRecordsAnEventWithItsLeadingAndTrailingSecondsAndItsFiles()
		{
			Run((run, basePath) =>
			{
				run.Pump(1500);
				DateTime on = DateTime.Now;
				run.Motion = true;
				run.Pump(1500);
				DateTime off = DateTime.Now;
				run.Motion = false;
				Recorded[] events = run.WaitForEvents(1, 5);

				Assert.Single(events);
				Recorded e = events[0];
				Assert.False(e.Manual);
				AssertNear(on.AddSeconds(-1), e.Start, 1.2, 0.5);
				AssertNear(off.AddSeconds(1), e.End, 0.2, 0.6);

				string folder = Path.Combine(basePath, "Events", e.Start.ToString("yyyy"), e.Start.ToString("MM"), e.Start.ToString("dd"));
				Assert.Equal(Path.Combine(folder, Path.GetFileNameWithoutExtension(e.Video) + ".asf"), e.Video);
				Assert.Equal(Path.ChangeExtension(e.Video, ".jpg"), e.Image);
				int device;
				Assert.Equal(e.Start, DataManager.TimeForEventFile(e.Video, out device));
				Assert.Equal(e.Device, device);

				using (Image snapshot = Image.FromFile(e.Image))
					Assert.Equal(new Size(352, 288), snapshot.Size);
				AsfFileInfo video = new AsfFileInfo(e.Video);
				Assert.Equal(352, video.Width);
				Assert.InRange(video.Duration.TotalSeconds, (e.End - e.Start).TotalSeconds - 1.2, (e.End - e.Start).TotalSeconds + 0.01);
			});
		}

		[Fact]
		public void RecordNowRecordsWithoutMotionUntilStopped()
		{
			Run((run, basePath) =>
			{
				run.Pump(500);
				DateTime on = DateTime.Now;
				run.RecordNow = true;
				run.Pump(1500);
				DateTime off = DateTime.Now;
				run.RecordNow = false;
				Recorded[] events = run.WaitForEvents(1, 3);

				Assert.Single(events);
				Assert.True(events[0].Manual);
				AssertNear(on, events[0].Start, 1, 0.5);
				AssertNear(off, events[0].End, 0.3, 0.5);
				Assert.True(File.Exists(events[0].Video));
			});
		}

		[Fact]
		public void MotionInsideTheMaskIsIgnored()
		{
			Run((run, basePath) =>
			{
				run.MaskMovingBand();
				run.Motion = true;
				run.Pump(2500);
				run.Motion = false;
				run.Pump(500);

				Assert.True(run.FramesShown > 10, "the camera showed no frames");
				Assert.Equal(0, run.MaxMotion);
				Assert.Equal(0, run.EventsStarted);
			});
		}

		[Fact]
		public void CameraWhoseScheduleExcludesNowRecordsNothing()
		{
			Run((run, basePath) =>
			{
				run.ScheduleExcludingNow();
				run.Motion = true;
				run.Pump(2500);
				run.Motion = false;
				run.Pump(500);

				Assert.True(run.MaxMotion > 2, "the camera saw no motion");
				Assert.Equal(0, run.EventsStarted);
				Assert.Empty(Directory.GetFiles(basePath, "*.asf", SearchOption.AllDirectories));
			});
		}
	}
}
