/*
 * An owner-drawn list of rows in columns. A header of gel above the rows shows the columns; a click
 * on a column's header sorts the rows by it (ascending, then descending), and dragging a fixed
 * column's edge changes its width. Rows are compared through ItemCompare, which starts from the
 * cells' texts. Each cell shows its image (when its column ShowImages) and text, and PaintItem
 * then lets the owner draw into it.
 * SelectedIndex is the focused row. Setting it focuses that row and, unless the row is already
 * selected, makes it the only selected row. A click does the same; with MultiSelect, Ctrl+click
 * adds or removes a row and Shift+click or Shift+arrows select the rows from the last clicked one.
 * The row collection reports inserted and removed rows so the focus stays on the same row; when
 * the focused row is removed, the row that takes its place (or the new last row) is selected.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls {
	[DefaultEvent("SelectedIndexChanged")]
	public class CustomListView : ControlBase {
		private ListViewColumnCollection _Columns;
		private ListItemCollection _Items;
		private SelectedListItemCollection _SelectedItems;
		private VScrollBar _VScroll;
		private bool _ScrollShown;
		private GelPainter _HeaderPainter = new GelPainter();

		private int _SelectedIndex = -1;
		/// <summary>
		/// Set when the focused row leaves the list, until another row is focused.
		/// </summary>
		private bool _FocusRemoved;
		/// <summary>
		/// The row a Shift selection reaches back to.
		/// </summary>
		private ListItem _Anchor;
		private ListItem _Hovered;
		private bool _UpdatingSelection;
		private bool _MultiSelect;

		private int _VScrollPos;
		private int _ItemHeight = 17;
		private int _HeaderHeight = 20;
		private int _IndentWidth = 16;
		private Color _HighlightColor = SystemColors.Highlight;
		private Color _PrimaryColor = Color.CornflowerBlue;
		private Color _SecondaryColor = Color.White;

		private ListViewColumn _Resizing;
		private int _ResizeStartX;
		private int _ResizeStartWidth;

		public CustomListView() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.Opaque, true);
			BackColor = SystemColors.Window;

			_Columns = new ListViewColumnCollection(this);
			_Items = new ListItemCollection(this);
			_SelectedItems = new SelectedListItemCollection(this);

			_VScroll = new VScrollBar();
			_VScroll.Dock = DockStyle.Right;
			_VScroll.Visible = false;
			_VScroll.ValueChanged += new EventHandler(VScroll_ValueChanged);
			Controls.Add(_VScroll);
		}

		#region Collections

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ListViewColumnCollection Columns {
			get { return _Columns; }
		}

		[Browsable(false)]
		public ListItemCollection Items {
			get { return _Items; }
		}

		[Browsable(false)]
		public SelectedListItemCollection SelectedItems {
			get { return _SelectedItems; }
		}

		[Browsable(false)]
		public bool IsSorted {
			get { return _Columns.SortedColumn != null; }
		}

		#endregion

		#region Appearance

		[DefaultValue(17)]
		public int ItemHeight {
			get { return _ItemHeight; }
			set {
				if (value > 0 && value != _ItemHeight) {
					_ItemHeight = value;
					UpdateScrollBars();
					Invalidate();
				}
			}
		}

		[DefaultValue(20)]
		public int HeaderHeight {
			get { return _HeaderHeight; }
			set {
				if (value >= 0 && value != _HeaderHeight) {
					_HeaderHeight = value;
					UpdateScrollBars();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// How far a row's first cell moves right for each step of the row's Indent.
		/// </summary>
		[DefaultValue(16)]
		public int IndentWidth {
			get { return _IndentWidth; }
			set {
				if (value != _IndentWidth) {
					_IndentWidth = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The colour of selected rows.
		/// </summary>
		public Color HighlightColor {
			get { return _HighlightColor; }
			set {
				if (value != _HighlightColor) {
					_HighlightColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The colour of the header's gel.
		/// </summary>
		public Color PrimaryColor {
			get { return _PrimaryColor; }
			set {
				if (value != _PrimaryColor) {
					_PrimaryColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The colour of every second row.
		/// </summary>
		public Color SecondaryColor {
			get { return _SecondaryColor; }
			set {
				if (value != _SecondaryColor) {
					_SecondaryColor = value;
					Invalidate();
				}
			}
		}

		public override void ApplyColorSettings(ColorSettings c) {
			ForeColor = c.NormalTextColor;
		}

		#endregion

		#region Selection

		[DefaultValue(false)]
		public bool MultiSelect {
			get { return _MultiSelect; }
			set {
				_MultiSelect = value;
				_SelectedItems.AllowMultiSelect = value;
			}
		}

		/// <summary>
		/// True while the view changes several rows' selection as one step.
		/// </summary>
		[Browsable(false)]
		public bool UpdatingSelection {
			get { return _UpdatingSelection; }
		}

		[Browsable(false)]
		public ListItem FocusedItem {
			get { return _SelectedIndex >= 0 && _SelectedIndex < _Items.Count ? _Items[_SelectedIndex] : null; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectedIndex {
			get { return _SelectedIndex; }
			set { SetFocused(value, false); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ListItem Hovered {
			get { return _Hovered; }
			set {
				if (value == _Hovered) {
					return;
				}
				ListItem old = _Hovered;
				_Hovered = value;
				if (old != null) {
					old.Hovered = false;
				}
				if (value != null) {
					value.Hovered = true;
				}
			}
		}

		/// <summary>
		/// Focuses the row at index, or none for -1. The row is selected: alone when only is set or
		/// when it was not selected yet.
		/// </summary>
		private void SetFocused(int index, bool only) {
			ListItem item = index >= 0 && index < _Items.Count ? _Items[index] : null;
			int old = _SelectedIndex;
			_FocusRemoved = false;
			if (item != null && (only || !item.Selected)) {
				SelectOnly(item);
			} else {
				_SelectedIndex = item == null ? -1 : index;
				if (item != null) {
					_Anchor = item;
				}
			}
			if (_SelectedIndex != old) {
				ScrollInView(item);
				Invalidate();
				OnSelectedIndexChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Makes item the focused and only selected row.
		/// </summary>
		private void SelectOnly(ListItem item) {
			_UpdatingSelection = true;
			try {
				// The focus moves first, so unselecting the old focused row asks for no other.
				_SelectedIndex = _Items.IndexOf(item);
				foreach (ListItem other in new ArrayList(_SelectedItems)) {
					if (other != item) {
						other.Selected = false;
					}
				}
				item.Selected = true;
			} finally {
				_UpdatingSelection = false;
			}
			_Anchor = item;
		}

		/// <summary>
		/// Selects the rows from the anchor to index, and only those, and focuses index.
		/// </summary>
		private void SelectRange(int index) {
			int from = _Anchor == null ? -1 : _Items.IndexOf(_Anchor);
			if (from < 0) {
				SetFocused(index, true);
				return;
			}
			int old = _SelectedIndex;
			int low = Math.Min(from, index);
			int high = Math.Max(from, index);
			_UpdatingSelection = true;
			try {
				_SelectedIndex = index;
				_FocusRemoved = false;
				foreach (ListItem other in new ArrayList(_SelectedItems)) {
					int i = _Items.IndexOf(other);
					if (i < low || i > high) {
						other.Selected = false;
					}
				}
				for (int i = low; i <= high; i++) {
					_Items[i].Selected = true;
				}
			} finally {
				_UpdatingSelection = false;
			}
			ScrollInView(_Items[index]);
			Invalidate();
			if (old != index) {
				OnSelectedIndexChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Adds the row at index to the selection and focuses it, or takes it out of the selection.
		/// </summary>
		private void ToggleRow(int index) {
			ListItem item = _Items[index];
			_Anchor = item;
			if (item.Selected) {
				// Unselecting the focused row moves the focus through SelectAnother.
				item.Selected = false;
				Invalidate();
				return;
			}
			int old = _SelectedIndex;
			_SelectedIndex = index;
			_FocusRemoved = false;
			item.Selected = true;
			Invalidate();
			if (old != index) {
				OnSelectedIndexChanged(EventArgs.Empty);
			}
		}

		public void SelectAll() {
			if (!_MultiSelect) {
				return;
			}
			foreach (ListItem item in new ArrayList(_Items)) {
				item.Selected = true;
			}
		}

		/// <summary>
		/// Called when the focused row leaves the selection or the list. Another selected row takes
		/// the focus; with none left, a removed row's place is selected, while a row that was only
		/// unselected keeps the focus.
		/// </summary>
		internal void SelectAnother() {
			if (_SelectedItems.Count > 0) {
				_FocusRemoved = false;
				ListItem focused = FocusedItem;
				if (focused == null || !focused.Selected) {
					_SelectedIndex = _Items.IndexOf(_SelectedItems[0]);
					Invalidate();
					OnSelectedIndexChanged(EventArgs.Empty);
				}
				return;
			}
			if (!_FocusRemoved) {
				return;
			}
			_FocusRemoved = false;
			// ItemRemoved left the index on the row that took the removed row's place.
			int index = _SelectedIndex;
			_SelectedIndex = -1;
			if (index >= 0 && index < _Items.Count) {
				SelectOnly(_Items[index]);
			}
			ScrollInView(FocusedItem);
			Invalidate();
			OnSelectedIndexChanged(EventArgs.Empty);
		}

		internal void ItemInserted(int index) {
			if (_SelectedIndex >= index) {
				_SelectedIndex++;
			}
		}

		internal void ItemRemoved(int index) {
			if (index < _SelectedIndex) {
				_SelectedIndex--;
			} else if (index == _SelectedIndex) {
				_FocusRemoved = true;
				if (_SelectedIndex >= _Items.Count) {
					_SelectedIndex = _Items.Count - 1;
				}
			}
			if (_Hovered != null && !_Items.Contains(_Hovered)) {
				_Hovered = null;
			}
		}

		/// <summary>
		/// Follows the focused row to its place after the rows were sorted again.
		/// </summary>
		internal void UpdateSelectedIndex(int index) {
			_SelectedIndex = index;
			ScrollInView(FocusedItem);
			Invalidate();
		}

		public event EventHandler SelectedIndexChanged;

		protected virtual void OnSelectedIndexChanged(EventArgs e) {
			if (SelectedIndexChanged != null) {
				SelectedIndexChanged(this, e);
			}
		}

		public event ListItemEventHandler ItemSelectedChanged;

		protected internal virtual void OnItemSelectedChanged(ListItemEventArgs e) {
			if (ItemSelectedChanged != null) {
				ItemSelectedChanged(this, e);
			}
		}

		#endregion

		#region Sorting

		public event ListItemCompareEventHandler ItemCompare;

		protected virtual void OnItemCompare(ListItemCompareEventArgs e) {
			if (ItemCompare != null) {
				ItemCompare(this, e);
			}
		}

		internal int CompareItems(ListItem item1, ListItem item2, int column) {
			ListItemCompareEventArgs e = new ListItemCompareEventArgs(item1, item2, column);
			OnItemCompare(e);
			return e.CompareResult;
		}

		#endregion

		#region Layout and scrolling

		private int ContentWidth {
			get { return ClientSize.Width - (_ScrollShown ? _VScroll.Width : 0); }
		}

		private int VisibleHeight {
			get { return Math.Max(ClientSize.Height - _HeaderHeight, 0); }
		}

		/// <summary>
		/// The columns' widths: fixed columns keep theirs, and AutoSize columns share what is left
		/// by their weights.
		/// </summary>
		private int[] ColumnWidths() {
			int count = _Columns.Count;
			int[] widths = new int[count];
			int rest = ContentWidth;
			int weights = 0;
			int last = -1;
			for (int i = 0; i < count; i++) {
				ListViewColumn column = _Columns[i];
				if (column.AutoSize) {
					weights += Math.Max(column.AutoSizeWeight, 1);
					last = i;
				} else {
					widths[i] = Math.Max(column.Width, column.MinWidth);
					rest -= widths[i];
				}
			}
			rest = Math.Max(rest, 0);
			int given = 0;
			for (int i = 0; i < count; i++) {
				ListViewColumn column = _Columns[i];
				if (column.AutoSize) {
					int share = i == last ? rest - given : rest * Math.Max(column.AutoSizeWeight, 1) / weights;
					given += share;
					widths[i] = Math.Max(share, column.MinWidth);
				}
			}
			return widths;
		}

		private Rectangle RowRectangle(int index) {
			return new Rectangle(0, _HeaderHeight + index * _ItemHeight - _VScrollPos, ContentWidth, _ItemHeight);
		}

		private int RowAt(int y) {
			if (y < _HeaderHeight) {
				return -1;
			}
			int index = (y - _HeaderHeight + _VScrollPos) / _ItemHeight;
			return index < _Items.Count ? index : -1;
		}

		private ColumnHitTest HitTestHeader(int x, out int column) {
			int[] widths = ColumnWidths();
			int left = 0;
			for (int i = 0; i < widths.Length; i++) {
				int right = left + widths[i];
				if (x >= left && x < right) {
					column = i;
					if (x >= right - 3 && !_Columns[i].AutoSize) {
						return ColumnHitTest.ResizeRight;
					}
					if (x < left + 3 && i > 0 && !_Columns[i - 1].AutoSize) {
						return ColumnHitTest.ResizeLeft;
					}
					return ColumnHitTest.Column;
				}
				left = right;
			}
			column = -1;
			return ColumnHitTest.Nowhere;
		}

		[DefaultValue(0)]
		public int VScrollPos {
			get { return _VScrollPos; }
			set {
				int max = Math.Max(_Items.Count * _ItemHeight - VisibleHeight, 0);
				value = Math.Max(0, Math.Min(value, max));
				if (value != _VScrollPos) {
					_VScrollPos = value;
					Invalidate();
				}
				if (_ScrollShown && _VScroll.Value != value) {
					_VScroll.Value = value;
				}
			}
		}

		private void VScroll_ValueChanged(object sender, EventArgs e) {
			VScrollPos = _VScroll.Value;
		}

		internal void UpdateScrollBars() {
			int content = _Items.Count * _ItemHeight;
			int visible = VisibleHeight;
			bool show = visible > 0 && content > visible;
			if (show) {
				_VScroll.Minimum = 0;
				_VScroll.Maximum = content - 1;
				_VScroll.LargeChange = visible;
				_VScroll.SmallChange = _ItemHeight;
			}
			if (show != _ScrollShown) {
				_ScrollShown = show;
				_VScroll.Visible = show;
				Invalidate();
			}
			VScrollPos = _VScrollPos;
		}

		public void ScrollInView(ListItem item) {
			int index = item == null ? -1 : _Items.IndexOf(item);
			if (index < 0) {
				return;
			}
			int top = index * _ItemHeight;
			if (top < _VScrollPos) {
				VScrollPos = top;
			} else if (top + _ItemHeight > _VScrollPos + VisibleHeight) {
				VScrollPos = top + _ItemHeight - VisibleHeight;
			}
		}

		protected override void OnSizeChanged(EventArgs e) {
			// ControlBase sizes the view before this class's constructor has run.
			if (_VScroll != null) {
				UpdateScrollBars();
			}
			base.OnSizeChanged(e);
		}

		#endregion

		#region Painting

		/// <summary>
		/// Repaints the row, or the whole view for null.
		/// </summary>
		public void Invalidate(ListItem item) {
			if (item == null) {
				Invalidate();
				return;
			}
			int index = _Items.IndexOf(item);
			if (index >= 0) {
				Invalidate(RowRectangle(index));
			}
		}

		internal void InvalidateHeader() {
			// A column's width moves the cells of every row, not only its header.
			Invalidate();
		}

		public event PaintItemEventHandler PaintItem;

		protected virtual void OnPaintItem(PaintItemEventArgs e) {
			if (PaintItem != null) {
				PaintItem(this, e);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e) {
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g = e.Graphics;
			using (SolidBrush back = new SolidBrush(BackColor)) {
				g.FillRectangle(back, ClientRectangle);
			}
			int[] widths = ColumnWidths();
			if (_HeaderHeight > 0) {
				PaintHeader(g, widths);
			}

			Rectangle rows = new Rectangle(0, _HeaderHeight, ContentWidth, VisibleHeight);
			g.SetClip(rows, CombineMode.Intersect);
			for (int i = _VScrollPos / _ItemHeight; i < _Items.Count; i++) {
				Rectangle row = RowRectangle(i);
				if (row.Top >= rows.Bottom) {
					break;
				}
				if (row.IntersectsWith(e.ClipRectangle)) {
					PaintRow(g, i, row, widths);
				}
			}
			g.ResetClip();
			base.OnPaint(e);
		}

		private void PaintHeader(Graphics g, int[] widths) {
			_HeaderPainter.GelColor = _PrimaryColor;
			_HeaderPainter.State = GelState.Normal;
			_HeaderPainter.FillRectangle(g, new Rectangle(0, 0, ContentWidth, _HeaderHeight), 0, GelStage.All);

			int left = 0;
			for (int c = 0; c < widths.Length; c++) {
				ListViewColumn column = _Columns[c];
				Rectangle cell = new Rectangle(left, 0, widths[c], _HeaderHeight);
				left += widths[c];
				Rectangle text = Rectangle.Inflate(cell, -4, 0);
				if (column.Sort != SortOrder.None) {
					// A small triangle at the right: pointing up for ascending, down for descending.
					int x = text.Right - 8;
					int y = cell.Top + cell.Height / 2;
					int tip = column.Sort == SortOrder.Ascending ? -2 : 2;
					Point[] points = { new Point(x, y - tip), new Point(x + 8, y - tip), new Point(x + 4, y + tip) };
					using (SolidBrush b = new SolidBrush(ForeColor)) {
						g.FillPolygon(b, points);
					}
					text.Width -= 12;
				}
				TextRenderer.DrawText(g, column.Text, Font, text, ForeColor,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
					TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
				g.DrawLine(SystemPens.ControlDark, cell.Right - 1, cell.Top + 2, cell.Right - 1, cell.Bottom - 3);
			}
		}

		private void PaintRow(Graphics g, int index, Rectangle row, int[] widths) {
			ListItem item = _Items[index];
			Color back = index % 2 == 1 ? _SecondaryColor : BackColor;
			if (item.Selected) {
				back = _HighlightColor;
			} else if (item.Hovered) {
				back = ControlUtils.Mix(back, _HighlightColor, 0.15);
			}
			using (SolidBrush b = new SolidBrush(back)) {
				g.FillRectangle(b, row);
			}
			Color fore = item.Selected ? SystemColors.HighlightText : (item.ForeColor.IsEmpty ? ForeColor : item.ForeColor);
			Font font = item.Font != null ? item.Font : Font;

			int left = row.Left;
			for (int c = 0; c < widths.Length; c++) {
				Rectangle area = new Rectangle(left + 2, row.Top, widths[c] - 4, row.Height);
				left += widths[c];
				if (c == 0) {
					area.X += item.Indent * _IndentWidth;
					area.Width -= item.Indent * _IndentWidth;
				}
				if (area.Width <= 0) {
					continue;
				}
				if (c < item.SubItems.Count) {
					PaintCell(g, item.SubItems[c], _Columns[c].ShowImages, area, font, fore);
				}
				OnPaintItem(new PaintItemEventArgs(g, area, item, c));
			}
			if (Focused && index == _SelectedIndex && ShowFocusCues) {
				ControlPaint.DrawFocusRectangle(g, row);
			}
		}

		private void PaintCell(Graphics g, ListSubItem cell, bool showImage, Rectangle area, Font font, Color fore) {
			Image image = cell.Image;
			if (showImage && image != null) {
				// Drawn at its own size, or shrunk to the row's height.
				int height = Math.Min(image.Height, area.Height - 2);
				int width = image.Height > 0 ? image.Width * height / image.Height : 0;
				g.DrawImage(image, new Rectangle(area.Left, area.Top + (area.Height - height) / 2, width, height));
				area.X += width + 4;
				area.Width -= width + 4;
			}
			if (!Utils.IsEmpty(cell.Text) && area.Width > 0) {
				TextRenderer.DrawText(g, cell.Text, font, area, fore,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
					TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			}
		}

		protected override void OnEnter(EventArgs e) {
			Invalidate();
			base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e) {
			Invalidate();
			base.OnLeave(e);
		}

		#endregion

		#region Mouse and keyboard

		protected override void OnMouseDown(MouseEventArgs e) {
			Focus();
			if (e.Y < _HeaderHeight) {
				if (e.Button == MouseButtons.Left) {
					int column;
					ColumnHitTest hit = HitTestHeader(e.X, out column);
					if (hit == ColumnHitTest.ResizeLeft || hit == ColumnHitTest.ResizeRight) {
						_Resizing = _Columns[hit == ColumnHitTest.ResizeLeft ? column - 1 : column];
						_ResizeStartX = e.X;
						_ResizeStartWidth = _Resizing.Width;
					} else if (hit == ColumnHitTest.Column) {
						ListViewColumn sorted = _Columns[column];
						sorted.Sort = sorted.Sort == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
					}
				}
			} else {
				int index = RowAt(e.Y);
				if (index >= 0) {
					Keys keys = Control.ModifierKeys;
					if (e.Button == MouseButtons.Left) {
						if (_MultiSelect && (keys & Keys.Shift) != 0) {
							SelectRange(index);
						} else if (_MultiSelect && (keys & Keys.Control) != 0) {
							ToggleRow(index);
						} else {
							SetFocused(index, true);
						}
					} else if (e.Button == MouseButtons.Right && !_Items[index].Selected) {
						SetFocused(index, true);
					}
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			if (_Resizing != null && e.Button == MouseButtons.Left) {
				_Resizing.Width = Math.Max(Math.Max(_Resizing.MinWidth, 8), _ResizeStartWidth + e.X - _ResizeStartX);
			} else {
				int column;
				ColumnHitTest hit = e.Y < _HeaderHeight ? HitTestHeader(e.X, out column) : ColumnHitTest.Nowhere;
				Cursor = hit == ColumnHitTest.ResizeLeft || hit == ColumnHitTest.ResizeRight ? Cursors.VSplit : Cursors.Default;
				int index = RowAt(e.Y);
				Hovered = index >= 0 ? _Items[index] : null;
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			_Resizing = null;
			base.OnMouseUp(e);
		}

		protected override void OnMouseLeave(EventArgs e) {
			Hovered = null;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			VScrollPos -= e.Delta * 3 * _ItemHeight / 120;
			base.OnMouseWheel(e);
		}

		protected override bool IsInputKey(Keys keyData) {
			switch (keyData & Keys.KeyCode) {
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			int index = _SelectedIndex;
			int page = Math.Max(VisibleHeight / _ItemHeight, 1);
			bool move = true;
			switch (e.KeyCode) {
				case Keys.Up:
					index--;
					break;
				case Keys.Down:
					index++;
					break;
				case Keys.PageUp:
					index -= page;
					break;
				case Keys.PageDown:
					index += page;
					break;
				case Keys.Home:
					index = 0;
					break;
				case Keys.End:
					index = _Items.Count - 1;
					break;
				default:
					move = false;
					if (e.KeyCode == Keys.A && e.Control) {
						SelectAll();
						e.Handled = true;
					}
					break;
			}
			if (move && _Items.Count > 0) {
				index = Math.Max(0, Math.Min(index, _Items.Count - 1));
				if (_MultiSelect && e.Shift) {
					SelectRange(index);
				} else {
					SetFocused(index, true);
				}
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}

		#endregion
	}
}
