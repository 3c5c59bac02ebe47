/*
 * Void handler signature taking the sender and DownloadProgressEventArgs.
 */
namespace Selrefen.Interop
{
    public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
}
