/*
 * Declares the handler signatures used for camera responses, events, information and frames, and
 * for contact and cell-provider messages. Also declares a connection state enum that runs from
 * error and disconnected through resolving and authenticating to connected, with a separate value
 * for a manual disconnect.
 */
using Selrefen.Notifications;
using Selrefen.Common;

namespace Garrilin.Remote
{
	public delegate void CameraEventResponseHandler(object sender, CameraEventResponseArgs e);
	public delegate void CameraEventEventHandler(object sender, CameraEventEventArgs e);
	public delegate void ContactInfoEventHandler(object sender, ContactInfoMessage e);
	public delegate void CellProviderInfoEventHandler(object sender, CellProviderResponseMessage e);
	public delegate void CameraInformationEventHandler(object sender, CameraInformationEventArgs e);
	public delegate void CameraFrameEventHandler(object sender, CameraFrameEventArgs e);

	public enum ConnectionState
	{
		Error,
		Disconnected,
		Resolving,
		Authenticating,
		Connected,
		ManualDisconnect
	}
}
