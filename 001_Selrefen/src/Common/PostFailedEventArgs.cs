/*
 * Tells that a post failed.
 */
using System;

namespace Selrefen.Common
{
	public class PostFailedEventArgs : EventArgs
	{
	}
}
