namespace Selrefen.Controls
{
    public enum BackgroundMode
    {
        Transparent,
        Opaque,
        PartiallyTransparent,
        // Passed over when a child asks its containers for their background.
        NoPaint,

        // The forms name these for panels and headers that fill their whole area themselves.
        Solid = Opaque,
        Gradient = Opaque,
        GradientDiagonal = Opaque,
        Angled = Opaque,
        ClipControl = Opaque,

        // The forms name these for gel panels, whose rounded corners show the parent behind them.
        GradientVertical = PartiallyTransparent,
        Vertical3D = PartiallyTransparent,
        GelPanel = PartiallyTransparent,
        Deterministic = PartiallyTransparent,
        Hybrid = PartiallyTransparent,
        ParentOpaque = PartiallyTransparent
    }
}
