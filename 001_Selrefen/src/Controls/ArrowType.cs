/*
 * Arrow direction flags; UpDown is 3, the union of Up and Down.
 */
using System;

namespace Selrefen.Controls
{
    [Flags]
    public enum ArrowType
    {
        Up = 1, Down = 2, UpDown = 3
    }
}
