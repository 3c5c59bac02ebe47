/*
 * Hands the host entry found by an asynchronous reverse DNS lookup to the callback that asked for
 * it.
 */
using System;
using System.Net;

namespace Selrefen.Sockets {
	public class ReverseLookupEventArgs : EventArgs {
		private IPHostEntry _Host;

		public ReverseLookupEventArgs(IPHostEntry host) {
			_Host = host;
		}

		public IPHostEntry Host {
			get {
				return _Host;
			}
		}
	}
}
