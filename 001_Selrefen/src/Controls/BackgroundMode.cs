namespace Selrefen.Controls
{
    public enum BackgroundMode
    {
        Transparent,
        Opaque,
        PartiallyTransparent
    }
}
