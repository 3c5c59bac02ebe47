namespace Selrefen.ObjectData
{
	public delegate void EventLoadEventHandler(object sender, EventLoadEventArgs e);
}
