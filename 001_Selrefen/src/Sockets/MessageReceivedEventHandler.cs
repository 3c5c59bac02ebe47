/*
 * Void handler signature taking the sender and MessageReceivedEventArgs.
 */
namespace Selrefen.Sockets {
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
}
