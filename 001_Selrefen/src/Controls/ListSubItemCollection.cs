/*
 * Gives a collection view over a row's cell array, reading, copying and enumerating the row's
 * _Items field directly. Add grows the array by copying it into a new one that is one longer, then
 * replaces the row's array.
 */
using System;
using System.Collections;

namespace Selrefen.Controls {
	public class ListSubItemCollection : ICollection {
		private ListItem _Item;

		internal ListSubItemCollection(ListItem item) {
			_Item = item;
		}

		public ListSubItem this[int index] {
			get { return _Item._Items[index]; }
		}

		public ListSubItem Add(string text) {
			// Example: a row with 2 cells gets a 3-slot array; cells 0 and 1 are copied, and the
			// new cell goes in slot 2.
			ListSubItem[] subItems = new ListSubItem[Count + 1];
			_Item._Items.CopyTo(subItems, 0);
			ListSubItem subItem = new ListSubItem(_Item);
			subItem.Text = text;
			subItems[subItems.Length - 1] = subItem;
			// Because the row gets a new array, an enumerator taken before Add keeps walking the
			// old one.
			_Item._Items = subItems;
			return subItem;
		}

		#region ICollection Members

		public bool IsSynchronized {
			get { return _Item._Items.IsSynchronized; }
		}

		public int Count {
			get { return _Item._Items.Length; }
		}

		public void CopyTo(Array array, int index) {
			_Item._Items.CopyTo(array, index);
		}

		public object SyncRoot {
			get { return _Item._Items.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return _Item._Items.GetEnumerator();
		}

		#endregion
	}
}
