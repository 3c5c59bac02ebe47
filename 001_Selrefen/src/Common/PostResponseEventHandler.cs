/*
 * Void handler signature taking the raising object and PostResponseEventArgs.
 */
namespace Selrefen.Common
{
    public delegate void PostResponseEventHandler(object sender, PostResponseEventArgs e);
}
