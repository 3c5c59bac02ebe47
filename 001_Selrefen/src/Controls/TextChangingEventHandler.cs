/*
 * Void handler signature taking the sender and TextChangingEventArgs.
 */
namespace Selrefen.Controls {
    public delegate void TextChangingEventHandler(object sender, TextChangingEventArgs e);
}
