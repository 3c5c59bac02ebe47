/*
 * Void handler signature taking the sender and ShouldSerializeEventArgs.
 */
namespace Selrefen.Objects {
    public delegate void ShouldSerializeEventHandler(object sender, ShouldSerializeEventArgs e);
}
