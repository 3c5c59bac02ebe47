using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
    /// <summary>
    /// Requests that the server start sending frames for a camera.
    /// </summary>
    [Serializable]
    [Author(Authors.NateObnolia)]
    [CreationDate("1/6/2005")]
    [NonCached]
    public class CameraFrameRequestMessage : SerializableObject
    {
        private int _CameraID;

        protected CameraFrameRequestMessage() : base()
        {
        }

        public CameraFrameRequestMessage(int cameraID) : base()
        {
            this._CameraID = cameraID;
        }

        public int CameraID
        {
            get { return _CameraID; }
        }
    }
}
