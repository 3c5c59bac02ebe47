/*
 * Void handler signature taking the raising object and DateQueryEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void DateQueryEventHandler(object sender, DateQueryEventArgs e);
}
