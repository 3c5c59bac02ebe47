namespace Selrefen.Garrilin
{
	/// <summary>Which part of a camera device a CameraDeviceErrorEventArgs reports on.</summary>
	public enum CameraErrorSource
	{
		Capture,
		Recording
	}
}
