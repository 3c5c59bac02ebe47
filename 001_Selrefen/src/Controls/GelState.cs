/*
 * Gel state bit flags; Normal, being zero, means no flag set.
 */
using System;

namespace Selrefen.Controls
{
    [Flags]
    public enum GelState
    {
        Normal = 0, Hovered = 1, Pushed = 2, Disabled = 4
    }
}
