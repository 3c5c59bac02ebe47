/*
 * The cancelable form of the picture events; its handler delegate is declared, and no event uses it.
 */
using System.ComponentModel;

namespace Selrefen.Controls
{
	public class ImageItemCancelEventArgs : CancelEventArgs
	{
	}
}
