/*
 * Message type codes: 0 to 4, then Message 0x10, Data 0x20, Unknown 255.
 */
namespace Selrefen.Sockets
{
    public enum MessageType
    {
        Unknown = 255,
        Shutdown = 0,
        Authenticate = 1,
        Connected = 2,
        Disconnect = 3,
        Ping = 4,
        Message = 0x10,
        Data = 0x20
    }
}
