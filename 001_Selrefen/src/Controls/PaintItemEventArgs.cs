/*
 * Lets the owner of a list view draw into one cell after the view has drawn the cell's own image
 * and text. Area is the cell's rectangle inside its margins.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Controls {
	public class PaintItemEventArgs : PaintEventArgs {
		private ListItem _Item;
		private int _Column;
		private Rectangle _Area;

		public PaintItemEventArgs(Graphics g, Rectangle area, ListItem item, int column) : base(g, area) {
			_Item = item;
			_Column = column;
			_Area = area;
		}

		public ListItem Item {
			get { return _Item; }
		}

		public int Column {
			get { return _Column; }
		}

		public Rectangle Area {
			get { return _Area; }
		}
	}
}
