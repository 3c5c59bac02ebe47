/*
 * Void handler signature taking the sender and ConnectionClosedEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ConnectionClosedEventHandler(object sender, ConnectionClosedEventArgs e);
}
