/*
 * Tracks a view's selected rows and keeps each row's Selected flag in step: adding sets the flag
 * true and removing sets it false. ListItem.Selected calls back into Add and Remove, and the
 * duplicate and equality checks on both sides stop the loop. Without multi-select the collection
 * holds at most one row, and a new selection replaces the old one. It also keeps the view's
 * SelectedIndex aligned and asks the view to pick another row when the focused row leaves.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Selrefen.Controls {
	public class SelectedListItemCollection : CollectionBase {
		private CustomListView _Owner;
		private bool _AllowMultiSelect;
		
		internal SelectedListItemCollection(CustomListView owner) {
			_Owner = owner;
		}
		public CustomListView Owner {
			get { return _Owner; }
		}
		internal bool AllowMultiSelect {
			get { return _AllowMultiSelect; }
			set {
				_AllowMultiSelect = value;

				// Turning multi-select off keeps only the first selected row. The loop stops at
				// index 1 and walks backwards so the remaining indexes stay valid, and each
				// row leaves through Remove, which unselects it.
				if (!_AllowMultiSelect) {
					for (int i = InnerList.Count - 1; i > 0; i--) {
						Remove((ListItem)InnerList[i]);
					}
				}
			}
		}

		public void Add(ListItem item) {
			if (InnerList.IndexOf(item) >= 0) {
				return;
			}
			// In single-select mode a new row takes slot 0 through the indexer, which unselects
			// the previous row.
			if (_AllowMultiSelect || InnerList.Count == 0) {
				InnerList.Add(item);
			} else {
				ListItem oldItem = this[0];
				this[0] = item;
				if (oldItem != null) {
					oldItem.Selected = false;
				}
			}
			item.Selected = true;
			// Only the first selection, made while SelectedIndex is still negative, sets the
			// index, using the row's position in the view's Items.
			if (_Owner.SelectedIndex < 0) {
				_Owner.SelectedIndex = _Owner.Items.IndexOf(item);
			}
		}

		public int IndexOf(ListItem Item) {
			return InnerList.IndexOf(Item);
		}

		public bool Contains(ListItem Item) {
			return InnerList.Contains(Item);
		}

		public ListItem this[int index] {
			get { return (ListItem)InnerList[index]; }
			set {
				ListItem oldItem = (ListItem)InnerList[index];
				InnerList[index] = value;
				if (oldItem != null) {
					oldItem.Selected = false;
				}
				value.Selected = true;
			}
		}

		public void Remove(ListItem item) {
			// Checked before the row leaves, so focus can be moved afterwards.
			bool needSelectAnother = item == _Owner.FocusedItem;
			
			InnerList.Remove(item);
			item.Selected = false;

			if (needSelectAnother) {
				_Owner.SelectAnother();
			}
		}
		
		protected override void OnClear() {
			// While the view is updating its selection, clearing leaves SelectedIndex alone;
			// otherwise it resets the index to -1.
			if (!_Owner.UpdatingSelection) {
				_Owner.SelectedIndex = -1;
			}
			
			// Each row passes through OnRemove so its Selected flag is cleared before the list is
			// emptied.
			for (int i = InnerList.Count - 1; i >= 0; i--) {
				OnRemove(i, InnerList[i]);
			}

			base.OnClear();
		}

		protected override void OnInsertComplete(int index, object value) {
			if (InnerList.IndexOf(value) != index || InnerList.LastIndexOf(value) != index) {
				InnerList.RemoveAt(index);
				return;
			}
			
			ListItem item = (ListItem)value;
			// Rows inserted through the IList interface are marked selected here.
			item.Selected = true;

			base.OnInsertComplete(index, item);
		}

		protected override void OnRemove(int index, object value) {
			if (value == _Owner.FocusedItem && !_Owner.UpdatingSelection) {
				_Owner.SelectedIndex = -1;
			}

			ListItem item = (ListItem)value;
			item.Selected = false;

			base.OnRemove(index, value);
		}
	}
}
