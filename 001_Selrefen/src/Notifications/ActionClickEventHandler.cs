/*
 * Void handler signature taking the raising object and ActionClickEventArgs.
 */
namespace Selrefen.Notifications {
    public delegate void ActionClickEventHandler(object sender, ActionClickEventArgs e);

}
