/*
 * Keeps the CameraDevice entries owned by one CameraInformation. Whenever OnSetResults runs, it
 * points every device in InnerList back at that owner through the device's _Camera field.
 */
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
    [CreationDate("12/4/2004")]
    [Author(Authors.CylaFen)]
    public class CameraDeviceCollection : SerializableObjectReferenceCollection
    {
        public CameraDeviceCollection(CameraInformation owner)
            : base(owner, typeof(CameraDevice))
        {
        }

        protected override void OnSetResults()
        {
            CameraInformation owner = (CameraInformation)Owner;
            foreach (CameraDevice device in InnerList)
            {
                device._Camera = owner;
            }
        }
    }
}
