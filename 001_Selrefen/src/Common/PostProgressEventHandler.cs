/*
 * Void handler signature taking the raising object and PostProgressEventArgs.
 */
namespace Selrefen.Common
{
    public delegate void PostProgressEventHandler(object sender, PostProgressEventArgs e);
}
