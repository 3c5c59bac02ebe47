/*
 * Puts back together the objects that DataMessageEnumerator cuts into chunks, one object at a time
 * for each sending end point: the length of the XML (Int32), the XML of the object, then the
 * additional data of an [AdditionalData] class.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;

using Selrefen.Objects;

namespace Selrefen.Sockets
{
	public class DataMessageManager
	{
		private XmlLoader _Loader;
		private Hashtable _Pending = new Hashtable();     // the chunks so far, by end point

		public DataMessageManager(Assembly[] messageAssemblies)
		{
			_Loader = new XmlLoader(messageAssemblies);
		}

		/// <summary>
		/// Adds a chunk; returns the object once its last chunk is in, otherwise null.
		/// </summary>
		public object AddMessage(EndPoint from, DataMessageContents message)
		{
			MemoryStream stream = (MemoryStream)_Pending[from];
			if (message.Index == 0)
			{
				stream = new MemoryStream();
				_Pending[from] = stream;
			}
			else if (stream == null)
			{
				// the first chunks of this object were not received
				return null;
			}
			stream.Write(message.Chunk, 0, message.Chunk.Length);
			if (!message.IsLast)
				return null;
			_Pending.Remove(from);

			stream.Position = 0;
			BinaryReader reader = new BinaryReader(stream);
			ArrayList objects = _Loader.Load(new MemoryStream(reader.ReadBytes(reader.ReadInt32())));
			if (objects.Count == 0)
				return null;
			object data = objects[0];
			if (AdditionalDataAttribute.Exists(data.GetType()))
				AdditionalDataAttribute.LoadAdditional(stream, data);
			return data;
		}
	}
}
