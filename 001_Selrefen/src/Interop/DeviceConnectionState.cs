namespace Selrefen.Interop
{
    public enum DeviceConnectionState
    {
        /// <summary>
        /// Either the device was physically connected or the device has been 
        /// successfully mounted by an IFilterDriver and is available for access. 
        /// The device is logically connected and available after this event.
        /// </summary>
        Connected = 0x8000,

        /// <summary>
        /// Some driver or application is requesting permission to physically disconnect the device. To remove 
        /// the logical connection from the device, an IFilterDriver or application can
        /// </summary>
        QueryDisconnect = 0x8001,

        /// <summary>
        /// Another application or driver has denied permission to remove the 
        /// logical connection for the device. The device is still logically connected and remains accessible in this event.
        /// </summary>
        QueryDisconnectFailed = 0x8002,

        /// <summary>
        /// If the refcount drops to 0, the driver immediately schedules the removal of 
        /// the logical connection. To prevent the device from being physically disconnected 
        /// before the operation is completed, any references to the device should be released at this moment. 
        /// The device is being logically disconnected.
        /// </summary>
        Disconnecting = 0x8003,

        /// <summary>
        /// The device should no longer have any references. The device is no longer available.
        /// </summary>
        Disconnected = 0x8004
    }
}
