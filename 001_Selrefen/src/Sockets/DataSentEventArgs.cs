/*
 * Reports to DataSent handlers that the last piece of a split object has gone out. It carries the
 * receiving socket's end point and the object that was originally sent.
 */
using System;
using System.Net;

using Selrefen.Objects;

namespace Selrefen.Sockets {
	public class DataSentEventArgs : EventArgs {
		private IPEndPoint _EndPoint;
		private SerializableObject _Data;

		public DataSentEventArgs(IPEndPoint endPoint, SerializableObject data) {
			_EndPoint = endPoint;
			_Data = data;
		}

		public IPEndPoint EndPoint {
			get {
				return _EndPoint;
			}
		}

		public SerializableObject Data {
			get {
				return _Data;
			}
		}
	}
}
