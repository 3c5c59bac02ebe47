/*
 * Shows live camera previews in a borderless window with rounded corners: one selected camera with
 * a record toggle, or a grid of every monitorable camera. Showing, called from the constructor,
 * hooks the shared CameraManager's events and fills the views, and OnClosing detaches the preview
 * boxes and unhooks those events. Mouse handlers on several child panels share the drag and resize
 * state so the form can be moved or resized while the video area keeps its aspect ratio.
 * PopulateViews sets the grid counts and image size that clientPanel_Layout and the scaling
 * helpers read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Selrefen;
using static Selrefen.Garrilin.Startup;
using Selrefen.Objects;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
	public class LiveViewForm : FormBase
	{
		/// <summary>
		/// Which border edges the pointer is over. Each edge is its own bit, so a corner is the OR
		/// of two edges.
		/// </summary>
		[Flags]
		enum SizeMode
		{
			None = 0,
			Top = 1,
			Bottom = 2,
			Left = 8,
			Right = 4,
			CornerTL = Left | Top,
			CornerTR = Right | Top,
			CornerBR = Right | Bottom,
			CornerBL = Left | Bottom
		}
		private Selrefen.Controls.GelBorderPanel gelBorderPanel1;
		private Selrefen.Controls.FastPanel fastPanel1;
		private Selrefen.Controls.GelButton close;
		private Selrefen.Controls.GelButton maximize;
		private CameraSelector cameraSelector;
		private Selrefen.Controls.FastLabel caption;
		private Selrefen.Controls.GelButton topMost;
		private Selrefen.Controls.HintManager hints;
		private Selrefen.Controls.FastImageBox garrilinIcon;
		private Selrefen.Controls.HelpManager help;
		private Selrefen.Controls.GelButton fourWay;
		private Selrefen.Controls.FastPanel clientPanel;
		private Selrefen.Controls.FastPanel bottomPanel;
		private Selrefen.Controls.GelButton record;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Bitmap copy of the form icon. It is built once in Showing, drawn by
		/// garrilinIcon_PaintImage and disposed in Dispose.
		/// </summary>
		private Bitmap _GarrilinImage;
		/// <summary>
		/// Region rectangle last applied by RecreateRegion. An unforced call skips rebuilding when
		/// the window size still matches it.
		/// </summary>
		private RectangleF _RegionRect;

		/// <summary>
		/// Size whose ratio the video area keeps: 352x288 for a single view, or the grid cell size
		/// times the columns and rows in grid mode.
		/// </summary>
		private double _ImageWidth = 352;
		private double _ImageHeight = 288;
		private bool _Dragging;
		private Point _StartPoint;
		private Rectangle _OrigBounds;
		private SizeMode _Sizing;
		/// <summary>
		/// Pixels of the form outside clientPanel's client area. They are subtracted before scaling
		/// so only the video area follows the aspect ratio.
		/// </summary>
		private int _MarginWidth;
		private int _MarginHeight;
		/// <summary>
		/// Preview boxes parented to clientPanel, in grid order. Index i sits at row i / _Columns
		/// and column i % _Columns.
		/// </summary>
		private ArrayList _LiveViews = new ArrayList();
		private int _Rows = 1;
		private int _Columns = 1;

		public LiveViewForm()
		{
			InitializeComponent();

			this.clientPanel.DoubleBuffer = true;

			this.Showing();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				this._GarrilinImage.Dispose();
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gelBorderPanel1 = new Selrefen.Controls.GelBorderPanel();
			this.clientPanel = new Selrefen.Controls.FastPanel();
			this.bottomPanel = new Selrefen.Controls.FastPanel();
			this.record = new Selrefen.Controls.GelButton();
			this.cameraSelector = new CameraSelector();
			this.fastPanel1 = new Selrefen.Controls.FastPanel();
			this.fourWay = new Selrefen.Controls.GelButton();
			this.garrilinIcon = new Selrefen.Controls.FastImageBox();
			this.topMost = new Selrefen.Controls.GelButton();
			this.maximize = new Selrefen.Controls.GelButton();
			this.caption = new Selrefen.Controls.FastLabel();
			this.close = new Selrefen.Controls.GelButton();
			this.hints = new Selrefen.Controls.HintManager(this.components);
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.gelBorderPanel1.SuspendLayout();
			this.bottomPanel.SuspendLayout();
			this.fastPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// gelBorderPanel1
			// 
			this.gelBorderPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.Transparent;
			this.gelBorderPanel1.BaseColor = System.Drawing.Color.Khaki;
			this.gelBorderPanel1.BorderWidth = 16;
			this.gelBorderPanel1.Controls.Add(this.clientPanel);
			this.gelBorderPanel1.Controls.Add(this.bottomPanel);
			this.gelBorderPanel1.Controls.Add(this.fastPanel1);
			this.gelBorderPanel1.DockPadding.All = 8;
			this.gelBorderPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gelBorderPanel1.Location = new System.Drawing.Point(0, 0);
			this.gelBorderPanel1.Name = "gelBorderPanel1";
			this.gelBorderPanel1.Size = new System.Drawing.Size(244, 253);
			this.gelBorderPanel1.TabIndex = 0;
			this.gelBorderPanel1.Text = "gelBorderPanel1";
			this.gelBorderPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseDown);
			this.gelBorderPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseUp);
			this.gelBorderPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			this.gelBorderPanel1.MouseLeave += new System.EventHandler(this.gelBorderPanel1_MouseLeave);
			// 
			// clientPanel
			// 
			this.clientPanel.DockPadding.Bottom = 4;
			this.clientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.clientPanel.Location = new System.Drawing.Point(8, 30);
			this.clientPanel.Name = "clientPanel";
			this.clientPanel.Size = new System.Drawing.Size(228, 175);
			this.clientPanel.TabIndex = 1;
			this.clientPanel.Layout += new System.Windows.Forms.LayoutEventHandler(this.clientPanel_Layout);
			this.clientPanel.DoubleClick += new System.EventHandler(this.maximize_Click);
			this.clientPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseDown);
			this.clientPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseUp);
			this.clientPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			// 
			// bottomPanel
			// 
			this.bottomPanel.Controls.Add(this.cameraSelector);
			this.bottomPanel.Controls.Add(this.record);
			this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomPanel.Location = new System.Drawing.Point(8, 205);
			this.bottomPanel.Name = "bottomPanel";
			this.bottomPanel.Size = new System.Drawing.Size(228, 40);
			this.bottomPanel.TabIndex = 2;
			// 
			// record
			// 
			this.record.BaseColor = System.Drawing.Color.Beige;
			this.record.Dock = System.Windows.Forms.DockStyle.Left;
			this.record.FloatImage = false;
			this.hints.SetHint(this.record, "Click to toggle immediate recording");
			this.help.SetHelpUrl(this.record, "#liverecord");
			this.record.Location = new System.Drawing.Point(0, 0);
			this.record.Name = "record";
			this.record.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.record.Size = new System.Drawing.Size(63, 40);
			this.record.TabIndex = 0;
			this.record.Text = "Record Now";
			this.record.ToggleButton = true;
			this.record.Click += new System.EventHandler(this.record_Click);
			// 
			// cameraSelector
			// 
			this.cameraSelector.BaseColor = System.Drawing.Color.Beige;
			this.cameraSelector.Dock = System.Windows.Forms.DockStyle.Fill;
			
			this.hints.SetHint(this.cameraSelector, "Click the arrows to switch the live camera view");
			this.help.SetHelpUrl(this.cameraSelector, "#liveselect");
			this.cameraSelector.Location = new System.Drawing.Point(63, 0);
			this.cameraSelector.Name = "cameraSelector";
			this.cameraSelector.Selected = null;
			this.cameraSelector.SelectedDevice = null;
			this.cameraSelector.SelectedIndex = -1;
			this.cameraSelector.Size = new System.Drawing.Size(165, 40);
			this.cameraSelector.TabIndex = 1;
			this.cameraSelector.Text = "No camera detected.";
			this.cameraSelector.SelectedChanged += new System.EventHandler(this.cameraSelector_SelectedChanged);
			this.cameraSelector.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			// 
			// fastPanel1
			// 
			this.fastPanel1.Controls.Add(this.fourWay);
			this.fastPanel1.Controls.Add(this.garrilinIcon);
			this.fastPanel1.Controls.Add(this.topMost);
			this.fastPanel1.Controls.Add(this.maximize);
			this.fastPanel1.Controls.Add(this.caption);
			this.fastPanel1.Controls.Add(this.close);
			this.fastPanel1.DockPadding.Bottom = 4;
			this.fastPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.fastPanel1.Location = new System.Drawing.Point(8, 8);
			this.fastPanel1.Name = "fastPanel1";
			this.fastPanel1.SecondColor = System.Drawing.SystemColors.ControlDark;
			this.fastPanel1.Size = new System.Drawing.Size(228, 22);
			this.fastPanel1.TabIndex = 0;
			this.fastPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseDown);
			this.fastPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseUp);
			this.fastPanel1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			this.fastPanel1.DoubleClick += new System.EventHandler(this.maximize_Click);
			// 
			// fourWay
			// 
			this.fourWay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.fourWay.BaseColor = System.Drawing.Color.Beige;
			this.fourWay.FloatImage = false;
			this.hints.SetHint(this.fourWay, "Click to toggle showing a single camera or multiple cameras");
			this.help.SetHelpUrl(this.fourWay, "#livemulti");
			this.fourWay.Location = new System.Drawing.Point(147, 0);
			this.fourWay.Name = "fourWay";
			this.fourWay.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.fourWay.Size = new System.Drawing.Size(18, 18);
			this.fourWay.TabIndex = 2;
			this.fourWay.ToggleButton = true;
			this.fourWay.Click += new System.EventHandler(this.fourWay_Click);
			// 
			// garrilinIcon
			// 
			this.garrilinIcon.Image = null;
			this.garrilinIcon.ImageSize = new System.Drawing.Size(16, 16);
			this.garrilinIcon.Location = new System.Drawing.Point(0, 0);
			this.garrilinIcon.Name = "garrilinIcon";
			this.garrilinIcon.Size = new System.Drawing.Size(16, 16);
			this.garrilinIcon.VirtualMode = true;
			this.garrilinIcon.PaintImage += new Selrefen.Controls.PaintImageEventHandler(this.garrilinIcon_PaintImage);
			this.garrilinIcon.Click += new System.EventHandler(this.garrilinIcon_Click);
			this.garrilinIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			this.hints.SetHint(this.garrilinIcon, "Click to show the main Garrilin interface");
			this.help.SetHelpUrl(this.garrilinIcon, "#livejump");
			// 
			// topMost
			// 
			this.topMost.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.topMost.BaseColor = System.Drawing.Color.Beige;
			this.topMost.FloatImage = false;
			this.hints.SetHint(this.topMost, "Click to toggle whether the live view stays above other windows");
			this.help.SetHelpUrl(this.topMost, "#livepin");
			this.topMost.Location = new System.Drawing.Point(168, 0);
			this.topMost.Name = "topMost";
			this.topMost.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.topMost.Size = new System.Drawing.Size(18, 18);
			this.topMost.TabIndex = 3;
			this.topMost.ToggleButton = true;
			this.topMost.Click += new System.EventHandler(this.topMost_Click);
			this.topMost.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			// 
			// maximize
			// 
			this.maximize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.maximize.BaseColor = System.Drawing.Color.Beige;
			this.maximize.FloatImage = false;
			this.hints.SetHint(this.maximize, "Click to maximize or restore the live view");
			this.help.SetHelpUrl(this.maximize, "#livefull");
			this.maximize.Location = new System.Drawing.Point(189, 0);
			this.maximize.Name = "maximize";
			this.maximize.Size = new System.Drawing.Size(18, 18);
			this.maximize.TabIndex = 4;
			this.maximize.ToggleButton = true;
			this.maximize.Click += new System.EventHandler(this.maximize_Click);
			this.maximize.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			// 
			// caption
			// 
			this.caption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.caption.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.caption.ForeColor = System.Drawing.Color.Black;
			this.caption.Location = new System.Drawing.Point(20, 0);
			this.caption.Name = "caption";
			this.caption.Size = new System.Drawing.Size(127, 18);
			this.caption.TabIndex = 1;
			this.caption.Text = "Garrilin Live";
			this.caption.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.caption.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseDown);
			this.caption.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseUp);
			this.caption.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			this.caption.DoubleClick += new System.EventHandler(this.maximize_Click);
			// 
			// close
			// 
			this.close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.close.BaseColor = System.Drawing.Color.Crimson;
			this.close.FloatImage = false;
			this.hints.SetHint(this.close, "Click to close the live view");
			this.help.SetHelpUrl(this.close, "#liveclose");
			this.close.Location = new System.Drawing.Point(210, 0);
			this.close.Name = "close";
			this.close.Size = new System.Drawing.Size(18, 18);
			this.close.TabIndex = 5;
			this.close.Click += new System.EventHandler(this.close_Click);
			this.close.MouseMove += new System.Windows.Forms.MouseEventHandler(this.gelBorderPanel1_MouseMove);
			// 
			// LiveViewForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(244, 253);
			this.Controls.Add(this.gelBorderPanel1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.help.SetHelpUrl(this, "garrilinlive.html");
			this.MinimumSize = new System.Drawing.Size(192, 226);
			this.Name = "LiveViewForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "LiveViewForm";
			this.DoubleClick += new System.EventHandler(this.maximize_Click);
			this.gelBorderPanel1.ResumeLayout(false);
			this.bottomPanel.ResumeLayout(false);
			this.fastPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public	void Showing()
		{
			Selrefen.Garrilin.CameraManager cameraManager = Startup.StartupMain.CameraManager;

			// Populate live selection
			//
			cameraSelector.Populate();
			cameraSelector.SelectedDevice = cameraManager.ActiveCamera;
			// Called directly so that a null selection still reaches CameraManager.ActiveCamera
			// and disables the record button through UpdateRecordingState.
			if(cameraSelector.SelectedDevice == null)
			{
				cameraSelector_SelectedChanged(null, EventArgs.Empty);
			}
			
			// OnClosing removes these same handlers. Delegates match on target and method, so the
			// fresh instances there unsubscribe these ones.
			cameraManager.CameraConnection += new CameraEventHandler(OnCameraConnection);
			cameraManager.ActiveCameraChanged += new EventHandler(OnActiveCameraChanged);
			cameraManager.ManualRecordingChanged += new EventHandler(OnManualRecordingChanged);
			topMost.Pushed = Startup.StartupMain.Preferences.LiveViewPinned;
			fourWay.Pushed = Startup.StartupMain.Preferences.LiveViewMulti;

			PopulateViews();

			close.Image = (Image)Selrefen.Images.ImageManager.LoadImage("WhiteX-12");
			maximize.Image = (Image)Selrefen.Images.ImageManager.LoadImage("WhiteMax");
			topMost.Image = (Image)Selrefen.Images.ImageManager.LoadImage("WhitePin");
			fourWay.Image = (Image)Selrefen.Images.ImageManager.LoadImage("WhiteMulti");
			this.Icon = Selrefen.Images.ImageManager.LoadIcon("Garrilin");

			_MarginWidth = this.Width - this.clientPanel.ClientRectangle.Width;
			_MarginHeight = this.Height- this.clientPanel.ClientRectangle.Height;

			this.Text = this.caption.Text;

			if(_GarrilinImage == null)
			{
				// The icon is rendered once into a 32bpp ARGB bitmap that every paint of
				// garrilinIcon reuses.
				_GarrilinImage = new Bitmap(this.Icon.Width, this.Icon.Height, PixelFormat.Format32bppArgb);
				using(Graphics g = Graphics.FromImage(_GarrilinImage))
					g.DrawIcon(this.Icon , 0, 0);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			Selrefen.Garrilin.CameraManager cameraManager = Startup.StartupMain.CameraManager;
			// Each preview box is detached from the manager before the event handlers are removed.
			foreach(FastImageBox liveView in _LiveViews)
			{
				cameraManager.RemovePreviewBox(liveView);
			}
			cameraManager.CameraConnection -= new CameraEventHandler(OnCameraConnection);
			cameraManager.ActiveCameraChanged -= new EventHandler(OnActiveCameraChanged);
			cameraManager.ManualRecordingChanged -= new EventHandler(OnManualRecordingChanged);

			base.OnClosing (e);
		}

		/// <summary>
		/// Pushes the chosen camera into the shared manager and refreshes the record button for it.
		/// </summary>
		private void cameraSelector_SelectedChanged(object sender, System.EventArgs e)
		{
			CameraDevice device = cameraSelector.SelectedDevice;
			Startup.StartupMain.CameraManager.ActiveCamera = device;

			UpdateRecordingState(device);
		}

		/// <summary>
		/// _RegionRect is cleared and the region rebuilt once a handle exists, because
		/// RecreateRegion reads the window rectangle through Handle.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			_RegionRect = RectangleF.Empty;
			RecreateRegion(true);
			base.OnHandleCreated (e);
		}

		/// <summary>
		/// Takes the window's screen rectangle and moves it to origin 0,0, because a window region
		/// uses window coordinates. Half a pixel is added to each side, with 8 passed as the corner
		/// size. For example, a 244x253 window gets the path rectangle 0,0,244.5,253.5.
		/// </summary>
		private void RecreateRegion(bool force)
		{
			Win32.RECT rc = new Win32.RECT();
			Win32.Api.GetWindowRect(this.Handle, ref rc);
			RectangleF rectF = new RectangleF(0, 0, rc.Width + 0.5F, rc.Height + 0.5F);
			if(force || _RegionRect != rectF)
			{
				_RegionRect = rectF;
				using(GraphicsPath path = PathUtilities.CreateRoundedRectangle(_RegionRect, 8))
					this.Region = new Region(path);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// Guarded because reading Handle before the handle exists would create it.
			if(this.IsHandleCreated)
				RecreateRegion(true);
			base.OnSizeChanged (e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// Keeps the pin button in step with TopMost each time visibility changes.
			topMost.Pushed = this.TopMost;
		}

		/// <summary>
		/// The base handler runs first and its result is then overridden. For a hit test, close,
		/// maximize and the camera selector are checked in that order and the first match wins. The
		/// selector reports HTCLIENT so its arrows take clicks, and any other point of the form's
		/// window reports HTCAPTION.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);

			if(m.Msg == (int)Win32.WindowsMessages.WM_NCHITTEST)
			{
				Point ptm = Control.MousePosition;
				Rectangle rcClose = this.close.Bounds;
				if(rcClose.Contains(this.close.PointToClient(ptm)))
				{
					m.Result = (IntPtr)Win32.HitTest.HTCLOSE;
					return;
				}
				Rectangle rcMaximize = this.maximize.Bounds;
				if(rcMaximize.Contains(this.maximize.PointToClient(ptm)))
				{
					m.Result = (IntPtr)Win32.HitTest.HTMAXBUTTON;
					return;
				}
				Rectangle rcCamera = this.cameraSelector.Bounds;
				if(rcCamera.Contains(this.cameraSelector.PointToClient(ptm)))
				{
					m.Result = (IntPtr)Win32.HitTest.HTCLIENT;
					return;
				}
				m.Result = (IntPtr)Win32.HitTest.HTCAPTION;
			}
			else if(m.Msg == (int)Win32.WindowsMessages.WM_WINDOWPOSCHANGING)
			{
				// The position struct is read from lParam, snapped to the screen edges and written
				// back, so the system uses the adjusted position. This happens only when neither
				// SWP_NOMOVE nor SWP_NOOWNERZORDER is set.
				Win32.WindowPos pos = (Win32.WindowPos)m.GetLParam(typeof(Win32.WindowPos));
				if((pos.flags & (Win32.WPF.SWP_NOMOVE | Win32.WPF.SWP_NOOWNERZORDER))== 0)
				{
					AdjustSize(ref pos);
					Marshal.StructureToPtr(pos, m.LParam, false);
					m.Result = IntPtr.Zero;
				}
			}

		}

		/// <summary>
		/// The empty background and paint overrides leave all drawing to the child panels.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Snaps the position to the working-area edge when it lies within 8 pixels of it. The left
		/// edge is tested before the right, and the top before the bottom. For example, with a
		/// right edge of 1280 and cx 244, x = 1030 gives a right side of 1274, which is 6 away, so
		/// x becomes 1036. Only x and y change.
		/// </summary>
		private void AdjustSize(ref Win32.WindowPos pos)
		{
			Rectangle bounds = Screen.FromControl(this).WorkingArea;
			if(Math.Abs(pos.x - bounds.X) <= 8)
				pos.x = bounds.X;
			else if(Math.Abs((pos.x + pos.cx) - bounds.Right) <= 8)
				pos.x = bounds.Right - pos.cx;

			if(Math.Abs(pos.y - bounds.Y) <= 8)
			{
				pos.y = bounds.Y;
			}
			else if(Math.Abs((pos.y + pos.cy) - bounds.Bottom) <= 8)
			{
				pos.y = bounds.Bottom - pos.cy;
			}
		}

		private void close_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Shared by the button and by double-clicks on several panels and the live views. Focus
		/// then returns to the camera selector.
		/// </summary>
		private void maximize_Click(object sender, EventArgs e)
		{
			if(this.WindowState == FormWindowState.Maximized)
				this.WindowState = FormWindowState.Normal;
			else
				this.WindowState = FormWindowState.Maximized;
			cameraSelector.Focus();
		}

		/// <summary>
		/// Records the bounds and the screen point at the press and captures the mouse so later
		/// moves keep arriving. The press is a drag only when the last hover left _Sizing at None;
		/// otherwise it resizes along those edges.
		/// </summary>
		private void gelBorderPanel1_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				_OrigBounds = this.Bounds;
				gelBorderPanel1.Capture = true;
				if(e.Clicks > 1)
				{
					maximize.PerformClick();
				}
				_Dragging = _Sizing == SizeMode.None;
				_StartPoint = Control.MousePosition;
			}
		}

		/// <summary>
		/// Scaling changes the chrome around clientPanel, so the margins are measured again.
		/// </summary>
		protected override void ScaleCore(float dx, float dy)
		{
			base.ScaleCore (dx, dy);
			UpdateScalingMargins();
		}

		private void UpdateScalingMargins()
		{
			_MarginWidth = this.Width - this.clientPanel.ClientRectangle.Width;
			_MarginHeight = this.Height- this.clientPanel.ClientRectangle.Height;
		}

		/// <summary>
		/// Height over width: 288 / 352 ≈ 0.818 for the default size.
		/// </summary>
		private double ImageScale
		{
			get {return _ImageHeight / _ImageWidth;}
		}

		/// <summary>
		/// Form width for a given form height that keeps the ratio. For example, with margins 16
		/// and 78, a height of 366 leaves 288, and 288 / 0.818 gives 352, so the width is 368.
		/// </summary>
		private int ScaledWidth(int height)
		{
			return _MarginWidth + (int)Math.Round(((double)(height - _MarginHeight)) / this.ImageScale);
		}

		/// <summary>
		/// Inverse of ScaledWidth: a width of 368 leaves 352, 352 × 0.818 gives 288, and adding 78
		/// gives 366.
		/// </summary>
		private int ScaledHeight(int width)
		{
			return _MarginHeight + (int)Math.Round(((double)(width - _MarginWidth)) * this.ImageScale);
		}

		/// <summary>
		/// Video-area scale along each axis relative to the image size. Corner resizes compare the
		/// two.
		/// </summary>
		private double HorzScale(int width)
		{
			return ((double)(width - _MarginWidth)) / _ImageWidth;
		}
		private double VertScale(int height)
		{
			return ((double)(height - _MarginHeight)) / _ImageHeight;
		}

		/// <summary>
		/// While maximized the form neither moves nor resizes. With the left button down, it moves
		/// or resizes from the state saved at the press. With no button down, it works out which
		/// border band the pointer is over.
		/// </summary>
		private void gelBorderPanel1_MouseMove(object sender, MouseEventArgs e)
		{
			if(this.WindowState == FormWindowState.Maximized)
			{
				this.Cursor = Cursors.Default;
				return;
			}

			if(e.Button == MouseButtons.Left)
			{
				if(_Sizing == SizeMode.None && !_Dragging)
					return;

				Point pt = Control.MousePosition;
				Rectangle rcOrig = _OrigBounds;
				// The delta is always applied to _OrigBounds from the press, not the current
				// bounds, so errors do not build up across moves.
				pt = new Point(pt.X - _StartPoint.X, pt.Y - _StartPoint.Y);

				if(_Dragging)
				{
					rcOrig.Offset(pt);
				}
				else
				{
					// A corner drag moves both axes freely. A single edge derives the other axis
					// from the aspect ratio.
					bool fixHeight = (_Sizing & (SizeMode.Top | SizeMode.Bottom)) != 0;
					bool fixWidth = (_Sizing & (SizeMode.Left | SizeMode.Right)) != 0;

					if((_Sizing & SizeMode.Bottom) == SizeMode.Bottom)
					{
						if(rcOrig.Height + pt.Y < this.MinimumSize.Height)
							rcOrig.Height = this.MinimumSize.Height;
						else
							rcOrig.Height += pt.Y;
						if(!fixWidth)
							rcOrig.Width = ScaledWidth(rcOrig.Height);
					}
					else if((_Sizing & SizeMode.Top) == SizeMode.Top)
					{
						// Growing or shrinking from the top keeps the bottom fixed. For example,
						// with height 300, minimum 226 and pt.Y 100, the result 200 is too small,
						// so the top moves 74 and the height becomes 226.
						if(rcOrig.Height - pt.Y < this.MinimumSize.Height)
						{
							int deltaHeight = rcOrig.Height - this.MinimumSize.Height;
							rcOrig.Offset(0, deltaHeight);
							rcOrig.Height -= deltaHeight;
						}
						else
						{
							rcOrig.Offset(0, pt.Y);
							rcOrig.Height -= pt.Y;
						}
						if(!fixWidth)
							rcOrig.Width = ScaledWidth(rcOrig.Height);
					}

					if((_Sizing & SizeMode.Left) == SizeMode.Left)
					{
						if(rcOrig.Width - pt.X < this.MinimumSize.Width)
						{
							int deltaWidth = rcOrig.Width - this.MinimumSize.Width;
							rcOrig.Offset(deltaWidth, 0);
							rcOrig.Width -= deltaWidth;
						}
						else
						{
							rcOrig.Offset(pt.X, 0);
							rcOrig.Width -= pt.X;
						}
						if(!fixHeight)
							rcOrig.Height = ScaledHeight(rcOrig.Width);
					}
					else if((_Sizing & SizeMode.Right) == SizeMode.Right)
					{
						if(rcOrig.Width + pt.X < this.MinimumSize.Width)
							rcOrig.Width = this.MinimumSize.Width;
						else
							rcOrig.Width += pt.X;

						if(!fixHeight)
							rcOrig.Height = ScaledHeight(rcOrig.Width);
					}

					// On corners the axis with the larger scale drives the other. For example,
					// HorzScale 1.0 < VertScale 1.2 recomputes a wider width from the height. Left
					// and top drags re-anchor X or Y to the original right or bottom edge.
					if(fixWidth)
					{
						if(fixHeight)
						{
							if(this.HorzScale(rcOrig.Width) < this.VertScale(rcOrig.Height))
							{
								int newWidth = ScaledWidth(rcOrig.Height);
								if((_Sizing & SizeMode.Left) == SizeMode.Left)
									rcOrig.X = _OrigBounds.Right - newWidth;
								rcOrig.Width = newWidth;
							}
							else
							{
								int newHeight = ScaledHeight(rcOrig.Width);
								if((_Sizing & SizeMode.Top) == SizeMode.Top)
									rcOrig.Y = _OrigBounds.Bottom - newHeight;
								rcOrig.Height = newHeight;
							}
						}

					}
				}
				// Horizontal pushback happens only when the rectangle leaves both this screen's
				// working area and the union of all screens, so the window can span monitors.
				// Vertically it is kept within this screen's working area.
				Rectangle rcScreen = Rectangle.Empty;
				foreach(Screen screen in Screen.AllScreens)
				{
					rcScreen = Rectangle.Union(rcScreen, screen.WorkingArea);
				}

				Rectangle rcWork = Screen.FromControl(this).WorkingArea;
				if(rcOrig.Right > rcWork.Right && rcOrig.Right > rcScreen.Right)
				{
					rcOrig.Offset(rcWork.Right - rcOrig.Right, 0);
				}
				else if(rcOrig.Left < rcWork.Left && rcOrig.Left < rcScreen.Left)
				{
					rcOrig.Offset(rcWork.Left - rcOrig.Left, 0);
				}

				if(rcOrig.Top < rcWork.Top)
				{
					rcOrig.Offset(0, rcWork.Top - rcOrig.Top);
				}
				else if(rcOrig.Bottom > rcWork.Bottom)
				{
					rcOrig.Offset(0, rcWork.Bottom - rcOrig.Bottom);
				}

				// Bounds are set only on a real change, and Update repaints at once so the window
				// follows the pointer.
				if(rcOrig != _OrigBounds)
				{
					this.SetBounds(rcOrig.X, rcOrig.Y, rcOrig.Width, rcOrig.Height, BoundsSpecified.All);
					this.Update();
				}
			}
			else if(e.Button == MouseButtons.None)
			{
				// Bands 8 pixels wide along each edge. The right and bottom edges are measured
				// against gelBorderPanel1, which fills the form.
				Point ptm = this.PointToClient(Control.MousePosition);
				_Sizing = (SizeMode)(
					(ptm.X < 8 ? SizeMode.Left : 0) |
						(ptm.Y < 8 ? SizeMode.Top : 0) |
						(ptm.Y > this.gelBorderPanel1.Height - 8 ? SizeMode.Bottom : 0) |
						(ptm.X > this.gelBorderPanel1.Width - 8 ? SizeMode.Right : 0) );

				switch(_Sizing)
				{
					case SizeMode.Right:
					case SizeMode.Left:
						this.Cursor = Cursors.SizeWE;
						break;
					case SizeMode.Top:
					case SizeMode.Bottom:
						this.Cursor = Cursors.SizeNS;
						break;
					case SizeMode.CornerTL:
					case SizeMode.CornerBR:
						this.Cursor = Cursors.SizeNWSE;
						break;
					case SizeMode.CornerBL:
					case SizeMode.CornerTR:
						this.Cursor = Cursors.SizeNESW;
						break;
					default:
						this.Cursor = Cursors.Default;
						break;
				}
			}
		}

		private void gelBorderPanel1_MouseLeave(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Ends any drag. A release within 2 pixels of the press counts as a click and returns
		/// focus to the camera selector. _Sizing is left as is until the next hover move sets it.
		/// </summary>
		private void gelBorderPanel1_MouseUp(object sender, MouseEventArgs e)
		{
			this.Cursor = Cursors.Default;
			_Dragging = false;

			Point ptOrig = this.fastPanel1.PointToClient(_StartPoint);
			Point ptNew = this.fastPanel1.PointToClient(Control.MousePosition);
			if(Math.Abs(ptOrig.X - ptNew.X) > 2 ||
				Math.Abs(ptOrig.Y - ptNew.Y) > 2)
			{
				return;
			}
			cameraSelector.Focus();
		}

		/// <summary>
		/// A newly connected camera becomes the selection, and a disconnect falls back to the
		/// manager's active camera. The form closes when no cameras remain, and the grid is rebuilt
		/// in multi mode.
		/// </summary>
		private	void OnCameraConnection(object sender, CameraEventArgs e)
		{
			cameraSelector.Populate();
			if(e.IsConnected)
			{
				cameraSelector.SelectedDevice = e.Camera;
			}
			else
			{
				cameraSelector.SelectedDevice = Startup.StartupMain.CameraManager.ActiveCamera;
			}
			if(cameraSelector.Items.Count == 0)
			{
				this.Close();
				return;
			}
			if(fourWay.Pushed)
				PopulateViews();
		}

		private void OnActiveCameraChanged(object sender, EventArgs e)
		{
			cameraSelector.SelectedDevice = Startup.StartupMain.CameraManager.ActiveCamera;
		}

		private void topMost_Click(object sender, System.EventArgs e)
		{
			this.TopMost = topMost.Pushed;
			Startup.StartupMain.Preferences.LiveViewPinned = topMost.Pushed;
			cameraSelector.Focus();
		}

		private void garrilinIcon_Click(object sender, System.EventArgs e)
		{
			Startup.StartupMain.ShowMainForm();
		}

		/// <summary>
		/// Appends a new box to clientPanel and _LiveViews. The caller attaches it to a camera
		/// through the manager.
		/// </summary>
		private FastImageBox AddLiveView()
		{
			FastImageBox liveView = new FastImageBox();
			liveView.DoubleClick += new EventHandler(maximize_Click);
			liveView.AutoCenter = true;
			liveView.Parent = clientPanel;
			_LiveViews.Add(liveView);
			return liveView;
		}

		/// <summary>
		/// The bottom panel is hidden in grid mode and the margins are measured again after that
		/// change. Layout stays suspended until every box is attached.
		/// </summary>
		private void PopulateViews()
		{
			this.bottomPanel.Visible = !fourWay.Pushed;
			UpdateScalingMargins();

			this.clientPanel.SuspendLayout();
			try
			{
				CameraManager cameraManager = Startup.StartupMain.CameraManager;

				if(fourWay.Pushed)
				{
					ArrayList views = new ArrayList();
					// The grid lists every cached device that can monitor and is either a web
					// camera or connected.
					foreach(CameraDevice device in ObjectCache.FindAll(typeof(CameraDevice)))
						if(device.CanMonitor)
							if(device.IsWebCamera || device.IsConnected)
								views.Add(device);

					// The cell size is the largest capture width and height. Each axis falls back
					// to 352 or 288 when it is zero, as with no cameras.
					Size imageSize = new Size(0, 0);
					foreach(CameraDevice camera in views)
					{
						imageSize.Width = Math.Max(imageSize.Width, camera.CaptureWidth);
						imageSize.Height = Math.Max(imageSize.Height, camera.CaptureHeight);
					}
					if(imageSize.Width == 0)
						imageSize.Width =  352;
					if(imageSize.Height == 0)
						imageSize.Height =  288;

					// Existing boxes are reused by detaching the old preview before attaching the
					// new camera. Surplus boxes are removed from the end and disposed.
					for(int i=0; i<views.Count; i++)
					{
						FastImageBox liveView;
						if(i<_LiveViews.Count)
						{
							liveView = (FastImageBox)_LiveViews[i];
							cameraManager.RemovePreviewBox(liveView);
						}
						else
						{
							liveView = AddLiveView();
						}
						cameraManager.AddPreviewBox(liveView, (CameraDevice)views[i], false);
					}
					for(int i = _LiveViews.Count-1; i >= views.Count; i--)
					{
						FastImageBox liveView = (FastImageBox)_LiveViews[i];
						cameraManager.RemovePreviewBox(liveView);
						liveView.Dispose();
						_LiveViews.RemoveAt(i);
					}

					// Columns are ⌈√n⌉ and rows are ⌈n / columns⌉, each at least 1. For example, 5
					// cameras give 3x2 and 3 cameras give 2x2, so 3 cameras at 352x288 give an
					// image size of 704x576.
					_Columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(views.Count)));
					_Rows = Math.Max(1, (int)Math.Ceiling(((double)views.Count) / _Columns));
					_ImageWidth = imageSize.Width * _Columns;
					_ImageHeight = imageSize.Height * _Rows;
				}
				else
				{
					// Single mode keeps only the first box and attaches it through the
					// AddPreviewBox overload that takes only the box. All others are detached and
					// disposed.
					if(_LiveViews.Count == 0)
					{
						cameraManager.AddPreviewBox(AddLiveView());
					}
					else
					{
						FastImageBox liveView = (FastImageBox)_LiveViews[0];
						cameraManager.RemovePreviewBox(liveView);
						cameraManager.AddPreviewBox(liveView);

						while(_LiveViews.Count > 1)
						{
							liveView = (FastImageBox)_LiveViews[1];
							cameraManager.RemovePreviewBox(liveView);
							liveView.Dispose();
							_LiveViews.RemoveAt(1);
						}
					}
					_Columns = _Rows = 1;
					_ImageWidth = 352;
					_ImageHeight = 288;
				}
			}
			finally
			{
				// Resuming with a layout pass runs clientPanel_Layout, which places the boxes in
				// their cells.
				this.clientPanel.ResumeLayout(true);
			}
		}

		private void fourWay_Click(object sender, System.EventArgs e)
		{
			Startup.StartupMain.Preferences.LiveViewMulti = fourWay.Pushed;
			PopulateViews();
		}

		/// <summary>
		/// Cells are separated by 4-pixel gaps. For example, a width of 228 with 2 columns gives
		/// (232 / 2) - 4 = 112, and the second cell starts at 116 and ends at 228.
		/// </summary>
		private void clientPanel_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			Rectangle rc = fourWay.Pushed ? this.clientPanel.ClientRectangle : this.clientPanel.DisplayRectangle;
			int width = (rc.Width + 4) / _Columns - 4;
			int height = (rc.Height + 4) / _Rows - 4;
			for(int i=0; i<_LiveViews.Count; i++)
			{
				int top =(i / _Columns) * (height + 4);
				int left = (i % _Columns) * (width + 4);
				FastImageBox liveView = (FastImageBox)_LiveViews[i];
				liveView.SetBounds(left, top, width, height);
			}
		}

		/// <summary>
		/// Draws the cached icon bitmap, and Handled marks the paint as done here.
		/// </summary>
		private void garrilinIcon_PaintImage(object sender, Selrefen.Controls.PaintImageEventArgs e)
		{
			e.DrawImage(true, _GarrilinImage);
			e.Handled = true;
		}

		/// <summary>
		/// Works out the connected and recording states for a device. The button changes only when
		/// that device is the current selection, so events for other cameras leave it alone.
		/// </summary>
		private void UpdateRecordingState(CameraDevice device)
		{
			bool connected = device != null && device.IsConnected;
			bool recording = connected && Startup.StartupMain.CameraManager.IsManualRecording(device);
			string text = recording ? "Stop\r\nRecording" : "Record\r\nNow";
			if(device == cameraSelector.SelectedDevice)
			{
				this.record.Enabled = connected;
				this.record.Pushed = recording;
				this.record.Text = text;
			}
		}

		/// <summary>
		/// Pushed is read as the new toggle state: pushed starts manual recording and released
		/// stops it. Nothing happens without a connected selected camera.
		/// </summary>
		private void record_Click(object sender, System.EventArgs e)
		{
			CameraDevice device = cameraSelector.SelectedDevice;
			if(device == null || !device.IsConnected)
				return;

			if(record.Pushed)
			{
				Startup.StartupMain.CameraManager.ManualStartRecording(device);
				this.record.Text = "Stop\r\nRecording";
			}
			else
			{
				this.record.Text = "Record\r\nNow";
				Startup.StartupMain.CameraManager.ManualStopRecording(device);
			}
		}

		/// <summary>
		/// The event's sender is taken as the camera whose recording state changed.
		/// </summary>
		private void OnManualRecordingChanged(object sender, EventArgs e)
		{
			UpdateRecordingState((CameraDevice)sender);
		}

	}
}
