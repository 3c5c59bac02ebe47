/*
 * Holds the view's columns, attaching each column through SetOwner on every add path and detaching
 * it on remove. A column reports header changes through ColumnChanged and sort changes through
 * ColumnSortChanged. ColumnSortChanged keeps a single sort column by setting every other column to
 * None, records it as SortedColumn, and resorts the rows.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Selrefen.Controls {
	public class ListViewColumnCollection : CollectionBase {
		private CustomListView _Owner;
		private ListViewColumn _SortedColumn;
		private bool _UpdatingSortedColumn;
		
		internal ListViewColumnCollection(CustomListView owner) {
			_Owner = owner;
		}

		public CustomListView Owner {
			get {
				return _Owner;
			}
		}

		public ListViewColumn Add() {
			ListViewColumn c = new ListViewColumn();
			// InnerList.Add bypasses OnInsert, so the owner is set explicitly.
			InnerList.Add(c);
			c.SetOwner(this);
			return c;
		}
		
		public ListViewColumn Add(string text) {
			ListViewColumn c = new ListViewColumn();
			c.Text = text;
			InnerList.Add(c);
			c.SetOwner(this);
			return c;
		}

		public int Add(ListViewColumn column) {
			column.SetOwner(this);
			return InnerList.Add(column);
		}

		public int IndexOf(ListViewColumn column) {
			return InnerList.IndexOf(column);
		}

		public bool Contains(ListViewColumn column) {
			return InnerList.Contains(column);
		}

		public ListViewColumn this[int index] {
			get {
				return (ListViewColumn)InnerList[index];
			}
			set {
				((ListViewColumn)InnerList[index]).SetOwner(null);
				InnerList[index] = value;
				value.SetOwner(this);
			}
		}

		public void Remove(ListViewColumn column) {
			column.SetOwner(null);
			InnerList.Remove(column);
		}

		protected override void OnInsert(int index, object value) {
			((ListViewColumn)value).SetOwner(this);
			base.OnInsert(index, value);
		}

		protected override void OnRemove(int index, object value) {
			((ListViewColumn)value).SetOwner(null);
			base.OnRemove(index, value);
		}

		internal void ColumnChanged(ListViewColumn column) {
			_Owner.InvalidateHeader();
		}
		
		public ListViewColumn SortedColumn {
			get { return _SortedColumn; }
		}
		
		internal void ColumnSortChanged(ListViewColumn column) {
			if (column.Sort != SortOrder.None) {
				// If clearing another column's Sort re-enters here with None, this flag keeps that
				// call from wiping the _SortedColumn just recorded.
				_UpdatingSortedColumn = true;
				try {
					_SortedColumn = column;
					foreach (ListViewColumn c in InnerList) {
						if (c != column) {
							c.Sort = SortOrder.None;
						}
					}
				} finally {
					_UpdatingSortedColumn = false;
				}
			} else if (!_UpdatingSortedColumn) {
				_SortedColumn = null;
			}
			// Rows are resorted on every sort change, so they follow the new order at once.
			_Owner.Items.Resort();
		}
	}
}
