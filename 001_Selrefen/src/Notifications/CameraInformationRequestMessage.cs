using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
    /// <summary>
    /// Requests information on all cameras.
    /// </summary>
    [Serializable]
    [CreationDate("1/6/2005")]
    [Author(Authors.NateObnolia)]
    [NonCached]
    public class CameraInformationRequestMessage : SerializableObject
    {
        public CameraInformationRequestMessage() : base()
        {
        }
    }
}
