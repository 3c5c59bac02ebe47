/*
 * Tells that the server answered a post.
 */
using System;

namespace Selrefen.Common
{
	public class PostResponseEventArgs : EventArgs
	{
	}
}
