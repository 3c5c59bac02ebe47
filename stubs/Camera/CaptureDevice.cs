/*
 * Stand-in for the DirectShow video capture devices (webcams) that CameraManager watches: these
 * machines have no camera. Each stand-in device paints a test pattern at the size and frame rate it
 * is started with, on its own thread, and hands every frame (a new Bitmap the handler owns) to its
 * FrameCaptured handler. The pattern is a still background with a block in its middle band; while
 * motion is on the block moves across the band, bouncing at the edges. Motion is on while the
 * static Motion property is true, or while the file named by the environment variable
 * GARRILIN_CAMERA_MOTION_FILE exists. GARRILIN_CAMERAS sets how many devices there are (default 1).
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Selrefen.DirectShow
{
	public delegate void FrameCapturedHandler(CaptureDevice device, Bitmap frame, DateTime frameTime);

	public class CaptureDevice
	{
		public static bool Motion;

		private static CaptureDevice[] _Devices;

		private string _DevicePath, _Name;
		private Thread _Thread;
		private volatile bool _Running;
		private int _Width, _Height, _Interval;
		private int _BlockX, _Step;

		public event FrameCapturedHandler FrameCaptured;

		private CaptureDevice(int index)
		{
			_DevicePath = string.Format(@"@device:pnp:\\?\stand-in#camera#{0}", index);
			_Name = index == 0 ? "Test Camera" : string.Format("Test Camera {0}", index + 1);
		}

		/// <summary>The capture devices present, the same objects on every call.</summary>
		public static CaptureDevice[] FindDevices()
		{
			if(_Devices == null)
			{
				int count;
				if(!int.TryParse(Environment.GetEnvironmentVariable("GARRILIN_CAMERAS"), out count))
					count = 1;
				CaptureDevice[] devices = new CaptureDevice[Math.Max(0, count)];
				for(int i = 0; i < devices.Length; i++)
					devices[i] = new CaptureDevice(i);
				_Devices = devices;
			}
			return _Devices;
		}

		public static bool IsMotionOn
		{
			get
			{
				string file = Environment.GetEnvironmentVariable("GARRILIN_CAMERA_MOTION_FILE");
				return Motion || (!string.IsNullOrEmpty(file) && File.Exists(file));
			}
		}

		public string DevicePath { get { return _DevicePath; } }
		public string Name { get { return _Name; } }
		public string Description { get { return "Stand-in video capture device"; } }

		public ICollection Formats
		{
			get { return new Size[] { new Size(352, 288), new Size(320, 240), new Size(640, 480) }; }
		}

		public void Start(int width, int height, int framesPerSecond)
		{
			Stop();
			_Width = Math.Max(16, width);
			_Height = Math.Max(16, height);
			_Interval = 1000 / Math.Max(1, framesPerSecond);
			_Step = Math.Max(1, _Width / 10);
			_Running = true;
			_Thread = new Thread(new ThreadStart(Run));
			_Thread.Name = _Name;
			_Thread.IsBackground = true;
			_Thread.Start();
		}

		/// <summary>Stops the device; no frame is delivered after this returns.</summary>
		public void Stop()
		{
			Thread thread = _Thread;
			_Running = false;
			_Thread = null;
			if(thread != null && thread != Thread.CurrentThread)
				thread.Join();
		}

		/// <summary>The device's own options: a menu that switches the test pattern's motion.</summary>
		public void ShowProperties(int x, int y)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			ToolStripMenuItem item = new ToolStripMenuItem("Motion");
			item.Checked = Motion;
			item.Click += delegate { Motion = !Motion; };
			menu.Items.Add(item);
			menu.Closed += delegate { menu.BeginInvoke(new MethodInvoker(menu.Dispose)); };
			menu.Show(new Point(x, y));
		}

		private void Run()
		{
			DateTime next = DateTime.Now;
			while(_Running)
			{
				DateTime now = DateTime.Now;
				if(now < next)
				{
					Thread.Sleep(next - now);
					continue;
				}
				next = next.AddMilliseconds(_Interval);
				if(next < now)
					next = now.AddMilliseconds(_Interval);

				Bitmap frame = Paint();
				FrameCapturedHandler handler = FrameCaptured;
				if(handler != null && _Running)
					handler(this, frame, now);
				else
					frame.Dispose();
			}
		}

		private Bitmap Paint()
		{
			int block = _Height / 3;
			if(IsMotionOn)
			{
				_BlockX += _Step;
				if(_BlockX + block > _Width || _BlockX < 0)
				{
					_Step = -_Step;
					_BlockX += 2 * _Step;
				}
			}
			Bitmap frame = new Bitmap(_Width, _Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			using(Graphics g = Graphics.FromImage(frame))
			{
				g.Clear(Color.SteelBlue);
				using(Brush band = new SolidBrush(Color.DarkSlateGray))
					g.FillRectangle(band, 0, block, _Width, block);
				g.FillRectangle(Brushes.Gold, _BlockX, block, block, block);
			}
			return frame;
		}
	}
}
