/*
 * The player of an event's video: VideoPlayback shows the file named by FileName, frame by frame
 * through the stand-in ASF reader, at the chosen Speed; positions and the duration are in 100 ns
 * units. IsPlaying stays true while paused. When the end is reached PlaybackComplete is raised and
 * the video starts over if a handler set Repeat. FullScreen false puts the control back on the
 * parent it had when FullScreen was set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Security.Permissions;

using Selrefen.DirectShow.WindowsMedia;

namespace Selrefen.Controls
{
    public delegate void VideoPositionEventHandler(object sender, VideoPositionEventArgs e);
    public delegate void RepeatEventHandler(object sender, RepeatEventArgs e);

    /// <summary>
    /// A windows-forms control that plays a video: a 40 ms timer moves the position by the
    /// wall-clock time elapsed, scaled by Speed, and every move goes through SetPosition.
    /// SetPosition clamps the position, loads a new bitmap only when the frame index changes, and
    /// raises PositionChanged. OnPaint draws the current bitmap letterboxed on the background
    /// colour.
    /// </summary>
    public class VideoPlayback : Control
    {
        private AsfReader _Reader;
        private string _FileName;
        private Bitmap _Frame;
        /// <summary>
        /// A value of -1 means no frame is loaded; SetPosition compares against it so that it reads
        /// a frame only when the index changes.
        /// </summary>
        private int _FrameIndex = -1;
        private long _Position;
        private double _Speed = 1;
        private bool _IsPlaying, _IsPaused, _FullScreen;
        private Control _NormalParent;
        /// <summary>
        /// The wall-clock time of the last tick or of the last Play call. OnTick advances the
        /// position by the time measured since then, not by the timer interval, so ticks that
        /// arrive late do not slow playback.
        /// </summary>
        private DateTime _LastTick;
        private Timer _Timer = new Timer();

        public event EventHandler PauseChanged;
        public event VideoPositionEventHandler PositionChanged;
        public event RepeatEventHandler PlaybackComplete;
        public event EventHandler FullScreenChanged;

        public VideoPlayback()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            _Timer.Interval = 40;
            _Timer.Tick += new EventHandler(OnTick);
        }

        public static TimeSpan ConvertToTimeSpan(long position)
        {
            return new TimeSpan(position);
        }

        public string FileName
        {
            get { return _FileName; }
            set
            {
                // Stopping first means a newly assigned file always starts in the stopped state.
                Stop();
                if (_Reader != null)
                    _Reader.Dispose();
                _Reader = null;
                _FileName = value;
                // A null or missing file leaves _Reader null, so Duration is 0 and Play returns at
                // once.
                if (value != null && System.IO.File.Exists(value))
                    _Reader = new AsfReader(value);
                // Resetting the index makes SetPosition(0) read the new reader's first frame even
                // if the old file was showing frame 0.
                _FrameIndex = -1;
                SetPosition(0);
            }
        }

        public long Duration
        {
            get { return _Reader == null ? 0 : _Reader.Duration; }
        }

        public long Position
        {
            get { return _Position; }
            set { SetPosition(value); }
        }

        public double Speed
        {
            get { return _Speed; }
            // The value is not validated; OnTick multiplies elapsed ticks by it. For example, 40
            // ms is 400,000 ticks, which advances the position by 800,000 at speed 2.
            set { _Speed = value; }
        }

        public bool IsPlaying
        {
            get { return _IsPlaying; }
        }

        public bool IsPaused
        {
            get { return _IsPaused; }
            set
            {
                // Setting this to false on a stopped control starts playback, because it calls
                // Play.
                if (value)
                    Pause();
                else
                    Play();
            }
        }

        public void Play()
        {
            // Play does nothing without a file or while playback is already running; on a paused
            // control it resumes.
            if (_Reader == null || (_IsPlaying && !_IsPaused))
                return;
            // Only a fresh start at or past the end rewinds; resuming from pause keeps the current
            // position.
            if (!_IsPlaying && _Position >= Duration)
                SetPosition(0);
            _IsPlaying = true;
            _IsPaused = false;
            // Reset here so that time spent paused or stopped is not added on the next tick.
            _LastTick = DateTime.Now;
            _Timer.Start();
            OnPauseChanged();
        }

        public void Pause()
        {
            if (!_IsPlaying || _IsPaused)
                return;
            _IsPaused = true;
            _Timer.Stop();
            OnPauseChanged();
        }

        public void Stop()
        {
            if (!_IsPlaying)
                return;
            _IsPlaying = false;
            _IsPaused = false;
            _Timer.Stop();
            OnPauseChanged();
        }

        public bool FullScreen
        {
            get { return _FullScreen; }
            set
            {
                if (value == _FullScreen)
                    return;
                _FullScreen = value;
                // Turning full screen on only records the parent; the setter does not move the
                // control itself.
                if (value)
                    _NormalParent = Parent;
                else if (_NormalParent != null)
                {
                    Parent = _NormalParent;
                    // On restore, the control fills the recorded parent, whatever its Dock value
                    // was before.
                    Dock = DockStyle.Fill;
                }
                if (FullScreenChanged != null)
                    FullScreenChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Space plays or pauses, Left and Right seek five seconds.</summary>
        public bool ProcessVideoKey(Keys key)
        {
            switch (key)
            {
                case Keys.Space:
                    if (_IsPlaying && !_IsPaused)
                        Pause();
                    else
                        Play();
                    return true;
                case Keys.Left:
                    // Five seconds is 50,000,000 units. SetPosition clamps the result to
                    // 0..Duration, and seeking leaves the play state unchanged.
                    SetPosition(_Position - TimeSpan.TicksPerSecond * 5);
                    return true;
                case Keys.Right:
                    SetPosition(_Position + TimeSpan.TicksPerSecond * 5);
                    return true;
            }
            return false;
        }

        private void OnTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // For example, with _Position 1,000,000, 45 ms elapsed (450,000 ticks) and Speed 1,
            // the new position is 1,450,000.
            long position = _Position + (long)((now - _LastTick).Ticks * _Speed);
            _LastTick = now;
            if (position < Duration)
            {
                SetPosition(position);
                return;
            }
            // The position is pinned to the end before the handler runs, so listeners see the
            // final position.
            SetPosition(Duration);
            RepeatEventArgs args = new RepeatEventArgs();
            if (PlaybackComplete != null)
                PlaybackComplete(this, args);
            // _IsPlaying is checked because a PlaybackComplete handler may already have called
            // Stop.
            if (args.Repeat && _IsPlaying)
                SetPosition(0);
            else
                Stop();
        }

        private void SetPosition(long position)
        {
            // Without a reader, Duration is 0, so every position clamps to 0.
            position = Math.Max(0, Math.Min(position, Duration));
            _Position = position;
            int index = _Reader == null ? -1 : _Reader.FrameAt(position);
            if (index != _FrameIndex)
            {
                _FrameIndex = index;
                Bitmap old = _Frame;
                // The new bitmap is assigned before the old one is disposed, so _Frame never
                // refers to a disposed image.
                _Frame = index < 0 ? null : _Reader.ReadFrame(index);
                if (old != null)
                    old.Dispose();
                Invalidate();
            }
            // This event fires on every call, including each tick, even when the frame did not
            // change.
            if (PositionChanged != null)
                PositionChanged(this, new VideoPositionEventArgs(position));
        }

        private void OnPauseChanged()
        {
            if (PauseChanged != null)
                PauseChanged(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (_Frame == null || _Frame.Width == 0 || _Frame.Height == 0)
                return;
            // The frame is fitted inside the client area with its aspect ratio kept. For example,
            // a 640x480 frame in an 800x400 area gets scale min(1.25, 0.833) = 0.833, so it is
            // drawn at 533x400 with a left offset of 133.
            double scale = Math.Min((double)ClientSize.Width / _Frame.Width, (double)ClientSize.Height / _Frame.Height);
            int width = (int)(_Frame.Width * scale), height = (int)(_Frame.Height * scale);
            e.Graphics.DrawImage(_Frame, (ClientSize.Width - width) / 2, (ClientSize.Height - height) / 2, width, height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer here stops further ticks from reaching the disposed reader.
                _Timer.Dispose();
                if (_Reader != null)
                    _Reader.Dispose();
                _Reader = null;
                if (_Frame != null)
                    _Frame.Dispose();
                _Frame = null;
            }
            base.Dispose(disposing);
        }
    }

    public class VideoPositionEventArgs : EventArgs
    {
        private long _Position;
        public VideoPositionEventArgs(long position)
        {
            _Position = position;
        }
        public long Position { get { return _Position; } }
        public TimeSpan TimePosition
        {
            get { return VideoPlayback.ConvertToTimeSpan(_Position); }
        }
    }
    public class RepeatEventArgs : EventArgs
    {
        private bool _Repeat;
        public RepeatEventArgs()
        {
        }
        /// <summary>
        /// Repeat defaults to false, so playback stops at the end unless a handler sets it.
        /// </summary>
        public Boolean Repeat
        {
            get { return _Repeat; }
            set { _Repeat = value; }
        }
    }
}
