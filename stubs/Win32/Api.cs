/*
 * Stand-in for the Windows API (user32, gdi32, kernel32) under Mono, where P/Invoke into those libraries fails.
 * Each function the code calls keeps the caller's signature and does the nearest work through .NET and Mono:
 * painting and text through System.Drawing, windows through WinForms and Mono's own window layer (XplatUI),
 * hotkeys through the X server (libX11), named events through wait handles, file searches through System.IO and
 * processes through System.Diagnostics.
 * Under Mono, Graphics.GetHdc, Font.ToHfont and Bitmap.GetHbitmap hand out libgdiplus objects: Graphics.FromHdc
 * follows such a device context, and font and bitmap handles are read and freed through libgdiplus itself.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Win32
{
	public class Api
	{
		private Api()
		{
		}

		#region Mono

		[DllImport("gdiplus.dll")]
		static extern int GdipDisposeImage(IntPtr image);

		[DllImport("gdiplus.dll")]
		static extern int GdipGetFamily(IntPtr font, out IntPtr family);

		[DllImport("gdiplus.dll", CharSet = CharSet.Unicode)]
		static extern int GdipGetFamilyName(IntPtr family, StringBuilder name, int language);

		[DllImport("gdiplus.dll")]
		static extern int GdipDeleteFontFamily(IntPtr family);

		[DllImport("gdiplus.dll")]
		static extern int GdipGetFontSize(IntPtr font, out float size);

		[DllImport("gdiplus.dll")]
		static extern int GdipGetFontStyle(IntPtr font, out FontStyle style);

		[DllImport("gdiplus.dll")]
		static extern int GdipGetFontUnit(IntPtr font, out GraphicsUnit unit);

		static readonly Type _Platform = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");

		/// <summary>
		/// Calls the method of Mono's window layer that does the work of a user32 function.
		/// </summary>
		static object Platform(string name, params object[] args)
		{
			foreach (MethodInfo method in _Platform.GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
			{
				if (method.Name == name && method.GetParameters().Length == args.Length)
					return method.Invoke(null, args);
			}
			throw new MissingMethodException(_Platform.FullName, name);
		}

		/// <summary>
		/// A new Font like the one whose libgdiplus object a font handle is.
		/// </summary>
		static Font FontFromHandle(IntPtr hfont)
		{
			IntPtr family;
			StringBuilder name = new StringBuilder(32);
			float size;
			FontStyle style;
			GraphicsUnit unit;

			GdipGetFamily(hfont, out family);
			GdipGetFamilyName(family, name, 0);
			GdipDeleteFontFamily(family);
			GdipGetFontSize(hfont, out size);
			GdipGetFontStyle(hfont, out style);
			GdipGetFontUnit(hfont, out unit);
			return new Font(name.ToString(), size, style, unit);
		}

		#endregion Mono
		#region Device Contexts

		/// <summary>
		/// What a device context handle stands for. BeginPaint and CreateCompatibleDC hand out the handle of a Graphics
		/// on a bitmap of their own, the kind of handle that Graphics.FromHdc follows under Mono at any depth; EndPaint
		/// puts the painted bitmap on the window. A handle from a caller's Graphics.GetHdc only keeps its state here.
		/// </summary>
		class DeviceContext
		{
			public Graphics Graphics;
			public Bitmap Surface;
			public PaintEventArgs Paint;
			public System.Windows.Forms.Message PaintMessage;
			public IntPtr SelectedFont;
			public IntPtr SelectedBitmap;
			public Color TextColor = Color.Black;
			public Color BkColor = Color.White;
			public BkMode BkMode = BkMode.Opaque;
			public StretchMode StretchMode = StretchMode.COLORONCOLOR;
		}

		static Hashtable _Contexts = new Hashtable();
		static Hashtable _Bitmaps = new Hashtable();

		static DeviceContext Context(IntPtr hdc)
		{
			lock (_Contexts)
			{
				DeviceContext dc = (DeviceContext)_Contexts[hdc];
				if (dc == null)
					_Contexts[hdc] = dc = new DeviceContext();
				return dc;
			}
		}

		static IntPtr Open(DeviceContext dc, Size size)
		{
			dc.Surface = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
			dc.Graphics = Graphics.FromImage(dc.Surface);
			IntPtr hdc = dc.Graphics.GetHdc();
			lock (_Contexts)
				_Contexts[hdc] = dc;
			return hdc;
		}

		static DeviceContext Close(IntPtr hdc)
		{
			DeviceContext dc;
			lock (_Contexts)
			{
				dc = (DeviceContext)_Contexts[hdc];
				_Contexts.Remove(hdc);
			}
			dc.Graphics.ReleaseHdc(hdc);
			dc.Graphics.Dispose();
			return dc;
		}

		public static IntPtr BeginPaint(IntPtr hwnd, out PAINTSTRUCT ps)
		{
			object[] args = { System.Windows.Forms.Message.Create(hwnd, (int)Message.WM_PAINT, IntPtr.Zero, IntPtr.Zero), hwnd, true };
			DeviceContext dc = new DeviceContext();
			dc.Paint = (PaintEventArgs)Platform("PaintEventStart", args);
			dc.PaintMessage = (System.Windows.Forms.Message)args[0];

			ps = new PAINTSTRUCT();
			ps.hdc = Open(dc, Control.FromHandle(hwnd).ClientSize);
			ps.rcPaint = new RECT(dc.Paint.ClipRectangle);
			return ps.hdc;
		}

		public static bool EndPaint(IntPtr hwnd, ref PAINTSTRUCT ps)
		{
			DeviceContext dc = Close(ps.hdc);
			dc.Paint.Graphics.DrawImageUnscaled(dc.Surface, 0, 0);
			dc.Surface.Dispose();
			Platform("PaintEventEnd", dc.PaintMessage, hwnd, true, dc.Paint);
			return true;
		}

		/// <summary>
		/// A memory context: it draws on a bitmap the size of the given context (of the screen for any other).
		/// </summary>
		public static IntPtr CreateCompatibleDC(IntPtr hdc)
		{
			DeviceContext source;
			lock (_Contexts)
				source = (DeviceContext)_Contexts[hdc];
			return Open(new DeviceContext(), source != null && source.Surface != null ? source.Surface.Size : Screen.PrimaryScreen.Bounds.Size);
		}

		public static bool DeleteDC(IntPtr hdc)
		{
			Close(hdc).Surface.Dispose();
			return true;
		}

		/// <summary>
		/// Selects a bitmap into a memory context, which goes on drawing on its own surface, and a font into any other
		/// context. Returns the object selected before.
		/// </summary>
		public static IntPtr SelectObject(IntPtr hdc, IntPtr obj)
		{
			DeviceContext dc = Context(hdc);
			IntPtr old;

			if (dc.Surface != null && dc.Paint == null)
			{
				old = dc.SelectedBitmap;
				dc.SelectedBitmap = obj;
				if (obj != IntPtr.Zero)
					lock (_Bitmaps)
						_Bitmaps[obj] = obj;
			}
			else
			{
				old = dc.SelectedFont;
				dc.SelectedFont = obj;
			}
			return old;
		}

		/// <summary>
		/// Frees a bitmap handle that was selected into a memory context (Bitmap.GetHbitmap makes a libgdiplus copy).
		/// Font and icon handles are the objects of their Font and Icon under Mono and stay theirs.
		/// </summary>
		public static bool DeleteObject(IntPtr obj)
		{
			lock (_Bitmaps)
			{
				if (!_Bitmaps.ContainsKey(obj))
					return true;
				_Bitmaps.Remove(obj);
			}
			return GdipDisposeImage(obj) == 0;
		}

		public static bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, BitBltOperation rop)
		{
			DeviceContext source;
			lock (_Contexts)
				source = (DeviceContext)_Contexts[hdcSrc];
			if (source == null || source.Surface == null)
				return false;

			using (Graphics g = Graphics.FromHdc(hdcDest))
			{
				g.DrawImage(source.Surface, new Rectangle(x, y, width, height), xSrc, ySrc, width, height, GraphicsUnit.Pixel);
			}
			return true;
		}

		#endregion Device Contexts
		#region Text

		public static BkMode SetBkMode(IntPtr hdc, BkMode mode)
		{
			DeviceContext dc = Context(hdc);
			BkMode old = dc.BkMode;
			dc.BkMode = mode;
			return old;
		}

		public static int SetBkColor(IntPtr hdc, int color)
		{
			DeviceContext dc = Context(hdc);
			int old = ColorTranslator.ToWin32(dc.BkColor);
			dc.BkColor = ColorTranslator.FromWin32(color);
			return old;
		}

		public static int SetTextColor(IntPtr hdc, int color)
		{
			DeviceContext dc = Context(hdc);
			int old = ColorTranslator.ToWin32(dc.TextColor);
			dc.TextColor = ColorTranslator.FromWin32(color);
			return old;
		}

		/// <summary>
		/// Draws or measures (DT_CALCRECT) text in the selected font and colors; the DT_ flags are those of TextRenderer.
		/// Returns the height of the text.
		/// </summary>
		public static int DrawText(IntPtr hdc, string text, int count, ref RECT rect, DrawTextFlags format)
		{
			DeviceContext dc = Context(hdc);
			if (count >= 0 && count < text.Length)
				text = text.Substring(0, count);

			Font selected = dc.SelectedFont == IntPtr.Zero ? null : FontFromHandle(dc.SelectedFont);
			try
			{
				Font font = selected != null ? selected : Control.DefaultFont;
				TextFormatFlags flags = (TextFormatFlags)(format & ~DrawTextFlags.DT_CALCRECT) | TextFormatFlags.NoPadding;
				Rectangle bounds = (Rectangle)rect;

				using (Graphics g = Graphics.FromHdc(hdc))
				{
					Size size = TextRenderer.MeasureText(g, text, font, bounds.Size, flags);
					if ((format & DrawTextFlags.DT_CALCRECT) != 0)
					{
						rect.right = rect.left + size.Width;
						rect.bottom = rect.top + size.Height;
						return size.Height;
					}

					if (dc.BkMode == BkMode.Opaque)
					{
						// the background goes behind the text only
						Point at = bounds.Location;
						if ((format & DrawTextFlags.DT_CENTER) != 0)
							at.X += (bounds.Width - size.Width) / 2;
						else if ((format & DrawTextFlags.DT_RIGHT) != 0)
							at.X = bounds.Right - size.Width;
						if ((format & DrawTextFlags.DT_SINGLELINE) != 0 && (format & DrawTextFlags.DT_VCENTER) != 0)
							at.Y += (bounds.Height - size.Height) / 2;
						else if ((format & DrawTextFlags.DT_SINGLELINE) != 0 && (format & DrawTextFlags.DT_BOTTOM) != 0)
							at.Y = bounds.Bottom - size.Height;
						using (Brush back = new SolidBrush(dc.BkColor))
							g.FillRectangle(back, Rectangle.Intersect(bounds, new Rectangle(at, size)));
					}
					TextRenderer.DrawText(g, text, font, bounds, dc.TextColor, flags);
					return size.Height;
				}
			}
			finally
			{
				if (selected != null)
					selected.Dispose();
			}
		}

		#endregion Text
		#region Images

		public static StretchMode SetStretchBltMode(IntPtr hdc, StretchMode mode)
		{
			DeviceContext dc = Context(hdc);
			StretchMode old = dc.StretchMode;
			dc.StretchMode = mode;
			return old;
		}

		/// <summary>
		/// Draws an uncompressed 24 or 32 bit DIB (bitmap info header at info, pixels at bits) stretched into the
		/// destination rectangle. Returns the number of scan lines, 0 when the DIB is of another kind.
		/// </summary>
		public static int StretchDIBits(IntPtr hdc, int xDest, int yDest, int widthDest, int heightDest,
			int xSrc, int ySrc, int widthSrc, int heightSrc, IntPtr bits, IntPtr info, StretchUsage usage, BitBltOperation rop)
		{
			int width = Marshal.ReadInt32(info, 4);
			int height = Marshal.ReadInt32(info, 8);
			int bitCount = Marshal.ReadInt16(info, 14);
			int rows = Math.Abs(height);
			int stride = (width * bitCount + 31) / 32 * 4;

			if (bitCount != 24 && bitCount != 32)
				return 0;

			// copied row by row into a 32 bit bitmap, top row first: libgdiplus reads 24 bit pixels in place as 32 bit ones,
			// and a DIB with a positive height is stored bottom-up, its ySrc counted from the bottom
			byte[] row = new byte[stride];
			byte[] pixels = new byte[width * 4];
			using (Bitmap frame = new Bitmap(width, rows, PixelFormat.Format32bppRgb))
			{
				BitmapData data = frame.LockBits(new Rectangle(0, 0, width, rows), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
				for (int y = 0; y < rows; y++)
				{
					Marshal.Copy(new IntPtr(bits.ToInt64() + (long)(height > 0 ? rows - 1 - y : y) * stride), row, 0, stride);
					for (int x = 0; x < width; x++)
						Array.Copy(row, x * bitCount / 8, pixels, x * 4, 3);
					Marshal.Copy(pixels, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), pixels.Length);
				}
				frame.UnlockBits(data);
				if (height > 0)
					ySrc = rows - ySrc - heightSrc;

				using (Graphics g = Graphics.FromHdc(hdc))
				{
					g.InterpolationMode = InterpolationMode.NearestNeighbor;
					g.DrawImage(frame, new Rectangle(xDest, yDest, widthDest, heightDest), xSrc, ySrc, widthSrc, heightSrc, GraphicsUnit.Pixel);
				}
			}
			return rows;
		}

		public static IntPtr LoadIcon(IntPtr hInstance, LoadIconValues icon)
		{
			switch (icon)
			{
				case LoadIconValues.IDI_ASTERISK:
					return SystemIcons.Asterisk.Handle;
				case LoadIconValues.IDI_ERROR:
					return SystemIcons.Error.Handle;
				case LoadIconValues.IDI_EXCLAMATION:
					return SystemIcons.Exclamation.Handle;
				case LoadIconValues.IDI_QUESTION:
					return SystemIcons.Question.Handle;
				case LoadIconValues.IDI_WINLOGO:
					return SystemIcons.WinLogo.Handle;
				default:
					return SystemIcons.Application.Handle;
			}
		}

		#endregion Images
		#region Windows

		const int WM_TIMER = 0x0113;
		const int WM_HOTKEY = 0x0312;

		static Hashtable _Timers = new Hashtable();

		/// <summary>
		/// Sends WM_TIMER with the timer's id to the window every interval until KillTimer.
		/// </summary>
		public static int SetTimer(IntPtr hwnd, int id, int interval, IntPtr timerProc)
		{
			KillTimer(hwnd, id);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = interval;
			timer.Tick += delegate
			{
				Platform("SendMessage", hwnd, WM_TIMER, new IntPtr(id), timerProc);
			};
			_Timers[hwnd + "/" + id] = timer;
			timer.Start();
			return id;
		}

		public static bool KillTimer(IntPtr hwnd, int id)
		{
			System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)_Timers[hwnd + "/" + id];
			if (timer == null)
				return false;
			_Timers.Remove(hwnd + "/" + id);
			timer.Dispose();
			return true;
		}

		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		static extern IntPtr XDefaultRootWindow(IntPtr display);

		[DllImport("libX11.so.6")]
		static extern int XKeysymToKeycode(IntPtr display, IntPtr keysym);

		[DllImport("libX11.so.6")]
		static extern int XGrabKey(IntPtr display, int keycode, uint modifiers, IntPtr window, bool ownerEvents, int pointerMode, int keyboardMode);

		[DllImport("libX11.so.6")]
		static extern int XUngrabKey(IntPtr display, int keycode, uint modifiers, IntPtr window);

		[DllImport("libX11.so.6")]
		static extern int XSync(IntPtr display, bool discard);

		[DllImport("libX11.so.6")]
		static extern int XPending(IntPtr display);

		[DllImport("libX11.so.6")]
		static extern int XNextEvent(IntPtr display, IntPtr e);

		/// <summary>
		/// The fields of an X key event that a hotkey reads.
		/// </summary>
		struct XKeyEvent
		{
			public int Type;
			public IntPtr Serial;
			public int SendEvent;
			public IntPtr Display, Window, Root, Subwindow, Time;
			public int X, Y, XRoot, YRoot;
			public uint State;
			public uint KeyCode;
		}

		const int KeyPress = 2;
		// X's modifier masks: Shift, Control, Mod1 (Alt), Mod4 (Super, the Windows key); Caps Lock and Num Lock.
		const uint ShiftMask = 1, LockMask = 2, ControlMask = 4, Mod1Mask = 8, Mod2Mask = 16, Mod4Mask = 64;

		/// <summary>
		/// A hotkey of the whole desktop: grabbed from the X server on the display's root window, with Caps Lock and
		/// Num Lock either way, so that whatever window has the keyboard its press posts WM_HOTKEY to the window that
		/// registered it.
		/// </summary>
		class HotKey
		{
			public IntPtr Window;
			public int Id;
			public HotKeyModifiers Modifiers;
			public int Key;
			public int KeyCode;
			public uint State;

			public void Grab(bool grab)
			{
				foreach (uint locks in new uint[] { 0, LockMask, Mod2Mask, LockMask | Mod2Mask })
				{
					if (grab)
						XGrabKey(_Display, KeyCode, State | locks, XDefaultRootWindow(_Display), false, 1, 1);
					else
						XUngrabKey(_Display, KeyCode, State | locks, XDefaultRootWindow(_Display));
				}
				XSync(_Display, false);
			}
		}

		static Hashtable _HotKeys = new Hashtable();
		static IntPtr _Display;
		static IntPtr _Event = Marshal.AllocHGlobal(24 * 8);
		static System.Windows.Forms.Timer _HotKeyTimer;

		/// <summary>
		/// Reads the presses of the grabbed keys from this program's own connection to the X server.
		/// </summary>
		static void ReadHotKeys(object sender, EventArgs e)
		{
			while (XPending(_Display) > 0)
			{
				XNextEvent(_Display, _Event);
				XKeyEvent key = (XKeyEvent)Marshal.PtrToStructure(_Event, typeof(XKeyEvent));
				if (key.Type != KeyPress)
					continue;
				foreach (HotKey hotKey in _HotKeys.Values)
				{
					if (hotKey.KeyCode == key.KeyCode && hotKey.State == (key.State & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)))
						PostMessage(hotKey.Window, WM_HOTKEY, hotKey.Id, hotKey.Key << 16 | (int)hotKey.Modifiers);
				}
			}
		}

		public static bool RegisterHotKey(IntPtr hwnd, int id, HotKeyModifiers modifiers, int virtualKey)
		{
			UnregisterHotKey(hwnd, id);
			if (_Display == IntPtr.Zero)
			{
				_Display = XOpenDisplay(IntPtr.Zero);
				_HotKeyTimer = new System.Windows.Forms.Timer();
				_HotKeyTimer.Interval = 50;
				_HotKeyTimer.Tick += new EventHandler(ReadHotKeys);
				_HotKeyTimer.Start();
			}
			HotKey hotKey = new HotKey();
			hotKey.Window = hwnd;
			hotKey.Id = id;
			hotKey.Modifiers = modifiers;
			hotKey.Key = virtualKey;
			// The keysyms of letters and digits are their lower-case characters.
			hotKey.KeyCode = XKeysymToKeycode(_Display, new IntPtr(char.ToLower((char)virtualKey)));
			if ((modifiers & HotKeyModifiers.MOD_SHIFT) != 0)
				hotKey.State |= ShiftMask;
			if ((modifiers & HotKeyModifiers.MOD_CONTROL) != 0)
				hotKey.State |= ControlMask;
			if ((modifiers & HotKeyModifiers.MOD_ALT) != 0)
				hotKey.State |= Mod1Mask;
			if ((modifiers & HotKeyModifiers.MOD_WIN) != 0)
				hotKey.State |= Mod4Mask;
			hotKey.Grab(true);
			_HotKeys[hwnd + "/" + id] = hotKey;
			return true;
		}

		public static bool UnregisterHotKey(IntPtr hwnd, int id)
		{
			HotKey hotKey = (HotKey)_HotKeys[hwnd + "/" + id];
			if (hotKey == null)
				return false;
			_HotKeys.Remove(hwnd + "/" + id);
			hotKey.Grab(false);
			return true;
		}

		public static bool PostMessage(IntPtr hwnd, int msg, int wParam, int lParam)
		{
			return (bool)Platform("PostMessage", hwnd, msg, new IntPtr(wParam), new IntPtr(lParam));
		}

		public static bool DestroyWindow(IntPtr hwnd)
		{
			Platform("DestroyWindow", hwnd);
			return true;
		}

		public static IntPtr GetFocus()
		{
			return (IntPtr)Platform("GetFocus");
		}

		public static IntPtr GetForegroundWindow()
		{
			Form form = Form.ActiveForm;
			return form == null ? IntPtr.Zero : form.Handle;
		}

		public static bool SetForegroundWindow(IntPtr hwnd)
		{
			Form form = Control.FromHandle(hwnd) as Form;
			if (form == null)
				return false;
			form.Activate();
			return true;
		}

		public static bool GetWindowRect(IntPtr hwnd, ref RECT rect)
		{
			Control window = Control.FromHandle(hwnd);
			if (window == null)
				return false;
			rect = new RECT(window.Parent == null ? window.Bounds : window.Parent.RectangleToScreen(window.Bounds));
			return true;
		}

		/// <summary>
		/// The deepest visible and enabled window at a screen point, in the active form or else the last one opened there.
		/// </summary>
		public static IntPtr WindowFromPoint(Point point)
		{
			Control window = null;
			foreach (Form form in Application.OpenForms)
			{
				if (form.Visible && form.Bounds.Contains(point) && (window == null || window != Form.ActiveForm))
					window = form;
			}
			if (window == null)
				return IntPtr.Zero;

			Control child;
			while ((child = window.GetChildAtPoint(window.PointToClient(point), GetChildAtPointSkip.Invisible | GetChildAtPointSkip.Disabled)) != null)
				window = child;
			return window.Handle;
		}

		/// <summary>
		/// The child window of parent at a point in its client area, the parent itself where no child is, none outside.
		/// </summary>
		public static IntPtr ChildWindowFromPoint(IntPtr parent, Point point)
		{
			Control window = Control.FromHandle(parent);
			if (window == null || !window.ClientRectangle.Contains(point))
				return IntPtr.Zero;
			Control child = window.GetChildAtPoint(point);
			return child == null ? parent : child.Handle;
		}

		/// <summary>
		/// Moves the child windows in the scrolled area (ScrollChildren) and has the area painted anew, which moves
		/// its content. Returns SIMPLEREGION.
		/// </summary>
		public static int ScrollWindowEx(IntPtr hwnd, int dx, int dy, ref RECT scroll, IntPtr clip, IntPtr hrgnUpdate, out RECT update, ScrollWindowFlags flags)
		{
			Control window = Control.FromHandle(hwnd);
			Rectangle area = (Rectangle)scroll;
			update = scroll;

			if ((flags & ScrollWindowFlags.ScrollChildren) != 0)
			{
				window.SuspendLayout();
				foreach (Control child in window.Controls)
				{
					if (child.Bounds.IntersectsWith(area))
						child.Location = new Point(child.Left + dx, child.Top + dy);
				}
				window.ResumeLayout(false);
			}
			window.Invalidate(area, true);
			return 2;
		}

		#endregion Windows
		#region Kernel

		public static uint GetCurrentThreadId()
		{
			return unchecked((uint)AppDomain.GetCurrentThreadId());
		}

		static Hashtable _Events = new Hashtable();

		/// <summary>
		/// A named (or unnamed) event. The handle belongs to the caller, who closes it; SetEvent and ResetEvent find
		/// the event by it.
		/// </summary>
		public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
		{
			EventWaitHandle handle = new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, name);
			SafeWaitHandle owner = handle.SafeWaitHandle;
			IntPtr result = owner.DangerousGetHandle();
			owner.SetHandleAsInvalid();
			handle.SafeWaitHandle = new SafeWaitHandle(result, false);
			lock (_Events)
				_Events[result] = handle;
			return result;
		}

		static EventWaitHandle Event(IntPtr handle)
		{
			lock (_Events)
				return (EventWaitHandle)_Events[handle];
		}

		public static bool SetEvent(IntPtr handle)
		{
			EventWaitHandle e = Event(handle);
			return e != null && e.Set();
		}

		public static bool ResetEvent(IntPtr handle)
		{
			EventWaitHandle e = Event(handle);
			return e != null && e.Reset();
		}

		/// <summary>
		/// Opens the process with the given id. Here a process's handle is its id, which the calls below take.
		/// </summary>
		public static IntPtr OpenProcess(int access, bool inheritHandle, int processId)
		{
			return new IntPtr(processId);
		}

		public static bool CloseHandle(IntPtr handle)
		{
			return true;
		}

		/// <summary>
		/// Waits for the process with the given handle to end, up to the time given. Mono's WaitForExit
		/// returns at once for a process it did not start, so HasExited is looked at until then.
		/// </summary>
		public static WaitResult WaitForSingleObject(IntPtr process, int milliseconds)
		{
			try
			{
				using (Process running = Process.GetProcessById(process.ToInt32()))
				{
					for (int waited = 0; !running.HasExited; waited += 100)
					{
						if (waited >= milliseconds)
							return WaitResult.Timeout;
						Thread.Sleep(100);
					}
					return WaitResult.Signaled;
				}
			}
			catch (ArgumentException)
			{
				return WaitResult.Failed;
			}
		}

		/// <summary>
		/// Ends the process with the given handle.
		/// </summary>
		public static bool TerminateProcess(IntPtr process, uint exitCode)
		{
			try
			{
				using (Process running = Process.GetProcessById(process.ToInt32()))
					running.Kill();
				return true;
			}
			catch (SystemException)
			{
				return false;
			}
		}

		static Hashtable _Searches = new Hashtable();
		static int _LastSearch;

		static bool NextFile(IEnumerator files, ref WIN32_FIND_DATA data)
		{
			if (!files.MoveNext())
				return false;
			data.cFileName = Path.GetFileName((string)files.Current);
			data.dwFileAttributes = (int)File.GetAttributes((string)files.Current);
			return true;
		}

		/// <summary>
		/// Starts a search of the files and folders matching a path with wildcards. Returns
		/// INVALID_HANDLE_VALUE when the folder can't be read or nothing matches.
		/// </summary>
		public static IntPtr FindFirstFile(string fileName, ref WIN32_FIND_DATA data)
		{
			IEnumerator files;
			try
			{
				files = Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(fileName), Path.GetFileName(fileName)).GetEnumerator();
				if (!NextFile(files, ref data))
					return Consts.INVALID_HANDLE_VALUE;
			}
			catch (IOException)
			{
				return Consts.INVALID_HANDLE_VALUE;
			}
			catch (UnauthorizedAccessException)
			{
				return Consts.INVALID_HANDLE_VALUE;
			}

			lock (_Searches)
			{
				IntPtr handle = new IntPtr(++_LastSearch);
				_Searches[handle] = files;
				return handle;
			}
		}

		public static bool FindNextFile(IntPtr handle, ref WIN32_FIND_DATA data)
		{
			IEnumerator files;
			lock (_Searches)
				files = (IEnumerator)_Searches[handle];
			return files != null && NextFile(files, ref data);
		}

		public static bool FindClose(IntPtr handle)
		{
			lock (_Searches)
			{
				if (!_Searches.ContainsKey(handle))
					return false;
				_Searches.Remove(handle);
				return true;
			}
		}

		public static bool GetDiskFreeSpaceEx(string directoryName, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes)
		{
			freeBytesAvailable = totalNumberOfBytes = totalNumberOfFreeBytes = 0;
			if (!Directory.Exists(directoryName))
				return false;

			DriveInfo drive = new DriveInfo(Path.GetFullPath(directoryName));
			freeBytesAvailable = drive.AvailableFreeSpace;
			totalNumberOfBytes = drive.TotalSize;
			totalNumberOfFreeBytes = drive.TotalFreeSpace;
			return true;
		}

		#endregion Kernel
	}
}
