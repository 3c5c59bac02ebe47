/*
 * Column hit-test results, numbered 0 to 3 starting with Nowhere.
 */
namespace Selrefen.Controls
{
    public enum ColumnHitTest
    {
        Nowhere,
        Column,
        ResizeLeft,
        ResizeRight
    }
}
