namespace Selrefen.Common
{
    public enum Authors
    {
        Unknown,
        NateObnolia,
        EmilyObnolia
    }
}
