/*
 * Declares a four-value connection status: disconnected, errors, connecting, connected.
 */
namespace Garrilin.Remote
{	
	public enum AllConnectionState
	{
		Disconnected,
		Errors,
		Connecting,
		Connected
	}
}
