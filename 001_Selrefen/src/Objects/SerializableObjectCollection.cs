/*
 * Holds one owner's child objects and accepts only non-null items whose runtime type exactly
 * equals the type given at construction. Each add, replace, remove or clear runs the
 * OnItemAdded/OnItemRemoved hooks, calls Delete on items that leave, and flags the owner through
 * MarkDirty. The public Add, Remove and indexer work on InnerList directly, while the
 * CollectionBase overrides handle changes made through IList or Clear. SetResults loads results
 * with that flag held off.
 */
using System;
using System.Collections;

using Selrefen.Common;

namespace Selrefen.Objects
{
	/// <summary>
	/// DESIGN
	///		N0899 - Objects Automatic Persistence.
	/// </summary>
	[CreationDate("7/22/2004")]
	[Author(Authors.NateObnolia)]
	public class SerializableObjectCollection : CollectionBase
	{
		[NonSerialized]		// Ownership required for database operations.
		private SerializableObject	_Owner;

		[NonSerialized]		// Custom runtime property.
		private Type _CollectionOfType = null;

		[NonSerialized]
		private bool _Updating = false;

		public SerializableObjectCollection(SerializableObject owner, Type collectionOfType)
		{
			_Owner = owner;
			_CollectionOfType = collectionOfType;
		}

		public SerializableObject Owner {
			get { return _Owner; }
		}

		public Type CollectionOfType {
			get { return _CollectionOfType; }
		}

		protected override void OnInsertComplete(int index, object value)
		{
			OnItemAdded((SerializableObject)value);
			MarkDirty();
			base.OnInsertComplete (index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			OnItemRemoved((SerializableObject)value);
			((SerializableObject)value).Delete();
			MarkDirty();
			base.OnRemoveComplete (index, value);
		}

		protected override void OnClear()
		{
			// Items are deleted from last to first before base clearing, so each is still in
			// InnerList while its hook and Delete run.
			for (int i=InnerList.Count-1; i >= 0; i--)
			{
				SerializableObject item = (SerializableObject) InnerList[i];
				OnItemRemoved(item);
				item.Delete();
			}
			base.OnClear ();
		}

		protected override void OnClearComplete()
		{
			MarkDirty();
			base.OnClearComplete ();
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			OnItemRemoved((SerializableObject) oldValue);
			OnItemAdded((SerializableObject) newValue);
			if (newValue != oldValue) {
				((SerializableObject) oldValue).Delete();
			}
			MarkDirty();
			base.OnSetComplete (index, oldValue, newValue);
		}		

		protected override void OnValidate(object value)
		{
			if (value == null) {
				throw new ArgumentNullException("value", string.Format("Cannot add null values to collections of type \"{0}\".", this.GetType().Name));
			}
			// The types must be exactly equal, so an instance of a subclass of the expected type
			// is rejected.
			if (value.GetType() != _CollectionOfType) {
				throw new Exception(string.Format("Only objects of type \"{0}\" are allowed in collections of type \"{1}\".", _CollectionOfType.Name, this.GetType().Name));
			}			
		}

		public void Sort() 
		{
			InnerList.Sort();
		}

		public SerializableObject this[int index] 
		{
			get { return (SerializableObject) InnerList[index]; }
			set { 
				SerializableObject oldValue = ((SerializableObject)InnerList[index]);
				// Assigning the instance already at that index does nothing, so that item is not
				// deleted.
				if (value != oldValue) {
					// Validate what is about to be added in.
					OnValidate(value);

					// First, remove the old one.
					OnItemRemoved(oldValue);
					// Create the new one.
					OnItemAdded(value);
					// Set the values.
					oldValue.Delete();
					MarkDirty();
					InnerList[index] = value; 
				}
			}
		}

		public int Add(SerializableObject item)
		{		
			// A duplicate add returns the existing index without hooks or dirty marking; an item
			// held at index 2 added again returns 2.
			int ix = IndexOf(item);
			if (ix >= 0) {
				return ix;
			}

			// Validate what is about to be added in.
			OnValidate(item);
			
			// Do it.
			OnItemAdded(item);
			MarkDirty();
			return InnerList.Add(item);
		}

		protected virtual void OnItemAdded(SerializableObject item)
		{
		}

		public void Remove(SerializableObject item)
		{
			if (!Contains(item)) {
				return;
			}
			InnerList.Remove(item);
			OnItemRemoved(item);
			MarkDirty();
			item.Delete();
		}

		protected virtual void OnItemRemoved(SerializableObject item)
		{
		}

		public bool Contains(SerializableObject item)
		{
			return InnerList.Contains(item);
		}

		public int IndexOf(SerializableObject item)
		{
			return InnerList.IndexOf(item);
		}

		public void MarkDirty()
		{
			// While SetResults runs, _Updating keeps loads from flagging the owner.
			if (!_Updating && _Owner != null) {
				_Owner.MarkDirty();
			}
		}

		internal void SetResults(ArrayList results)
		{
			_Updating = true;
			try {
				InnerList.Clear();
				// Loaded items skip OnValidate and OnItemAdded; subclasses can react through
				// OnSetResults instead.
				InnerList.AddRange(results);
				OnSetResults();
			} finally {
				// The finally block resets the flag even if OnSetResults throws, so later edits
				// mark the owner again.
				_Updating = false;
			}
		}

		protected virtual void OnSetResults()
		{
		}
	}
}
