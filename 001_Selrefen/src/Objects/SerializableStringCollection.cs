/*
 * A list of strings owned by a SerializableObject and saved with it. Changes mark the owner
 * dirty; SetResults fills the list from the loader without doing so.
 */
using System;
using System.Collections;

namespace Selrefen.Objects
{
	public class SerializableStringCollection : CollectionBase
	{
		[NonSerialized]
		private SerializableObject _Owner;

		public SerializableStringCollection(SerializableObject owner)
		{
			_Owner = owner;
		}

		public int Add(string item)
		{
			int ix = InnerList.Add(item);
			_Owner.MarkDirty();
			return ix;
		}

		public void Remove(string item)
		{
			if(!InnerList.Contains(item))
				return;

			InnerList.Remove(item);
			_Owner.MarkDirty();
		}

		internal void SetResults(ArrayList results)
		{
			InnerList.Clear();
			InnerList.AddRange(results);
		}
	}
}
