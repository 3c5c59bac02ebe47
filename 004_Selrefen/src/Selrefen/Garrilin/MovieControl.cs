/*
 * The event player of the Monitor tab: a gel panel showing the displayed event's video above a row
 * of buttons (previous, play/pause, fast-forward, stop, next, repeat, full screen, and delete on the
 * right). Full screen lends the video to a FullScreenForm, which has the same buttons and a seek
 * bar. With AutoPlay each newly displayed event starts playing; Stop ends AutoPlay. At the end of a
 * video PlaybackComplete lets the page choose whether playback goes on (Repeat).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Controls;
using Selrefen.DirectShow.WindowsMedia;
using Selrefen.Images;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin {
	public class MovieControl : GelBorderPanel {
		private const int ButtonSize = 31;

		private Panel screen;
		private VideoPlayback video;
		private GelButton previous;
		private GelButton playPause;
		private GelButton fastForward;
		private GelButton stopVideo;
		private GelButton next;
		private GelButton repeat;
		private GelButton fullScreen;
		private GelButton deleteEvent;
		private HintManager hints;
		private HelpManager help;

		private Bitmap _Play;
		private Bitmap _Pause;
		private CameraEvent _Event;
		private FullScreenForm _FullScreenForm;
		private bool _AutoPlay;
		private bool _FastMode;
		private bool _WasPlaying;

		public event EventHandler DeleteEventClick;
		public event EventHandler AutoPlayChanged;
		public event EventHandler NextEventClick;
		public event EventHandler PreviousEventClick;
		public event EventHandler PlaybackStarted;
		public event EventHandler PlaybackStopped;
		public event RepeatEventHandler PlaybackComplete;

		public MovieControl() {
			hints = new HintManager();
			help = new HelpManager();

			screen = new Panel();
			screen.BackColor = Color.Black;
			screen.Parent = this;
			video = new VideoPlayback();
			video.Dock = DockStyle.Fill;
			video.Parent = screen;
			video.PauseChanged += new EventHandler(video_PauseChanged);
			video.PlaybackComplete += new RepeatEventHandler(video_PlaybackComplete);
			video.FullScreenChanged += new EventHandler(video_FullScreenChanged);

			_Play = ImageManager.LoadImage("Play");
			_Pause = ImageManager.LoadImage("Pause");
			previous = AddButton("ToStart", "#previous", "Click to skip to the previous event", new EventHandler(previous_Click));
			playPause = AddButton("Play", "#play", "Click to play the event", new EventHandler(playPause_Click));
			playPause.Width = 45;
			fastForward = AddButton("FastForward", "#fastforward", "Click to toggle fast-forward playback mode", new EventHandler(fastForward_Click));
			fastForward.ToggleButton = true;
			stopVideo = AddButton("Stop", "#stop", "Click to stop playback of the event", new EventHandler(stopVideo_Click));
			next = AddButton("ToEnd", "#next", "Click to skip to the next event", new EventHandler(next_Click));
			repeat = AddButton("Repeat", "#repeat", "Click to toggle whether to repeat playback of the event", null);
			repeat.ToggleButton = true;
			repeat.Pushed = true;
			fullScreen = AddButton("WhiteMax", "#fullscreen", "Click to watch the event full screen", new EventHandler(fullScreen_Click));
			deleteEvent = AddButton(null, "#deleteevent", "Click to delete this event", new EventHandler(deleteEvent_Click));
			deleteEvent.Text = "Delete";
			deleteEvent.Width = 65;
		}

		private GelButton AddButton(string image, string helpUrl, string hint, EventHandler click) {
			GelButton button = new GelButton();
			if (image != null)
				button.Image = ImageManager.LoadImage(image);
			button.BaseColor = Color.Beige;
			button.PushedColor = Color.CornflowerBlue;
			button.Size = new Size(ButtonSize, ButtonSize);
			help.SetHelpUrl(button, helpUrl);
			hints.SetHint(button, hint);
			if (click != null)
				button.Click += click;
			button.Parent = this;
			return button;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				video.FullScreen = false;
				if (_FullScreenForm != null) {
					_FullScreenForm.Dispose();
					_FullScreenForm = null;
				}
				hints.Dispose();
				help.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnLayout(LayoutEventArgs e) {
			base.OnLayout(e);
			if (deleteEvent == null)
				return;
			Padding p = Padding;
			int top = Height - p.Bottom - ButtonSize;
			screen.SetBounds(p.Left, p.Top, Math.Max(0, Width - p.Horizontal), Math.Max(0, top - 6 - p.Top));
			int x = p.Left;
			foreach (GelButton button in new GelButton[] { previous, playPause, fastForward, stopVideo, next, repeat, fullScreen }) {
				button.SetBounds(x, top, button.Width, ButtonSize);
				x += button.Width + 4;
			}
			deleteEvent.SetBounds(Width - p.Right - deleteEvent.Width, top, deleteEvent.Width, ButtonSize);
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CameraEvent DisplayEvent {
			get { return _Event; }
			set {
				if (value == _Event)
					return;
				_Event = value;
				video.FileName = value == null ? null : value.VideoFileName;
				if (value != null && video.FullScreen)
					_FullScreenForm.Event = value;
				if (value != null && _AutoPlay)
					Play();
			}
		}

		public bool IsPlaying {
			get { return video.IsPlaying && !video.IsPaused; }
		}

		[DefaultValue(false)]
		public bool AutoPlay {
			get { return _AutoPlay; }
			set {
				if (value == _AutoPlay)
					return;
				_AutoPlay = value;
				if (AutoPlayChanged != null)
					AutoPlayChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>Fast-forward playback, at four times the normal speed.</summary>
		[DefaultValue(false)]
		public bool FastMode {
			get { return _FastMode; }
			set {
				if (value == _FastMode)
					return;
				_FastMode = value;
				video.Speed = value ? 4 : 1;
				fastForward.Pushed = value;
				if (_FullScreenForm != null && _FullScreenForm.FastForward != value)
					_FullScreenForm.FastForward = value;
			}
		}

		[DefaultValue(false)]
		public bool FullScreen {
			get { return video.FullScreen; }
			set {
				if (value)
					ShowFullScreen();
				else
					video.FullScreen = false;
			}
		}

		public Size VideoSize {
			get {
				if (_Event == null)
					return Size.Empty;
				AsfFileInfo info = new AsfFileInfo(_Event.VideoFileName);
				return new Size(info.Width, info.Height);
			}
		}

		public string DeleteText {
			get { return deleteEvent.Text; }
			set { deleteEvent.Text = value; }
		}

		public void Play() {
			if (_Event != null)
				video.Play();
		}

		public void Pause() {
			video.Pause();
		}

		public void Stop() {
			video.Stop();
			video.Position = 0;
			AutoPlay = false;
		}

		/// <summary>Closes the displayed video's file, so that it can be moved or deleted.</summary>
		public void ReleaseFiles() {
			video.FileName = null;
			_Event = null;
		}

		public bool ProcessVideoKey(Keys key) {
			if (_Event == null)
				return false;
			return video.ProcessVideoKey(key);
		}

		private void ShowFullScreen() {
			if (_Event == null || video.FullScreen)
				return;
			if (_FullScreenForm == null) {
				_FullScreenForm = new FullScreenForm();
				_FullScreenForm.PreviousEventClick += new EventHandler(previous_Click);
				_FullScreenForm.NextEventClick += new EventHandler(next_Click);
				_FullScreenForm.FastForwardClick += new EventHandler(FullScreen_FastForwardClick);
				_FullScreenForm.RepeatClick += new EventHandler(FullScreen_RepeatClick);
				_FullScreenForm.Closing += new CancelEventHandler(FullScreen_Closing);
			}
			video.FullScreen = true;
			_FullScreenForm.Video = video;
			_FullScreenForm.Event = _Event;
			_FullScreenForm.FastForward = _FastMode;
			_FullScreenForm.RepeatVideo = repeat.Pushed;
			_FullScreenForm.Show();
		}

		private void video_FullScreenChanged(object sender, EventArgs e) {
			if (!video.FullScreen && _FullScreenForm != null)
				_FullScreenForm.Hide();
		}

		private void FullScreen_Closing(object sender, CancelEventArgs e) {
			// The form goes with its window: the video comes home first, and a new form is made
			// next time.
			_FullScreenForm = null;
			video.FullScreen = false;
		}

		private void FullScreen_FastForwardClick(object sender, EventArgs e) {
			FastMode = ((FullScreenForm)sender).FastForward;
		}

		private void FullScreen_RepeatClick(object sender, EventArgs e) {
			repeat.Pushed = ((FullScreenForm)sender).RepeatVideo;
		}

		private void video_PauseChanged(object sender, EventArgs e) {
			bool playing = IsPlaying;
			playPause.Image = playing ? _Pause : _Play;
			playPause.Pushed = playing;
			if (playing && PlaybackStarted != null)
				PlaybackStarted(this, EventArgs.Empty);
			if (_WasPlaying && !video.IsPlaying && PlaybackStopped != null)
				PlaybackStopped(this, EventArgs.Empty);
			_WasPlaying = video.IsPlaying;
		}

		private void video_PlaybackComplete(object sender, RepeatEventArgs e) {
			e.Repeat = repeat.Pushed || _AutoPlay;
			if (PlaybackComplete != null)
				PlaybackComplete(this, e);
		}

		private void previous_Click(object sender, EventArgs e) {
			if (PreviousEventClick != null)
				PreviousEventClick(this, EventArgs.Empty);
		}

		private void next_Click(object sender, EventArgs e) {
			if (NextEventClick != null)
				NextEventClick(this, EventArgs.Empty);
		}

		private void playPause_Click(object sender, EventArgs e) {
			if (IsPlaying)
				Pause();
			else
				Play();
		}

		private void fastForward_Click(object sender, EventArgs e) {
			FastMode = fastForward.Pushed;
		}

		private void stopVideo_Click(object sender, EventArgs e) {
			Stop();
		}

		private void fullScreen_Click(object sender, EventArgs e) {
			FullScreen = true;
		}

		private void deleteEvent_Click(object sender, EventArgs e) {
			if (DeleteEventClick != null)
				DeleteEventClick(this, EventArgs.Empty);
		}
	}
}
