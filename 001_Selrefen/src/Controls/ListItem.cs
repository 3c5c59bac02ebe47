/*
 * A row of the list: an array of cells whose first cell carries the row's text, image and image
 * index, plus row-level font, colour, indent, hover and selection state. Every visible change goes
 * through Changed, which forwards to the owning row collection so the view can repaint; a row
 * without an owner only stores the value. Selecting a row also adds it to, or removes it from, the
 * owning view's selected-items collection. That collection sets Selected back, and the equality
 * guard in the setter ends that round trip.
 */
using System.Drawing;
using System.ComponentModel;

namespace Selrefen.Controls {
	public class ListItem {
		internal ListSubItem[] _Items;
		private ListSubItemCollection _SubItems;
		private ListItemCollection _Owner;
		private int _Order;
		private bool _Selected;
		private bool _Hovered;
		private Font _Font;
		private object _Tag;
		private int _Indent;
		private Color _ForeColor = Color.Empty;
		
		public ListItem() {
			// Cell 0 always exists, so Text, Image and ImageIndex can read _Items[0] without a
			// check.
			_Items = new ListSubItem[] { new ListSubItem(this) };
			_SubItems = new ListSubItemCollection(this);
		}

		public ListSubItemCollection SubItems {
			get { return _SubItems; }
		}

		internal void SetOwner(ListItemCollection owner) {
			// Clearing the selection before the owner is swapped removes the row from the old
			// view's selected set, because afterwards the lookup would go through the new owner.
			Selected = false;
			_Owner = owner;
		}

		internal void Changed(ListSubItem item) {
			if (_Owner != null) {
				_Owner.ItemChanged(this);
			}
		}

		/// <summary>
		/// Kept equal to the row's index by ListItemCollection; -1 marks a row taken out of the
		/// collection, and the value breaks ties when sorting.
		/// </summary>
		internal int Order {
			get { return _Order; }
			set { _Order = value; }
		}

		public string Text {
			get { return _Items[0].Text; }
			set { _Items[0].Text = value; }
		}

		public bool Selected {
			get { return _Selected; }
			set {
				// SelectedListItemCollection.Add and Remove set this property again; because the
				// value already matches, that nested call does nothing.
				if (value != _Selected) {
					_Selected = value;
					if (_Owner != null && _Owner.Owner != null) {
						if (_Selected) {
							_Owner.Owner.SelectedItems.Add(this);
						} else {
							_Owner.Owner.SelectedItems.Remove(this);
						}
						_Owner.Owner.OnItemSelectedChanged(new ListItemEventArgs(this));
					}
					Changed(null);
				}
			}
		}

		public bool Hovered {
			get { return _Hovered; }
			set {
				if (value != _Hovered) {
					_Hovered = value;
					// Only becoming hovered is passed to the view; losing hover just triggers a
					// repaint.
					if (value && _Owner != null && _Owner.Owner != null) {
						_Owner.Owner.Hovered = this;
					}
					Changed(null);
				}
			}
		}
		
		[DefaultValue(null)]
		public Font Font {
			get { return _Font; }
			set {
				if (value != _Font) {
					_Font = value;
					Changed(null);
				}
			}
		}

		public Color ForeColor {
			get { return _ForeColor; }
			set {
				if (value != _ForeColor) {
					_ForeColor = value;
					Changed(null);
				}
			}
		}

		/// <summary>
		/// Color.Empty is the default, so only a colour that has been set is serialized, and Reset
		/// returns to it.
		/// </summary>
		private bool ShouldSerializeForeColor() {
			return _ForeColor != Color.Empty;
		}

		private void ResetForeColor() {
			ForeColor = Color.Empty;
		}

		public object Tag {
			get { return _Tag; }
			set { _Tag = value; }
		}

		[DefaultValue(-1)]
		public int ImageIndex {
			get { return _Items[0].ImageIndex; }
			set { _Items[0].ImageIndex = value; }
		}

		[DefaultValue(null)]
		public Image Image {
			get { return _Items[0].Image; }
			set { _Items[0].Image = value; }
		}

		[DefaultValue(0)]
		public int Indent {
			get { return _Indent; }
			set {
				if (value != _Indent) {
					_Indent = value;
					Changed(null);
				}
			}
		}
	}
}
