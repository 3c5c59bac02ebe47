/*
 * Void handler signature taking the raising object and PaintImageEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void PaintImageEventHandler(object sender, PaintImageEventArgs e);
}
