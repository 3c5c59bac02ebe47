namespace Selrefen.Garrilin
{
	/// <summary>Handles the NotifyManager's news of a contact: connected, disconnected or changed.</summary>
	public delegate void UserAccountEventHandler(object sender, UserAccountEventArgs e);
}
