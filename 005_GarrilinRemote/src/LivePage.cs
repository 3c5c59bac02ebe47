/*
 * A tab page that shows live frames from the one camera chosen in a selector, pulling them from
 * the server one request at a time. The constructor subscribes to connection-manager and main-form
 * events, and Dispose unsubscribes from them. RequestNextFrame asks the selected camera's
 * connection for a frame and stops the timer. The frame handler shows the frame and restarts the
 * timer, and the timer's tick requests the next frame, so requests are paced by the interval: 30
 * ms normally, and 1 or 10 seconds while a message image is shown. The message bitmaps are shared
 * statics, and the Frame setter disposes only replaced frames that are not among them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Sounds;
using Selrefen.Notifications;


namespace Garrilin.Remote
{
	/// <summary>
	/// A page that gets updated camera frames from the server and displays them.
	/// </summary>
	[ CreationDate( "1/15/2005" ) ]
	public class LivePage : Selrefen.Controls.GelTab
	{
		private CameraSelector selector;
		private Selrefen.Controls.FastImageBox preview;
		private Selrefen.Controls.FastPanel fastPanel1;
		private System.Windows.Forms.Timer getFrame;
		private Selrefen.Controls.FastPanel fastPanel2;
		private Selrefen.Controls.FastLabel connection;
		private Selrefen.Controls.FastLabel timestamp;
		private Selrefen.Controls.FastLabel fastLabel1;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Shared message images, identical for every instance; ShouldDispose compares by reference
		/// against these so they are never disposed when replaced.
		/// </summary>
		public static Bitmap Disconnected = ImageCache.MessageImage( "Camera disconnected.", Brushes.Crimson );
		public static Bitmap NotMonitoring = ImageCache.MessageImage( "Monitoring is disabled.", Brushes.Crimson );
		public static Bitmap Connecting = ImageCache.MessageImage( "Connecting...", Brushes.CornflowerBlue );
		public static Bitmap NotConnected = ImageCache.MessageImage( "Not connected.", Brushes.Crimson );
		public static Bitmap CannotView = ImageCache.MessageImage( "You cannot view this camera.", Brushes.Crimson );

		/// <summary>
		/// The bitmap currently shown; unless it is one of the static message images, it is
		/// disposed when the next one replaces it.
		/// </summary>
		private Bitmap _Frame;

		/// <summary>
		/// Constructs a new LivePage.
		/// </summary>
		public LivePage()
		{
			InitializeComponent();

			// Set before the DesignMode check so the designer also shows the placeholder.
			Frame = NotConnected;

			// Do nothing else if design time.
			if ( DesignMode )
			{
				return;
			}

			// Don't show the loading stuff.
			connection.Text = "";
			timestamp.Text = "";

			Image = Selrefen.Images.ImageManager.LoadImage( "Camera-48" );

			// ConnectionManager to get information about cameras.
			ConnectionManager cm = Startup.StartupMain.ConnectionManager;
			// Dispose removes these with freshly built delegates, which works because delegates
			// with the same target and method compare equal.
			cm.CameraInformationReceived += new CameraInformationEventHandler( this.ConnectionManager_CameraInformationReceived );
			cm.CameraFrameReceived += new CameraFrameEventHandler(ConnectionManager_CameraFrameReceived);
			cm.ConnectionRemoved += new EventHandler(ConnectionManager_ConnectionRemoved);
			cm.ConnectionFailed += new EventHandler( ConnectionManager_ConnectionFailed );
			cm.StatusChanged += new EventHandler( ConnectionManager_StatusChanged );
			Startup.StartupMain.MainForm.SelectedConnectionChanged += new EventHandler( MainForm_SelectedConnectionChanged );
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				Startup.StartupMain.MainForm.SelectedConnectionChanged -= new EventHandler( MainForm_SelectedConnectionChanged );

				ConnectionManager cm = Startup.StartupMain.ConnectionManager;
				cm.CameraFrameReceived -= new CameraFrameEventHandler(ConnectionManager_CameraFrameReceived);
				cm.CameraInformationReceived -= new CameraInformationEventHandler( this.ConnectionManager_CameraInformationReceived );
				cm.ConnectionRemoved -= new EventHandler(ConnectionManager_ConnectionRemoved);
				cm.ConnectionFailed -= new EventHandler( ConnectionManager_ConnectionFailed );
				cm.StatusChanged -= new EventHandler( ConnectionManager_StatusChanged );

				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      this.selector = new CameraSelector();
      this.preview = new Selrefen.Controls.FastImageBox();
      this.fastPanel1 = new Selrefen.Controls.FastPanel();
      this.getFrame = new System.Windows.Forms.Timer(this.components);
      this.fastPanel2 = new Selrefen.Controls.FastPanel();
      this.connection = new Selrefen.Controls.FastLabel();
      this.timestamp = new Selrefen.Controls.FastLabel();
      this.fastLabel1 = new Selrefen.Controls.FastLabel();
      this.help = new Selrefen.Controls.HelpManager(this.components);
      this.fastPanel1.SuspendLayout();
      this.fastPanel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // selector
      // 
      this.selector.BaseColor = System.Drawing.Color.Beige;
      this.selector.Dock = System.Windows.Forms.DockStyle.Fill;
      this.help.SetHelpUrl(this.selector, "#cameratoggle");
      this.selector.Location = new System.Drawing.Point(0, 0);
      this.selector.Name = "selector";
      this.selector.RoundRadius = 4;
      this.selector.Selected = null;
      this.selector.SelectedDevice = null;
      this.selector.SelectedIndex = -1;
      this.selector.Size = new System.Drawing.Size(352, 36);
      this.selector.TabIndex = 0;
      this.selector.Text = "No cameras active.";
      this.selector.SelectedChanged += new System.EventHandler(this.selector_SelectedChanged);
      // 
      // preview
      // 
      this.preview.Dock = System.Windows.Forms.DockStyle.Fill;
      this.preview.Image = null;
      this.preview.ImageSize = new System.Drawing.Size(0, 0);
      this.preview.Location = new System.Drawing.Point(0, 23);
      this.preview.Name = "preview";
      this.preview.Size = new System.Drawing.Size(352, 288);
      // 
      // fastPanel1
      // 
      this.fastPanel1.Controls.Add(this.selector);
      this.fastPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.fastPanel1.Location = new System.Drawing.Point(0, 344);
      this.fastPanel1.Name = "fastPanel1";
      this.fastPanel1.Size = new System.Drawing.Size(352, 36);
      this.fastPanel1.TabIndex = 2;
      // 
      // getFrame
      // 
      this.getFrame.Tick += new System.EventHandler(this.getFrame_Tick);
      // 
      // fastPanel2
      // 
      this.fastPanel2.Controls.Add(this.connection);
      this.fastPanel2.Controls.Add(this.timestamp);
      this.fastPanel2.Dock = System.Windows.Forms.DockStyle.Top;
      this.fastPanel2.DockPadding.Left = 8;
      this.fastPanel2.DockPadding.Right = 8;
      this.help.SetHelpUrl(this.fastPanel2, "#liveinfo");
      this.fastPanel2.Location = new System.Drawing.Point(0, 0);
      this.fastPanel2.Name = "fastPanel2";
      this.fastPanel2.Size = new System.Drawing.Size(352, 23);
      this.fastPanel2.TabIndex = 0;
      // 
      // connection
      // 
      this.connection.Dock = System.Windows.Forms.DockStyle.Fill;
      this.connection.Location = new System.Drawing.Point(8, 0);
      this.connection.Name = "connection";
      this.connection.Size = new System.Drawing.Size(221, 23);
      this.connection.TabIndex = 0;
      this.connection.Text = "localhost";
      // 
      // timestamp
      // 
      this.timestamp.AutoSize = true;
      this.timestamp.Dock = System.Windows.Forms.DockStyle.Right;
      this.timestamp.Location = new System.Drawing.Point(229, 0);
      this.timestamp.Name = "timestamp";
      this.timestamp.Size = new System.Drawing.Size(115, 23);
      this.timestamp.TabIndex = 1;
      this.timestamp.Text = "1/16/2005 10:45:13 AM";
      this.timestamp.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // fastLabel1
      // 
      this.fastLabel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.fastLabel1.Location = new System.Drawing.Point(0, 311);
      this.fastLabel1.Name = "fastLabel1";
      this.fastLabel1.Size = new System.Drawing.Size(352, 33);
      this.fastLabel1.TabIndex = 1;
      // 
      // LivePage
      // 
      this.BackColor = System.Drawing.Color.Plum;
      this.Controls.Add(this.preview);
      this.Controls.Add(this.fastLabel1);
      this.Controls.Add(this.fastPanel2);
      this.Controls.Add(this.fastPanel1);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.help.SetHelpUrl(this, "remoteliveoverview.html");
      this.Name = "LivePage";
      this.Size = new System.Drawing.Size(352, 380);
      this.Text = "Live";
      this.fastPanel1.ResumeLayout(false);
      this.fastPanel2.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion

		/// <summary>
		/// True only for a non-null bitmap that is not one of the five static message images.
		/// </summary>
		public bool ShouldDispose( Image frame )
		{
			return
			frame != null
			&& frame != Disconnected
			&& frame != Connecting
			&& frame != NotConnected
			&& frame != CannotView
			&& frame != NotMonitoring;
		}

		public Bitmap Frame
		{
			get
			{
				return _Frame;
			}
			set
			{
				// The old bitmap is disposed only after the preview points at the new one, so the
				// preview never draws a disposed image.
				Bitmap old = _Frame;
				_Frame = value;

				preview.Image = _Frame;

				if ( ShouldDispose( old ) )
				{
					old.Dispose();
				}
			}
		}

		/// <summary>
		/// Keeps the current selection if it is connected and on conn; otherwise selects the first
		/// connected camera on conn. If there is none, it falls back to the last connected camera
		/// in item order from another connection and switches the main form to that connection.
		/// </summary>
		public void SelectViableCamera( Connection conn )
		{
			if ( selector.Selected != null
			&& selector.SelectedDevice.IsConnected
			&& selector.SelectedDevice.Connection == conn )
			{
				RequestNextFrame();
				return;
			}

			CameraDevice first = null;
			foreach ( GelItem gi in selector.Items )
			{
				CameraDevice device = ( CameraDevice ) gi.Tag;
				if ( device.IsConnected )
				{
					if ( device.Connection != conn )
					{
						first = device;
						continue;
					}
					selector.SelectedDevice = device;
					RequestNextFrame();
					return;
				}
			}

			// The fallback is skipped if nothing was found, or if the page is hidden and not
			// polling.
			if ( first == null
			|| ( !getFrame.Enabled && !Visible ) )
			{
				return;
			}

			selector.SelectedDevice = first;
			connection.Text = first.Connection.Host;
			Startup.StartupMain.MainForm.SelectedConnection = first.Connection;
			RequestNextFrame();
		}

		public void SelectCamera( CameraDevice camera )
		{
			selector.SelectedDevice = camera;
		}

		private void selector_SelectedChanged(object sender, System.EventArgs e)
		{
			// An empty selection shows the placeholder. Any other selection shows Connecting until
			// its first frame arrives.
			if ( selector.Selected == null )
			{
				Frame = NotConnected;
				return;
			}

			connection.Text = selector.SelectedDevice.Connection.Host;
			Startup.StartupMain.MainForm.SelectedConnection = selector.SelectedDevice.Connection;

			Frame = Connecting;
			RequestNextFrame();
		}

		protected override void Showing()
		{
			// The timer is enabled before SelectViableCamera so that its fallback is allowed while
			// the page is still becoming visible.
			getFrame.Enabled = true;
			SelectViableCamera( Startup.StartupMain.MainForm.SelectedConnection );
			base.Showing();
		}

		protected override void Hiding()
		{
			getFrame.Enabled = false;
			base.Hiding();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			if ( Visible )
			{
				RequestNextFrame();
			}
		}

		/// <summary>
		/// Each call issues at most one frame request. The timer restarts only when a frame arrives
		/// or a message image needs periodic retry.
		/// </summary>
		public void RequestNextFrame()
		{
			// Turning the timer off first stops a tick from sending a second request while one is
			// still pending.
			getFrame.Enabled = false;

			if ( selector.Selected == null
			|| !Visible )
			{
				return;
			}

			if ( !selector.SelectedDevice.Connection.IsConnected )
			{
				timestamp.Text = "";
				Frame = NotConnected;
				return;
			}

			// A connected server with a disconnected camera leaves the timer off, so a later event
			// has to restart the requests.
			if ( !selector.SelectedDevice.IsConnected )
			{
				Frame = Disconnected;
				return;
			}

			// A manually inactive camera is polled every 10 seconds in case monitoring is
			// re-enabled.
			if ( selector.SelectedDevice.State == CameraConnectionState.ManualInactive )
			{
				timestamp.Text = "";
				Frame = NotMonitoring;
				getFrame.Interval = 10000;
				getFrame.Enabled = true;
				return;
			}

			// If the request throws, the timer stays off and the requests stop until another event
			// calls RequestNextFrame.
			try
			{
				selector.SelectedDevice.Connection.RequestFrame( selector.SelectedDevice );
				getFrame.Enabled = false;
			}
				// happens if they close the window or remotely reset the server.
			catch
			{
			}
		}

		private void getFrame_Tick(object sender, System.EventArgs e)
		{
			RequestNextFrame();
		}

		/// <summary>
		/// Updates the selector with the camera's new state. If nothing is selected, it tries to
		/// select a camera; if the camera is the selected one and connected, it refreshes the
		/// frame.
		/// </summary>
		private void ConnectionManager_CameraInformationReceived( object sender, CameraInformationEventArgs e )
		{
			// Update camera.
			selector.UpdateCamera( e.Camera );
			if ( e.Camera.State == CameraConnectionState.Removed )
			{
				selector.RemoveCamera( e.Camera );
			}

			if ( e.Camera.IsConnected )
			{
				selector.AddCamera( e.Camera );
			}

			if ( selector.SelectedDevice == null )
			{
				SelectViableCamera( Startup.StartupMain.MainForm.SelectedConnection );
			}
			else
			{
				if ( e.Camera == selector.SelectedDevice
				&& e.Camera.IsConnected )
				{
					RequestNextFrame();
				}
			}
		}

		private void ConnectionManager_CameraFrameReceived(object sender, CameraFrameEventArgs e)
		{
			// Frames for any camera but the selected one are disposed at once and ignored.
			if ( e.Camera != selector.SelectedDevice )
			{
				if ( e.Frame != null )
				{
					e.Frame.Dispose();
				}
				return;
			}

			// Default pacing of 30 ms between frames; the message branches below override it.
			getFrame.Interval = 30;

			if ( !e.CanView )
			{
				timestamp.Text = e.LocalTime.ToString();
				Frame = CannotView;
				if ( e.Frame != null )
				{
					e.Frame.Dispose();
				}
				getFrame.Interval = 10000;
				getFrame.Enabled = true;
				return;
			}

			// A MinValue time or a null frame means no image. A disconnected or connecting camera
			// is retried every second; any other state shows NotMonitoring and is retried every 10
			// seconds.
			if ( e.LocalTime == DateTime.MinValue
			|| e.Frame == null )
			{
				if ( e.Frame != null )
				{
					e.Frame.Dispose();
				}
				// Certain camera states are valid reasons for
				// no frame to have been set.
				if ( e.Camera.State == CameraConnectionState.Disconnected
				|| e.Camera.State == CameraConnectionState.Connecting )
				{
					if ( e.LocalTime > DateTime.MinValue )
					{
						timestamp.Text = e.LocalTime.ToString();
					}
					else
					{
						timestamp.Text = "";
					}
					Frame = Disconnected;
					getFrame.Interval = 1000;
					getFrame.Enabled = true;
				}
				else
				{
					timestamp.Text = "";
					Frame = NotMonitoring;
					getFrame.Interval = 10000;
					getFrame.Enabled = true;
				}
				return;
			}

			// Restarting the timer requests the next frame after 30 ms; the Frame setter disposes
			// the frame it replaces.
			getFrame.Enabled = true;
			timestamp.Text = e.LocalTime.ToString();
			Frame = e.Frame;
		}

		private void MainForm_SelectedConnectionChanged(object sender, EventArgs e)
		{
			SelectViableCamera( Startup.StartupMain.MainForm.SelectedConnection );
		}

		private void ConnectionManager_ConnectionRemoved(object sender, EventArgs e)
		{
			// Check items.
			// Stop using collection while removing.
			ArrayList del = new ArrayList( selector.Items );
			// Iterates over a copy so that removing items does not change the collection being
			// enumerated.
			foreach ( GelItem gi in del )
			{
				// Drops every camera that belongs to the connection raising the event.
				if ( ( ( CameraDevice ) gi.Tag ).Connection == sender )
				{
					selector.Items.Remove( gi );
				}
			}
		}

		private void ConnectionManager_ConnectionFailed(object sender, EventArgs e)
		{
			CameraDevice selected = selector.SelectedDevice;

			// Only the image changes here; the timer is left as it is.
			if ( selected != null
			&& selected.Connection == sender )
			{
				Frame = Disconnected;
			}
		}

		private void ConnectionManager_StatusChanged(object sender, System.EventArgs e)
		{
			Connection conn = ( Connection ) sender;
			Connection selected = Startup.StartupMain.MainForm.SelectedConnection;

			// Only the main form's selected connection triggers a refresh.
			if ( conn == selected )
			{
				RequestNextFrame();
			}
		}

		public override void ApplyColorSettings(ColorSettings colors)
		{
			ForeColor = colors.NormalTextColor;
			// The background uses the archive page color.
			BackColor = colors.ArchivePageColor;
		}
	}
}
