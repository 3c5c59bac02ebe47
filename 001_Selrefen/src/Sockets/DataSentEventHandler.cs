/*
 * Void handler signature taking the raising object and DataSentEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void DataSentEventHandler(object sender, DataSentEventArgs e);
}
