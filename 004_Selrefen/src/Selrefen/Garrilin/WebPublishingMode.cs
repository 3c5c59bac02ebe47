/*
 * Where web publishing puts the cameras' pages: nowhere yet, a local folder, or an FTP server.
 */
namespace Selrefen.Garrilin
{
	public enum WebPublishingMode
	{
		None,
		Local,
		Remote
	}
}
