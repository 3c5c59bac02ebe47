/*
 * Carries one comparison of two rows on one column for the list view's ItemCompare event. The
 * result starts as the case-insensitive order of the two cells' texts; a handler may replace it
 * with its own order for columns whose text does not sort well, such as dates or durations.
 */
using System;

namespace Selrefen.Controls {
	public class ListItemCompareEventArgs : EventArgs {
		private ListItem _Item1;
		private ListItem _Item2;
		private int _Column;
		private int _CompareResult;

		public ListItemCompareEventArgs(ListItem item1, ListItem item2, int column) {
			_Item1 = item1;
			_Item2 = item2;
			_Column = column;
			_CompareResult = string.Compare(item1.SubItems[column].Text, item2.SubItems[column].Text, true);
		}

		public ListItem Item1 {
			get { return _Item1; }
		}

		public ListItem Item2 {
			get { return _Item2; }
		}

		public int Column {
			get { return _Column; }
		}

		public int CompareResult {
			get { return _CompareResult; }
			set { _CompareResult = value; }
		}
	}
}
