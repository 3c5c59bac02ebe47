/*
 * Where a point lies on a MaskEdit shape: outside it, inside it, or on one of its eight handles.
 */
namespace SetupPages
{
	public enum HitTestType
	{
		Nowhere,
		Shape,
		UpperLeft,
		Top,
		UpperRight,
		Right,
		LowerRight,
		Bottom,
		LowerLeft,
		Left
	}
}
