/*
 * Declares the start choices of Garrilin: show the main form, start hidden in the tray, or end the
 * instance that is already running.
 */
namespace Selrefen.Garrilin
{
	public enum StartupMode
	{
		ShowMainForm,
		StartHidden,
		Kill
	}
}
