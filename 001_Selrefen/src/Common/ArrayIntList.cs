/*
 * Stores ints in a growable array without boxing them, and also exposes them through the
 * object-based IList interface. Live items occupy _Array[0.._Count-1]. Capacity only grows, and
 * EnsureCapacity at least doubles it when Add or Insert needs more room. The IList members cast or
 * box values and forward to the typed methods.
 */
using System;
using System.Collections;

namespace Selrefen.Common
{
	[
		CreationDate("10/10/2004"),
		Author(Authors.LorraRel)
	]
	public class ArrayIntList : IList
	{
		/// <summary>
		/// Backing store. Slots from _Count to the end hold leftover values and are never read
		/// through the indexers.
		/// </summary>
		private int[] _Array;
		private int _Capacity;
		private int _Count;

		public ArrayIntList()
		{
			Capacity = 10;
		}

		public ArrayIntList( int capacity )
		{
			Capacity = capacity;
		}

		public int Capacity
		{
			get { return _Capacity; }
			set 
			{
				// Requests at or below the current capacity are ignored, so the array never
				// shrinks. A constructor capacity of 0 or less leaves _Array null until the first
				// Add.
				if ( value > _Capacity )
				{
					_Capacity = value;
					int[] newArray = new int[ _Capacity];
					if ( _Array != null )
					{
						_Array.CopyTo( newArray, 0 );
					}
					_Array = newArray;
				}
			}
		}

		public int Count
		{
			get { return _Count; }
		}

		public int this[int index]
		{
			get 
			{ 
				ValidateBounds( index );
				return _Array[index];
			}
			set
			{
				ValidateBounds( index );
				_Array[index] = value; 
			}
		}

		private void EnsureCapacity( int count )
		{
			if ( count > _Capacity )
			{
				// Growth at least doubles the capacity: capacity 10 holding 10 items grows to 20
				// on the 11th Add, and from capacity 0 an Add grows it to Max(0, 1) = 1.
				this.Capacity = Math.Max( _Capacity * 2, count );
			}
		}


		private void ValidateBounds( int index )
		{
			if ( index < 0 || index >= _Count )
			{
				throw new ArgumentOutOfRangeException( @"index", index, @"Index must be between 0 and Count-1" );
			}
		}

		public void Insert( int index, int value )
		{
			EnsureCapacity( _Count + 1 );
			// Shifts items from the end down to index one slot right to open a gap. An index equal
			// to Count appends.
			for ( int i=_Count; i>index; i-- )
			{
				_Array[i] = _Array[i-1];
			}
			_Array[index] = value;
			_Count++;
		}

		public int Add( int value )
		{
			EnsureCapacity( _Count+1 );
			_Array[_Count] = value;
			_Count++;
			// Returns the new item's index, as IList.Add requires.
			return _Count - 1;
		}

		public void Remove( int value )
		{
			int i = IndexOf( value );
			if ( i >= 0 )
			{
				RemoveAt( i );
			}
		}

		public int IndexOf( int value )
		{
			for ( int i=0; i<_Count; i++ )
			{
				if ( value == _Array[i] )
				{
					return i;
				}
			}
			return -1;
		}

		public bool Contains( int value )
		{
			return IndexOf( value ) > -1;
		}

		#region IList Members

		bool IList.IsReadOnly
		{
			get { return false; }
		}

		object IList.this[int index]
		{
			get { ValidateBounds( index ); return _Array[index]; }
			set { ValidateBounds( index ); _Array[index] = (int)value; }
		}

		public void RemoveAt(int index)
		{
			// Shifts later items left over the removed slot. The old last slot keeps a stale copy
			// outside Count.
			for ( int i=index; i < _Count - 1; i++ )
			{
				_Array[i] = _Array[i+1];
			}
			_Count--;
		}

		void IList.Insert(int index, object value)
		{
			Insert ( index, (int) value );
		}

		void IList.Remove(object value)
		{
			this.Remove ( (int) value );
		}

		bool IList.Contains(object value)
		{
			return Contains( (int) value );
		}

		public void Clear()
		{
			// Only resets the count; the array and its capacity are kept.
			_Count = 0;
		}

		int IList.IndexOf(object value)
		{
			return IndexOf( (int) value );
		}

		int IList.Add(object value)
		{
			return Add ( (int) value );
		}

		bool IList.IsFixedSize
		{
			get { return false; }
		}

		#endregion

		#region ICollection Members

		public bool IsSynchronized
		{
			get { return false; }
		}

		public void CopyTo(Array array, int index)
		{
			for ( int i=0; i<_Count; i++ )
			{
				array.SetValue( _Array[i], i+index );
			}
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			// Enumerates a snapshot copy, so later changes to the list do not affect an
			// enumeration already running.
			int[] ints = new int[_Count];
			for ( int i=0; i<_Count; i++ ) 
			{
				ints[i] = _Array[i];
			}
			return ints.GetEnumerator();
		}

		#endregion
	}
}
