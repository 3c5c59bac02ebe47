/*
 * Void handler signature taking the raising object and SoundItemEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void SoundItemEventHandler(object sender, SoundItemEventArgs e);
}
