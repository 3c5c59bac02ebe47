/*
 * Void handler signature taking the raising object and DismissedEventArgs.
 */
namespace Selrefen.Notifications {
    public delegate void DismissedEventHandler(object sender, DismissedEventArgs e);
}
