/*
 * Void handler signature taking the sender and ListItemCompareEventArgs.
 */
namespace Selrefen.Controls {
    public delegate void ListItemCompareEventHandler(object sender, ListItemCompareEventArgs e);
}
