/*
 * Event argument types carry camera information, frames and event-response messages to handlers,
 * and CameraDevice holds one camera's connection, ID, name, schedule text and connection state.
 * CameraFrameEventArgs writes its state onto the CameraDevice it receives, so everyone holding
 * that instance sees the new state. CameraDevice instances sort by name.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Notifications = Selrefen.Notifications;

namespace Garrilin.Remote
{
    #region Events

    public class CameraInformationEventArgs : EventArgs
    {
        private CameraDevice _Camera;

        public CameraInformationEventArgs(CameraDevice camera)
        {
            _Camera = camera;
        }

        public CameraDevice Camera
        {
            get { return _Camera; }
        }
    }

    public class CameraFrameEventArgs: CameraInformationEventArgs
    {
        private DateTime _LocalTime;
        private Bitmap _Frame;
        private bool _CanView;

        public CameraFrameEventArgs(CameraDevice camera, Notifications.CameraConnectionState state, DateTime localTime, Bitmap frame, bool canView)
            : base(camera)
        {
            // The base constructor has already stored the camera, so this sets the state on that
            // shared instance rather than on a copy held by the event args; a null camera throws a
            // NullReferenceException here.
            Camera.State = state;
            _Frame = frame;
            _LocalTime = localTime;
            _CanView = canView;
        }

        public DateTime LocalTime { get { return _LocalTime; } }

        public Bitmap Frame { get { return _Frame; } }
        
        public bool CanView { get { return _CanView; } }
    }

    public class CameraEventResponseArgs : EventArgs
    {
        private Notifications.CameraEventResponseMessage _Message;

        public CameraEventResponseArgs(Notifications.CameraEventResponseMessage msg)
        {
            _Message = msg;
        }

        public Notifications.CameraEventResponseMessage Message { get { return _Message; } }
    }

    #endregion

    public class CameraDevice : IComparable
    {
        private Connection _Connection;
        private int _CameraID;
        private string _Name;
        private Notifications.CameraConnectionState _State;
        private string _ScheduleText;

        public CameraDevice(Connection connection, int cameraID, string name, string scheduleText, Notifications.CameraConnectionState state)
        {
            _Connection = connection;
            _CameraID = cameraID;
            _Name = name;
            _ScheduleText = scheduleText;
            _State = state;
        }

        public Connection Connection { get { return _Connection; } }

        public int CameraID { get { return _CameraID; } }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public Notifications.CameraConnectionState State
        {
            get { return _State; }
            set { _State = value; }
        }

        /// <summary>
        /// Only the Removed state counts as disconnected; every other state value returns true.
        /// </summary>
        public bool IsConnected { get { return _State != Notifications.CameraConnectionState.Removed; } }

        public string ScheduleText
        {
            get { return _ScheduleText; }
            set { _ScheduleText = value; }
        }

        public override string ToString()
        {
            // Returns the name as stored, which can be null if a null name was passed in or
            // assigned.
            return _Name;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Culture-sensitive comparison of names, where a null name sorts before any non-null
            // one; an argument that is not a CameraDevice throws InvalidCastException, and a null
            // argument throws NullReferenceException.
            return String.Compare(_Name, ((CameraDevice)obj)._Name);
        }

        #endregion
    }
}
