/*
 * Progress of a post: Position bytes of Total sent.
 */
using System;

namespace Selrefen.Common
{
	public class PostProgressEventArgs : EventArgs
	{
		private int _Position;
		private int _Total;

		public PostProgressEventArgs(int position, int total)
		{
			_Position = position;
			_Total = total;
		}

		public int Position
		{
			get { return _Position; }
		}

		public int Total
		{
			get { return _Total; }
		}
	}
}
