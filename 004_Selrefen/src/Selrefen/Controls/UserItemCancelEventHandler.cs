namespace Selrefen.Controls
{
	public delegate void UserItemCancelEventHandler(object sender, UserItemCancelEventArgs e);
}
