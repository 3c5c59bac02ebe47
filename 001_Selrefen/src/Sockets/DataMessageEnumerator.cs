/*
 * Turns a SerializableObject into a list of DataMessageContents chunks for sending. It saves the
 * object as XML behind a four-byte length header, appends any additional data, and cuts the stream
 * into 16384-byte pieces, each tagged with its index and the total count. Enumeration returns the
 * chunks in order, and ChangeDestination retargets every chunk.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Sockets
{
	public class DataMessageEnumerator : IEnumerable
	{
		ArrayList _Messages;
		Socket _Destination;

		public DataMessageEnumerator( SerializableObject data ) : this( data, null )
		{
		}

		public DataMessageEnumerator( SerializableObject data, Socket destination )
		{
			XmlSaver saver = new XmlSaver();

			_Destination = destination;

			using( MemoryStream stream = new MemoryStream() )
			{
				// Reserves four bytes for the length, which is only known once the XML has been
				// written.
				Utils.WriteInt32( stream, 0 );

				saver.AddObject( data );
				saver.Save( stream );

				long endPosition = stream.Length;

				stream.Position = 0;
				// The header holds only the XML size. For example, a stream length of 104 after
				// saving stores 100, because additional data is appended later.
				Utils.WriteInt32( stream, (int)endPosition - Marshal.SizeOf( typeof( Int32 ) ) );

				stream.Position = endPosition;
				
				//write the additional data
                if( AdditionalDataAttribute.Exists( data.GetType() ) )
				    AdditionalDataAttribute.SaveAdditional( stream, data );

				stream.Position = 0;
				long length = stream.Length;
				// For example, 40000 bytes gives ceiling(2.44) = 3 messages of 16384, 16384 and
				// 7232 bytes.
				int totalMessages = (int)Math.Ceiling( (double)length/16384d );
				_Messages = new ArrayList( totalMessages );

				int messageCount = 0;

				while( stream.Position < length )
				{
					long remaining = Math.Min( length - stream.Position, 16384L );
					byte[] data2 = new byte[remaining];
					stream.Read( data2, 0, data2.Length );
					_Messages.Add( new DataMessageContents( data, messageCount, totalMessages, data2, destination ) );
					
					messageCount++;
				}
			}
		}

		public Socket Destination
		{
			get{ return _Destination; }
		}

		public void ChangeDestination( Socket destination )
		{
			// Passing the same socket again skips rewriting every chunk.
			if( destination == _Destination )
				return;

			_Destination = destination;

            for(int i=0; i<_Messages.Count; i++)
                ((DataMessageContents)_Messages[i]).Destination=destination;
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _Messages.GetEnumerator();
		}

		#endregion
	}
}
