/*
 * Void handler signature taking the sender and ReverseLookupEventArgs.
 */
namespace Selrefen.Sockets
{
    public delegate void ReverseLookupEventHandler(object sender, ReverseLookupEventArgs e);
}
