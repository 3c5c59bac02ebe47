/*
 * What a contact can do with Garrilin Remote now: nothing (no contact, no password, no schedule
 * with Remote access), not at this hour, or connect; and whether the contact is connected.
 */
namespace Selrefen.Garrilin
{
	public enum AccountConnectionState
	{
		Invalid,
		DisabledNoPassword,
		DisabledNoRemoteSchedules,
		PartlyDisabled,
		PartlyDisabledConnected,
		Enabled,
		EnabledConnected
	}
}
