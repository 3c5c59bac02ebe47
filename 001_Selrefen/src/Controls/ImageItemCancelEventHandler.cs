/*
 * Void handler signature taking the sender and ImageItemCancelEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void ImageItemCancelEventHandler(object sender, ImageItemCancelEventArgs e);
}
