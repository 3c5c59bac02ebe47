/*
 * Holds references from one owner to root objects that live on their own: the file keeps only
 * their keys. Unlike SerializableObjectCollection, an item that leaves is not deleted. Changes
 * mark the owner dirty; SetResults fills the list from the loader without doing so.
 */
using System;
using System.Collections;

namespace Selrefen.Objects
{
	public class SerializableObjectReferenceCollection : CollectionBase
	{
		[NonSerialized]
		private SerializableObject _Owner;

		[NonSerialized]
		private Type _CollectionOfType;

		[NonSerialized]
		private bool _Updating = false;

		public SerializableObjectReferenceCollection(SerializableObject owner, Type collectionOfType)
		{
			_Owner = owner;
			_CollectionOfType = collectionOfType;
		}

		public SerializableObject Owner
		{
			get { return _Owner; }
		}

		public Type CollectionOfType
		{
			get { return _CollectionOfType; }
		}

		public SerializableObject this[int index]
		{
			get { return (SerializableObject)InnerList[index]; }
		}

		public int Add(SerializableObject item)
		{
			int ix = InnerList.IndexOf(item);
			if(ix >= 0)
				return ix;

			OnValidate(item);
			MarkDirty();
			return InnerList.Add(item);
		}

		public void Remove(SerializableObject item)
		{
			if(!InnerList.Contains(item))
				return;

			InnerList.Remove(item);
			MarkDirty();
		}

		public bool Contains(SerializableObject item)
		{
			return InnerList.Contains(item);
		}

		protected override void OnValidate(object value)
		{
			if(value == null)
				throw new ArgumentNullException("value", string.Format("Cannot add null values to collections of type \"{0}\".", GetType().Name));

			if(value.GetType() != _CollectionOfType)
				throw new Exception(string.Format("Only objects of type \"{0}\" are allowed in collections of type \"{1}\".", _CollectionOfType.Name, GetType().Name));
		}

		protected override void OnClearComplete()
		{
			MarkDirty();
		}

		public void MarkDirty()
		{
			if(!_Updating && _Owner != null)
				_Owner.MarkDirty();
		}

		internal void SetResults(ArrayList results)
		{
			_Updating = true;
			try
			{
				InnerList.Clear();
				InnerList.AddRange(results);
				OnSetResults();
			}
			finally
			{
				_Updating = false;
			}
		}

		protected virtual void OnSetResults()
		{
		}
	}
}
