/*
 * What a mouse drag on the MaskEdit does: select and adjust a mask area, or draw a new one.
 */
namespace SetupPages
{
	public enum MaskEditMode
	{
		Select,
		DrawEllipse,
		DrawRectangle
	}
}
