namespace Selrefen.Interop
{
	public delegate void SecondInstanceEventHandler(object sender, SecondInstanceEventArgs e);
}
