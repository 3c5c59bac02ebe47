/*
 * One-method interface, ApplyColorSettings, receiving a ColorSettings argument.
 */
namespace Selrefen.Controls
{
    public interface IApplyColorSettings
    {
        void ApplyColorSettings(ColorSettings c);
    }
}
