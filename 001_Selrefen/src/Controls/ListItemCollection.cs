/*
 * Holds the view's rows in display order. When the view is sorted, a new row is placed by a binary
 * search that uses this class as the comparer. The comparer compares the cells of the first column
 * whose Sort is not None, using the view's CompareItems, and otherwise falls back to each row's
 * Order. After every insert or remove, each shifted row's Order is rewritten to its index. Changes
 * reach the view through ItemChanged, which clamps the selected index, updates the scroll bars
 * when the row set changed, and repaints. BeginUpdate and EndUpdate suspend this, and the
 * outermost EndUpdate resorts once.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Selrefen.Controls {
	public class ListItemCollection : CollectionBase, IComparer {
		private CustomListView _Owner;
		private int _UpdateCount;
		
		internal ListItemCollection(CustomListView owner) {
			_Owner = owner;
		}

		public CustomListView Owner {
			get {
				return _Owner;
			}
		}

		private int InsertIndex(ListItem item) {
			// An unsorted view always appends.
			if (!_Owner.IsSorted) {
				return InnerList.Count;
			}
			int index = InnerList.BinarySearch(item, this);
			// A negative BinarySearch result is the complement of the first larger row. Example:
			// with rows A, C, E sorted ascending, adding D returns -3, and ~(-3) is 2, so D goes
			// before E.
			if (index < 0) {
				index = ~index;
			}
			return index;
		}

		public ListItem Add() {
			ListItem item = new ListItem();
			int index = InsertIndex(item);
			Insert(index, item);
			return item;
		}
		
		public ListItem Add(string text) {
			ListItem item = new ListItem();
			item.Text = text;
			int index = InsertIndex(item);
			Insert(index, item);
			return item;
		}

		public int Add(ListItem item) {
			int index = InsertIndex(item);
			Insert(index, item);
			return index;
		}

		public void Insert(int index, ListItem item) {
			// SetOwner also clears any earlier selection on the row.
			item.SetOwner(this);
			item.Order = index;
			InnerList.Insert(index, item);
			// Example: inserting at 1 into 4 rows renumbers the old rows 1–3 as 2–4.
			for (int i = index + 1; i < InnerList.Count; i++) {
				this[i].Order = i;
			}
			_Owner.ItemInserted(index);
			ItemChanged(null);
		}

		/// <summary>
		/// Places the row at the given index without consulting the sort order.
		/// </summary>
		public ListItem Insert(int index, string text) {
			ListItem item = new ListItem();
			item.Text = text;
			Insert(index, item);
			return item;
		}

		public int IndexOf(ListItem Item) {
			return InnerList.IndexOf(Item);
		}

		public bool Contains(ListItem Item) {
			return InnerList.Contains(Item);
		}

		public ListItem this[int index] {
			get {
				return (ListItem)InnerList[index];
			}
			set {
				// The old row is detached and given Order -1, which Remove then treats as not in
				// the collection.
				ListItem oldItem = (ListItem)InnerList[index];
				ItemChanged(oldItem);
				if (oldItem != null) {
					oldItem.SetOwner(null);
					oldItem.Order = -1;
				}
				value.SetOwner(this);
				InnerList[index] = value;
				value.Order = index;
				ItemChanged(value);
			}
		}

		public void Remove(ListItem item) {
			// Ignores null and rows already detached, so removing a row twice does nothing.
			if (item == null || item.Order < 0) {
				return;
			}

			bool wasFocused = item == _Owner.FocusedItem;

			InnerList.Remove(item);
			// item.Order still holds the old index here; it is used for the view and for
			// renumbering before being reset to -1.
			_Owner.ItemRemoved(item.Order);
			for (int i = item.Order; i < InnerList.Count; i++) {
				this[i].Order = i;
			}
			item.Selected = false;
			item.SetOwner(null);
			item.Order = -1;
			ItemChanged(null);

			if (wasFocused) {
				_Owner.SelectAnother();
			}
		}

		/// <summary>
		/// Handles rows inserted through CollectionBase's IList members rather than through Insert
		/// above, once the row is in the list.
		/// </summary>
		protected override void OnInsertComplete(int index, object value) {
			ListItem item = (ListItem)value;
			item.SetOwner(this);
			base.OnInsertComplete(index, item);
			for (int i = index; i < InnerList.Count; i++) {
				this[i].Order = i;
			}
			_Owner.ItemInserted(index);
			ItemChanged(item);
		}

		protected override void OnClear() {
			// The selection is cleared while the rows are still owned, so each row's Selected flag
			// is reset through its view.
			_Owner.SelectedIndex = -1;
			_Owner.SelectedItems.Clear();
			base.OnClear();
		}

		/// <summary>
		/// Handles removal through CollectionBase's IList members, doing the same work as Remove.
		/// It runs once the row has left the list, as Remove's work does.
		/// </summary>
		protected override void OnRemove(int index, object value) {
			_RemovingFocused = value == _Owner.FocusedItem;
			base.OnRemove(index, value);
		}

		private bool _RemovingFocused;

		protected override void OnRemoveComplete(int index, object value) {
			ListItem item = (ListItem)value;
			bool wasFocused = _RemovingFocused;
			base.OnRemoveComplete(index, value);
			for (int i = item.Order; i < InnerList.Count; i++) {
				this[i].Order = i;
			}
			_Owner.ItemRemoved(item.Order);
			item.SetOwner(null);
			item.Order = -1;
			ItemChanged(null);

			if (wasFocused) {
				_Owner.SelectAnother();
			}
		}

		internal void ItemChanged(ListItem item) {
			// Example: if SelectedIndex is 5 and only 5 rows remain, it becomes 4; with no rows it
			// becomes -1. This clamp runs even while updates are suspended.
			if (_Owner.SelectedIndex >= InnerList.Count) {
				_Owner.SelectedIndex = InnerList.Count - 1;
			}
			if (_UpdateCount > 0) {
				return;
			}
			// A null item means the row set itself changed, so the scroll range is recomputed.
			if (item == null) {
				_Owner.UpdateScrollBars();
			}
			_Owner.Invalidate(item);
		}

		public void BeginUpdate() {
			_UpdateCount++;
		}

		public void EndUpdate() {
			// Extra EndUpdate calls never push the count below zero, and only the call that
			// reaches zero resorts, updates the scroll bars and repaints.
			if (_UpdateCount > 0) _UpdateCount--;
			if (_UpdateCount == 0) {
				Resort();
				_Owner.UpdateScrollBars();
				_Owner.Invalidate();
			}
		}

		protected override void OnClearComplete() {
			_Owner.UpdateScrollBars();
			_Owner.Invalidate();
			base.OnClearComplete();
		}

		internal void Resort() {
			// The selected row is kept by reference so its new position can be reported to the
			// view after sorting.
			int selectedIndex = _Owner.SelectedIndex;
			ListItem item = selectedIndex >= 0 && selectedIndex < InnerList.Count ? this[selectedIndex] : null;

			InnerList.Sort(this);
			for (int i = 0; i < InnerList.Count; i++) {
				this[i].Order = i;
			}
			
			if (item != null) {
				_Owner.UpdateSelectedIndex(IndexOf(item));
			}
		}
		
		#region IComparer Members

		public int Compare(object x, object y) {
			ListItem item1 = x as ListItem;
			ListItem item2 = y as ListItem;
			// Nulls sort before rows.
			if (item1 == null && item2 == null) return 0;
			if (item1 == null) return -1;
			if (item2 == null) return 1;
			// The first column with a sort order, where both rows have that cell, decides the
			// result; Descending negates it, so a result of 1 becomes -1 and item1 goes first.
			for (int i = 0; i < _Owner.Columns.Count; i++) {
				ListViewColumn column = _Owner.Columns[i];
				if (item1.SubItems.Count > i &&
					item2.SubItems.Count > i && 
					column.Sort != SortOrder.None) {
					int res = _Owner.CompareItems(item1, item2, i);
					switch (column.Sort) {
						case SortOrder.Ascending:
							return res;
						case SortOrder.Descending:
							return -res;
					}
				}
			}
			// With no sort column, or on a tie, rows keep their current order. Example: Orders 2
			// and 5 give -3.
			return item1.Order - item2.Order;
		}

		#endregion
	}
}
