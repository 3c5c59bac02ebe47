/*
 * One-method interface, AfterApplyColorSettings, receiving a ColorSettings argument.
 */
namespace Selrefen.Controls
{
    public interface IAfterApplyColorSettings
    {
        void AfterApplyColorSettings(ColorSettings c);
    }
}
