/*
 * Void handler signature taking the raising object and an ErrorEventArgs.
 */
namespace Selrefen.Common
{
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
