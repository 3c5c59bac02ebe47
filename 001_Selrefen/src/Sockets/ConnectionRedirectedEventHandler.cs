/*
 * Void handler signature taking the sender and ConnectionRedirectedEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ConnectionRedirectedEventHandler(object sender, ConnectionRedirectedEventArgs e);
}
