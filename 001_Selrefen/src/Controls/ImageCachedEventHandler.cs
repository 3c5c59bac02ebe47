/*
 * Void handler signature taking the raising object and ImageCachedEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void ImageCachedEventHandler(object sender, ImageCachedEventArgs e);
}
