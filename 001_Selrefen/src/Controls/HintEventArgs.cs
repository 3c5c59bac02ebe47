/*
 * The data of a hint notice; its handler delegate is declared, and no event uses it.
 */
using System;

namespace Selrefen.Controls
{
	public class HintEventArgs : EventArgs
	{
	}
}
