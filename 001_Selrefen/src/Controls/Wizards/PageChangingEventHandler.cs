/*
 * Void handler signature taking the sender and PageChangingEventArgs.
 */
namespace Selrefen.Controls.Wizards
{
    public delegate void PageChangingEventHandler(object sender, PageChangingEventArgs e);
}
