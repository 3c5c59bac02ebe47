/*
 * Pairs a camera event with an attachment name. Whenever null is set, the name falls back to the
 * event's video file name without its extension.
 */
using System;

using System.IO;

using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
    public class CameraEventAttachment
    {
        private CameraEvent     _Event;

        private String          _AttachmentName;

        public CameraEventAttachment(CameraEvent evt)
        {
            _Event = evt;
            // Goes through the setter, so the fallback name applies at construction.
            AttachmentName = null;
        }

        public CameraEvent Event
        {
            get { return _Event; }
        }

        public String AttachmentName
        {
            get { return _AttachmentName; }
            set
            {
                if (value == null)
                {
                    value = Path.GetFileNameWithoutExtension(_Event.VideoFileName);
                }

                _AttachmentName = value;
            }
        }
    }
}
