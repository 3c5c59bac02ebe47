/*
 * Void handler signature taking the sender and SoundItemCancelEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void SoundItemCancelEventHandler(object sender, SoundItemCancelEventArgs e);
}
