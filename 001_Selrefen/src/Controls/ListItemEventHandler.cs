/*
 * Void handler signature taking the raising object and ListItemEventArgs.
 */
namespace Selrefen.Controls {
    public delegate void ListItemEventHandler(object sender, ListItemEventArgs e);
}
