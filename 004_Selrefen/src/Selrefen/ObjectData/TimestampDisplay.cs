/*
 * Where a camera's picture shows the current time: nowhere, in one corner, or only on the pictures
 * published to the web.
 */
namespace Selrefen.ObjectData
{
	public enum TimestampDisplay
	{
		None,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		WebOnly
	}
}
