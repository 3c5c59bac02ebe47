using System;
using System.Windows.Forms;

using System.Security.Permissions;

namespace Selrefen.Controls
{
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
        public Boolean Repeat
        {
            get { return _Repeat; }
            set { _Repeat = value; }
        }
    }
}
