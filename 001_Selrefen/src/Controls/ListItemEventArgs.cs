/*
 * Names the row whose selection changed, for the list view's ItemSelectedChanged event.
 */
using System;

namespace Selrefen.Controls {
	public class ListItemEventArgs : EventArgs {
		private ListItem _Item;

		public ListItemEventArgs(ListItem item) {
			_Item = item;
		}

		public ListItem Item {
			get { return _Item; }
		}
	}
}
