/*
 * Void handler signature taking the sender and ConnectionRequestEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ConnectionRequestEventHandler(object sender, ConnectionRequestEventArgs e);
}
