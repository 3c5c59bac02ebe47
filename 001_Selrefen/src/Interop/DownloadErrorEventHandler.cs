/*
 * Void handler signature taking the sender and DownloadErrorEventArgs.
 */
namespace Selrefen.Interop {
    public delegate void DownloadErrorEventHandler(object sender, DownloadErrorEventArgs e);
}
