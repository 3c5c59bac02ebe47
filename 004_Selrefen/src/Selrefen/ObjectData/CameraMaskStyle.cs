/*
 * The shape of a masked (ignored) area of a camera's picture.
 */
namespace Selrefen.ObjectData
{
	public enum CameraMaskStyle
	{
		Ellipse,
		Rectangle
	}
}
