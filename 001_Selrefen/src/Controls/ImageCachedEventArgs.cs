/*
 * The data of an image-cached notice; its handler delegate is declared, and no event uses it.
 */
using System;

namespace Selrefen.Controls
{
	public class ImageCachedEventArgs : EventArgs
	{
	}
}
