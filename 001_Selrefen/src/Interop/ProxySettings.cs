/*
 * The state of the internet proxy settings, as the last connection check found them.
 */
namespace Selrefen.Interop
{
	public class ProxySettings
	{
		static bool _ProxySettingsInvalid;

		private ProxySettings()
		{
		}

		/// <summary>
		/// True when the last connection check failed because of the proxy: it could not be reached, or it
		/// wanted a login that was not given.
		/// </summary>
		public static bool ProxySettingsInvalid
		{
			get { return _ProxySettingsInvalid; }
			internal set { _ProxySettingsInvalid = value; }
		}
	}
}
