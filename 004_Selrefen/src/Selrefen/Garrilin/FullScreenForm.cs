/*
 * Shows a VideoPlayback control maximized and borderless, with a transport bar docked at the
 * bottom. Assigning Video moves the control into the movie panel on the screen it was on and
 * subscribes to its pause and position events, which keep the play button and slider current.
 * Releasing the mouse on the slider seeks the video. Event picks the camera event whose file is
 * loaded and whose start time labels the position. Most members read Video, whose getter throws
 * until a control is assigned, so Video has to be set first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Selrefen.Controls;
using Selrefen.Garrilin;
using Selrefen.Images;

namespace Selrefen.Garrilin
{
	public class FullScreenForm : Form
	{
		private System.Windows.Forms.Panel movie;
		private Selrefen.Controls.GelBorderPanel gelBorderPanel1;
		private Selrefen.Controls.GelButton toStart;
		private Selrefen.Controls.GelButton repeat;
		private Selrefen.Controls.GelButton toEnd;
		private Selrefen.Controls.GelButton stopVideo;
		private Selrefen.Controls.GelButton fastForward;
		private Selrefen.Controls.GelSlider moviePosition;
		private System.Windows.Forms.Label timeStamp;
		private Selrefen.Controls.GelButton playPause;
		private Selrefen.Controls.CloseButton closeButton;
		private Selrefen.Controls.HintManager hints;
		private Selrefen.Controls.HelpManager help;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public FullScreenForm()
		{
			InitializeComponent();
			// Double clicks arrive as two single clicks, so each click on the form toggles pause
			// in OnClick. Selectable lets Focus in OnVisibleChanged take keyboard focus.
			SetStyle(ControlStyles.StandardDoubleClick, false);
			SetStyle(ControlStyles.Selectable, true);

			toStart.Image = ImageManager.LoadImage("ToStart");
			// Both bitmaps are kept so UpdatePlayButton can swap between them without reloading.
			_Play = ImageManager.LoadImage("Play");
			_Pause = ImageManager.LoadImage("Pause");
			playPause.Image = _Play;
			toEnd.Image = ImageManager.LoadImage("ToEnd");
			repeat.Image = ImageManager.LoadImage("Repeat");
			stopVideo.Image = ImageManager.LoadImage("Stop");
			fastForward.Image = ImageManager.LoadImage("FastForward");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				Cursor.Show();
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.movie = new System.Windows.Forms.Panel();
			this.gelBorderPanel1 = new Selrefen.Controls.GelBorderPanel();
			this.playPause = new Selrefen.Controls.GelButton();
			this.timeStamp = new System.Windows.Forms.Label();
			this.moviePosition = new Selrefen.Controls.GelSlider();
			this.toStart = new Selrefen.Controls.GelButton();
			this.repeat = new Selrefen.Controls.GelButton();
			this.toEnd = new Selrefen.Controls.GelButton();
			this.stopVideo = new Selrefen.Controls.GelButton();
			this.fastForward = new Selrefen.Controls.GelButton();
			this.closeButton = new Selrefen.Controls.CloseButton();
			this.hints = new Selrefen.Controls.HintManager(this.components);
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.gelBorderPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// movie
			// 
			this.movie.Dock = System.Windows.Forms.DockStyle.Fill;
			this.movie.Location = new System.Drawing.Point(0, 0);
			this.movie.Name = "movie";
			this.movie.Size = new System.Drawing.Size(597, 408);
			this.movie.TabIndex = 0;
			// 
			// gelBorderPanel1
			// 
			this.gelBorderPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.ParentOpaque;
			this.gelBorderPanel1.BaseColor = System.Drawing.Color.Beige;
			this.gelBorderPanel1.Controls.Add(this.playPause);
			this.gelBorderPanel1.Controls.Add(this.timeStamp);
			this.gelBorderPanel1.Controls.Add(this.moviePosition);
			this.gelBorderPanel1.Controls.Add(this.toStart);
			this.gelBorderPanel1.Controls.Add(this.repeat);
			this.gelBorderPanel1.Controls.Add(this.toEnd);
			this.gelBorderPanel1.Controls.Add(this.stopVideo);
			this.gelBorderPanel1.Controls.Add(this.fastForward);
			this.gelBorderPanel1.Controls.Add(this.closeButton);
			this.gelBorderPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.gelBorderPanel1.Location = new System.Drawing.Point(0, 408);
			this.gelBorderPanel1.Name = "gelBorderPanel1";
			this.gelBorderPanel1.Size = new System.Drawing.Size(597, 47);
			this.gelBorderPanel1.TabIndex = 1;
			this.gelBorderPanel1.Text = "gelBorderPanel1";
			// 
			// playPause
			// 
			this.playPause.BackColor = System.Drawing.SystemColors.Control;
			this.playPause.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.playPause, "#play");
			this.hints.SetHint(this.playPause, "Click to play the event");
			this.playPause.ImageIndex = 0;
			this.playPause.Location = new System.Drawing.Point(44, 8);
			this.playPause.Name = "playPause";
			this.playPause.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.playPause.Size = new System.Drawing.Size(60, 31);
			this.playPause.TabIndex = 1;
			this.playPause.ToggleButton = true;
			this.playPause.Click += new System.EventHandler(this.playPause_Click);
			// 
			// timeStamp
			// 
			this.timeStamp.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.timeStamp.BackColor = System.Drawing.Color.Transparent;
			this.timeStamp.Location = new System.Drawing.Point(425, 15);
			this.timeStamp.Name = "timeStamp";
			this.timeStamp.Size = new System.Drawing.Size(145, 19);
			this.timeStamp.TabIndex = 7;
			this.timeStamp.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// moviePosition
			// 
			this.moviePosition.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.moviePosition.GelBackColor = System.Drawing.Color.Beige;
			this.moviePosition.GelColor = System.Drawing.Color.CornflowerBlue;
			this.hints.SetHint(this.moviePosition, "Indicates the playback progress; click and drag to seek to a particular position");
			this.moviePosition.Location = new System.Drawing.Point(248, 15);
			this.moviePosition.Maximum = ((long)(100));
			this.moviePosition.Minimum = ((long)(0));
			this.moviePosition.Name = "moviePosition";
			this.moviePosition.SecondaryColor = System.Drawing.Color.Empty;
			this.moviePosition.SecondaryValue = 0;
			this.moviePosition.Size = new System.Drawing.Size(170, 17);
			this.moviePosition.TabIndex = 6;
			this.moviePosition.TabStop = false;
			this.moviePosition.Value = ((long)(0));
			this.moviePosition.ValueChanged += new System.EventHandler(this.moviePosition_ValueChanged);
			this.moviePosition.MouseUp += new System.Windows.Forms.MouseEventHandler(this.moviePosition_MouseUp);
			// 
			// toStart
			// 
			this.toStart.BackColor = System.Drawing.SystemColors.Control;
			this.toStart.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.toStart, "#previous");
			this.hints.SetHint(this.toStart, "Click to skip to the previous event");
			this.toStart.ImageIndex = 0;
			this.toStart.Location = new System.Drawing.Point(9, 8);
			this.toStart.Name = "toStart";
			this.toStart.Size = new System.Drawing.Size(31, 31);
			this.toStart.TabIndex = 0;
			this.toStart.Click += new System.EventHandler(this.toStart_Click);
			// 
			// repeat
			// 
			this.repeat.BackColor = System.Drawing.SystemColors.Control;
			this.repeat.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.repeat, "#repeat");
			this.hints.SetHint(this.repeat, "Click to toggle whether to repeat playback of the event");
			this.repeat.ImageIndex = 0;
			this.repeat.Location = new System.Drawing.Point(213, 8);
			this.repeat.Name = "repeat";
			this.repeat.Pushed = true;
			this.repeat.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.repeat.Size = new System.Drawing.Size(31, 31);
			this.repeat.TabIndex = 5;
			this.repeat.ToggleButton = true;
			this.repeat.Click += new System.EventHandler(this.repeat_Click);
			// 
			// toEnd
			// 
			this.toEnd.BackColor = System.Drawing.SystemColors.Control;
			this.toEnd.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.toEnd, "#next");
			this.hints.SetHint(this.toEnd, "Click to skip to the next event");
			this.toEnd.ImageIndex = 0;
			this.toEnd.Location = new System.Drawing.Point(178, 8);
			this.toEnd.Name = "toEnd";
			this.toEnd.Size = new System.Drawing.Size(31, 31);
			this.toEnd.TabIndex = 4;
			this.toEnd.Click += new System.EventHandler(this.toEnd_Click);
			// 
			// stopVideo
			// 
			this.stopVideo.BackColor = System.Drawing.SystemColors.Control;
			this.stopVideo.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.stopVideo, "#stop");
			this.hints.SetHint(this.stopVideo, "Click to stop playback of the event");
			this.stopVideo.ImageIndex = 0;
			this.stopVideo.Location = new System.Drawing.Point(143, 8);
			this.stopVideo.Name = "stopVideo";
			this.stopVideo.Size = new System.Drawing.Size(31, 31);
			this.stopVideo.TabIndex = 3;
			this.stopVideo.Click += new System.EventHandler(this.stopVideo_Click);
			// 
			// fastForward
			// 
			this.fastForward.BackColor = System.Drawing.SystemColors.Control;
			this.fastForward.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.fastForward, "#fastforward");
			this.hints.SetHint(this.fastForward, "Click to toggle fast-forward playback mode");
			this.fastForward.ImageIndex = 0;
			this.fastForward.Location = new System.Drawing.Point(108, 8);
			this.fastForward.Name = "fastForward";
			this.fastForward.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.fastForward.Size = new System.Drawing.Size(31, 31);
			this.fastForward.TabIndex = 2;
			this.fastForward.ToggleButton = true;
			this.fastForward.Click += new System.EventHandler(this.fastForward_Click);
			// 
			// closeButton
			// 
			this.closeButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.help.SetHelpUrl(this.closeButton, "#fullscreen");
			this.hints.SetHint(this.closeButton, "Click to close the full screen video");
			this.closeButton.Location = new System.Drawing.Point(573, 15);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(16, 16);
			this.closeButton.TabIndex = 8;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// FullScreenForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(597, 455);
			this.Controls.Add(this.movie);
			this.Controls.Add(this.gelBorderPanel1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.help.SetHelpUrl(this, "videonav.html");
			this.KeyPreview = true;
			this.Name = "FullScreenForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FullScreenForm";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.gelBorderPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private Bitmap _Play;
		private Bitmap _Pause;
		/// <summary>
		/// This is the screen holding the playback control when it was assigned; the form is moved
		/// there and maximized.
		/// </summary>
		private Screen _VideoScreen;
		private VideoPlayback _Video;

		/// <summary>
		/// Only a playing, unpaused video shows the Pause image with the button pushed. Paused or
		/// stopped shows Play with the button released.
		/// </summary>
		private void UpdatePlayButton()
		{
			if (Video.IsPlaying)
			{
				playPause.Image = Video.IsPaused ? _Play : _Pause;
				playPause.Pushed = !Video.IsPaused;
			}
			else
			{
				playPause.Image = _Play;
				playPause.Pushed = false;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Running the stop handler resets playback to position 0 before the window hides.
			stopVideo.PerformClick();
			Hide();
			base.OnClosing (e);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				Startup.StartupMain.Colors.Apply(gelBorderPanel1);
				Startup.StartupMain.Colors.Apply(closeButton);
				this.Focus();
			}
			else if (_Event != null)
			{
				// Hiding the form counts as having viewed the current event.
				_Event.Viewed = true;
			}
			base.OnVisibleChanged (e);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// The playback control gets the key first. Up, Down and Escape only act when it
			// declines the key.
			if (_Video != null && _Video.ProcessVideoKey(keyData))
				return true;

			if (keyData == Keys.Up)
			{
				toStart.PerformClick();
				return true;
			}
			if (keyData == Keys.Down)
			{
				toEnd.PerformClick();
				return true;
			}
			if (keyData == Keys.Escape)
			{
				closeButton.PerformClick();
				return true;
			}
			
			return base.ProcessDialogKey (keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// KeyPreview is on, so keys aimed at child controls pass through here and go to the
			// playback control too.
			if (_Video != null)
				e.Handled = _Video.ProcessVideoKey (e.KeyData);
			
			base.OnKeyDown (e);
		}
	
		public VideoPlayback Video
		{
			get
			{
				if (_Video == null)
					throw new ArgumentNullException("Video", "Video playback has not been enabled.");
				return _Video;
			}
			set
			{
				// Assigning the same control again only re-homes it on its current parent's
				// screen. The handlers are not added again, so they are never subscribed twice.
				// Going to Normal before setting Location and then Maximized makes the maximize
				// apply on that screen.
				if (value == _Video && value != null)
				{
					_VideoScreen = Screen.FromControl (value.Parent);
					WindowState = FormWindowState.Normal;
					Location = _VideoScreen.Bounds.Location;
					WindowState = FormWindowState.Maximized;
					_Video.Parent = movie;
					_Video.Dock = DockStyle.Fill;
					_Video.Visible = true;
					return;
				}

				// The old reference is kept so its handlers can be detached after it has been
				// disposed and replaced.
				VideoPlayback old = _Video;

				if (_Video != null)
					_Video.Dispose();
				
				_Video = value;

				if (value != null) 
				{
					_VideoScreen = Screen.FromControl (_Video);
					WindowState = FormWindowState.Normal;
					Location = _VideoScreen.Bounds.Location;
					WindowState = FormWindowState.Maximized;

					_Video.PauseChanged += new EventHandler(Video_PauseChanged);
					_Video.PositionChanged += new VideoPositionEventHandler(Video_PositionChanged);

					// The slider uses the video's own units, which moviePosition_ValueChanged
					// treats as 100-nanosecond ticks.
					moviePosition.Maximum = _Video.Duration;
					moviePosition.Value = _Video.Position;

					_Video.Parent = movie;
					_Video.Dock = DockStyle.Fill;
					_Video.Visible = true;
				}

				if (old != null)
				{
					old.PauseChanged -= new EventHandler(Video_PauseChanged);
					old.PositionChanged -= new VideoPositionEventHandler(Video_PositionChanged);
				}
			}
		}

		ObjectData.CameraEvent _Event;

		public ObjectData.CameraEvent Event
		{
			get { return _Event; }
			set
			{
				if (value == _Event)
					return;

				// The playing state is captured first, so playback restarts after the file is
				// swapped.
				bool isPlaying = Video.IsPlaying;

				_Event = value;
				// Reading Handle creates the playback control's window before FileName is changed.
				IntPtr tmpHandle = Video.Handle;
				if (_Event != null && Video.FileName != _Event.VideoFileName)
				{
					Video.Stop();
					Video.FileName = _Event.VideoFileName;
				}

				// With null arguments this refreshes the time label from the new event's start
				// time.
				moviePosition_ValueChanged (null, null);

				if (isPlaying)
					Video.Play();
			}
		}
		bool _CanPlay = true;
		public bool CanPlay { get { return _CanPlay; } }

		/// <summary>
		/// A click toggles pause only if a mouse press on the form came before it.
		/// </summary>
		bool _SeenMouseDown = false;
		protected override void OnMouseDown(MouseEventArgs e)
		{
			_SeenMouseDown = true;
			base.OnMouseDown (e);
		}
		protected override void OnClick(System.EventArgs e)
		{
			if (_SeenMouseDown)
			{
				Video.IsPaused = !Video.IsPaused;
				UpdatePlayButton ();
			}
			_SeenMouseDown = false;
			base.OnClick (e);
		}

		private void toStart_Click(object sender, System.EventArgs e)
		{
			PreviousEventClick?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler PreviousEventClick;

		private void toEnd_Click(object sender, System.EventArgs e)
		{
			NextEventClick?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler NextEventClick;

		private void playPause_Click(object sender, System.EventArgs e)
		{
			if (playPause.Pushed)
				Video.Play();
			else
				Video.Pause();
			UpdatePlayButton ();
		}

		private void fastForward_Click(object sender, System.EventArgs e)
		{
			if (_Video == null)
				return;

			// Speed is 4 while the button is pushed and 1 when it is released.
			_Video.Speed = fastForward.Pushed ? 4 : 1;

			FastForwardClick?.Invoke(this, EventArgs.Empty);
		}

		public bool FastForward
		{
			get { return fastForward.Pushed; }
			// The setter runs the click handler, so the speed changes and FastForwardClick is
			// raised.
			set { fastForward.Pushed = value; fastForward_Click (fastForward, EventArgs.Empty); }
		}
		public event EventHandler FastForwardClick;

		private void stopVideo_Click(object sender, System.EventArgs e)
		{
			if (_Video == null)
				return;

			_Video.Stop();
			UpdatePlayButton ();
			// Position goes back to 0 after stopping, so the next play starts from the beginning.
			Video.Position = 0;
		}

		private void repeat_Click(object sender, System.EventArgs e)
		{
			// RepeatClick is raised on every click. The file is reloaded only when an event is set
			// and the video is playing but paused.
			RepeatClick?.Invoke(this, EventArgs.Empty);
			if (_Event == null)
				return;
			if (!_Video.IsPlaying)
				return;
			if (!_Video.IsPaused)
				return;

			_Video.FileName = _Event.VideoFileName;
		}

		public bool RepeatVideo
		{
			get { return repeat.Pushed; }
			set { repeat.Pushed = value; }
		}

		public event EventHandler RepeatClick;

		private void moviePosition_ValueChanged(object sender, System.EventArgs e)
		{
			// For example, a Value of 600,000,000 becomes 60,000 ms, which shows as "01:00" when
			// no event is set.
			TimeSpan ts = TimeSpan.FromMilliseconds (moviePosition.Value / 10000.0);
			if (_Event != null)
				timeStamp.Text = Selrefen.Controls.ControlUtils.DateTimeToRelativeString (_Event.StartTime + ts);
			else
				timeStamp.Text = string.Format ("{0}:{1}", ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
		}

		private void Video_PauseChanged(object sender, EventArgs e)
		{
			UpdatePlayButton();
		}

		/// <summary>
		/// This flag stops the slider and the video from updating each other in a loop.
		/// </summary>
		bool _UpdatingPosition = false;

		private void Video_PositionChanged(object sender, Selrefen.Controls.VideoPositionEventArgs e)
		{
			// While the user drags the thumb with the left button, position updates are ignored so
			// the thumb stays under the mouse.
			if (moviePosition.Capture && Control.MouseButtons == MouseButtons.Left)
				return;
			if (_UpdatingPosition)
				return;

			_UpdatingPosition = true;
			try
			{
				moviePosition.Maximum = Video.Duration;
				moviePosition.Value = Video.Position;
			}
			finally { _UpdatingPosition = false; }
		}

		private void moviePosition_MouseUp(object sender, MouseEventArgs e)
		{
			if (_Video == null)
				return;

			if (_UpdatingPosition)
				return;
			
			_UpdatingPosition = true;
			try
			{
				// Any exception from seeking is discarded, and the slider keeps the value it was
				// dropped at.
				Video.Position = moviePosition.Value;
			}
			catch {}
			finally { _UpdatingPosition = false; }
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			stopVideo.PerformClick();
			// Playback stops before full screen is turned off. This throws if Video was never
			// assigned.
			Video.FullScreen = false;
		}
	}
}
