using System;

namespace Selrefen.Controls
{
    /// <summary>
    /// Specifies a side of a rectangular object.  These values may be combined.
    /// </summary>
    [Flags]
    public enum BorderSide
    {
        /// <summary>
        /// No side.
        /// </summary>
        None = 0,

        /// <summary>
        /// The left side of the rectangle.
        /// </summary>
        Left = 1,

        /// <summary>
        /// The right side of the rectangle.
        /// </summary>
        Right = 2,

        /// <summary>
        /// The top side of the rectangle.
        /// </summary>
        Top = 4,

        /// <summary>
        /// The bottom side of the rectangle.
        /// </summary>
        Bottom = 8,

        /// <summary>
        /// All sides of the rectangle.
        /// </summary>
        All = 15,
    }
}
