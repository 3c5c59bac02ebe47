namespace Selrefen.Controls
{
	public delegate void UserItemEventHandler(object sender, UserItemEventArgs e);
}
