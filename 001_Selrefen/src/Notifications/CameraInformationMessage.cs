using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
    /// <summary>
    /// Sends information for a camera along with the camera's connection state.
    /// </summary>
    [Serializable]
    [CreationDate("1/6/2005")]
    [Author(Authors.NateObnolia)]
    [NonCached]
    public class CameraInformationMessage : SerializableObject
    {
        private int _CameraID;
        private string _CameraName;
        private string _ScheduleText;
        private CameraConnectionState _State;

        protected CameraInformationMessage() : base()
        {
        }

        public CameraInformationMessage(int cameraID, string cameraName, string scheduleText, CameraConnectionState state) : base()
        {
            this._CameraID = cameraID;
            this._CameraName = cameraName;
            this._ScheduleText = scheduleText;
            this._State = state;
        }

        public int CameraID
        {
            get { return _CameraID; }
        }

        public string CameraName
        {
            get { return _CameraName; }
        }

        public string ScheduleText
        {
            get { return _ScheduleText; }
        }

        public CameraConnectionState State
        {
            get { return _State; }
        }
    }
}
