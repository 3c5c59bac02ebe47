/*
 * Void handler signature taking the raising object and PostFailedEventArgs.
 */
namespace Selrefen.Common
{
    public delegate void PostFailedEventHandler(object sender, PostFailedEventArgs e);
}
