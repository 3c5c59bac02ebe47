/*
 * The sound input a camera records with (CameraInformation.Microphone); saved with the cameras.
 */
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[TypeAffinity("Cameras")]
	public class MicrophoneDevice : SerializableObject
	{
		protected MicrophoneDevice()
		{
		}
	}
}
