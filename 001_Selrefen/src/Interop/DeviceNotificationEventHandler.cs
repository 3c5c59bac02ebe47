/*
 * Void handler signature taking the sender and DeviceNotificationEventArgs.
 */
namespace Selrefen.Interop {
    public delegate void DeviceNotificationEventHandler(object sender, DeviceNotificationEventArgs e);
}
