namespace Selrefen.Garrilin
{
	/// <summary>Handles CameraManager.CameraMotion: the motion measured in one frame of a device.</summary>
	public delegate void CameraMotionEventHandler(object sender, CameraMotionEventArgs e);
}
