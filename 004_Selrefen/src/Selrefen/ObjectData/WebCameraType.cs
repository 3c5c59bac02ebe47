/*
 * Which request format a network camera answers to (CameraDevice.CameraUrl); Invalid means the
 * device is not a network camera.
 */
namespace Selrefen.ObjectData
{
	public enum WebCameraType
	{
		Invalid,
		Format1, Format2, Format3, Format4, Format5, Format6, Format7, Format8,
		Format9, Format10, Format11, Format12, Format13, Format14, Format15, Format16,
		Format17, Format18, Format19, Format20, Format21, Format22, Format23, Format24,
		Format25, Format26, Format27, Format28, Format29, Format30, Format31
	}
}
