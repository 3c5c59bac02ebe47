namespace Selrefen.Garrilin
{
	/// <summary>Handles CameraManager.CameraConnection: a camera device was connected or lost.</summary>
	public delegate void CameraEventHandler(object sender, CameraEventArgs e);
}
