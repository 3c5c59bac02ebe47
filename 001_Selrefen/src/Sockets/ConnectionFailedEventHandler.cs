/*
 * Void handler signature taking the sender and ConnectionFailedEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ConnectionFailedEventHandler(object sender, ConnectionFailedEventArgs e);
}
