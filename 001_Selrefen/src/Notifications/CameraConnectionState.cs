/*
 * Camera connection states; Removed is -1, below Disconnected at 0, Connecting 5.
 */
namespace Selrefen.Notifications
{
    public enum CameraConnectionState
    {
        Removed = -1,
        Disconnected = 0,
        ManualActive = 1,
        ManualInactive = 2,
        ScheduledActive = 3,
        ScheduledInactive = 4,
        Connecting = 5
    }
}
