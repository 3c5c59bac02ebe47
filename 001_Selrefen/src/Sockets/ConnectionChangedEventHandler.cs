/*
 * Void handler signature taking the sender and ConnectionChangedEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ConnectionChangedEventHandler(object sender, ConnectionChangedEventArgs e);
}
