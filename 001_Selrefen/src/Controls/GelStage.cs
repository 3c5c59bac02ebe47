using System;

namespace Selrefen.Controls
{
    /// <summary>
    /// Specifies the stage(s) that need to be painted when painting gel ...
    /// </summary>
    [Flags]
    public enum GelStage
    {
        /// <summary>
        /// Paint the background.  If this isn't set, someone else must have painted the background, 
        /// such as the parent.
        /// </summary>
        Background = 1,

        /// <summary>
        /// Paint the under-light.
        /// </summary>
        BackLight = 2,

        /// <summary>
        /// Paint the gel light.
        /// </summary>
        FrontLight = 4,

        /// <summary>
        /// Paint the outline.
        /// </summary>
        Outline = 8,

        /// <summary>
        /// Paint everything.
        /// </summary>
        All = 15
    }
}
