/*
 * Tells the listeners of GlobalExceptionHandler.Error whether the error ends the program.
 */
using System;

namespace Selrefen.Common
{
	public class ErrorEventArgs : EventArgs
	{
		private bool _IsTerminal;

		public ErrorEventArgs(bool isTerminal)
		{
			_IsTerminal = isTerminal;
		}

		public bool IsTerminal
		{
			get { return _IsTerminal; }
		}
	}
}
