/*
 * Void handler signature taking the raising object and PaintItemEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void PaintItemEventHandler(object sender, PaintItemEventArgs e);
}
