/*
 * Void handler signature taking the sender and DataReceivedEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
}
