/*
 * Declares three startup choices: show main form, start hidden, shut down.
 */
namespace Garrilin.Remote
{
	public enum StartupMode
	{
		ShowMainForm,
		StartHidden,
		Shutdown
	}
}
