/*
 * Void handler signature taking the sender and DownloadCompleteEventArgs.
 */
namespace Selrefen.Interop {
    public delegate void DownloadCompleteEventHandler(object sender, DownloadCompleteEventArgs e);
}
