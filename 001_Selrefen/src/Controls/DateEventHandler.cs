/*
 * Void handler signature taking the raising object and DateEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void DateEventHandler(object sender, DateEventArgs e);
}
