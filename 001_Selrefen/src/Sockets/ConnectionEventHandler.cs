/*
 * Void handler signature taking the raising object and ConnectionEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);
}
