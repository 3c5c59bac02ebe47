/*
 * Void handler signature taking the raising object and ImageItemEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void ImageItemEventHandler(object sender, ImageItemEventArgs e);
}
