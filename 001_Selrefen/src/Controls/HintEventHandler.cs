/*
 * Void handler signature taking the raising object and HintEventArgs.
 */
namespace Selrefen.Controls
{
    public delegate void HintEventHandler(object sender, HintEventArgs e);
}
