/*
 * Event data of a device notification (a device arriving or leaving); nothing reads a member of it yet.
 */
using System;

namespace Selrefen.Interop
{
	public class DeviceNotificationEventArgs : EventArgs
	{
	}
}
