/*
 * One column of a CustomListView: its header text, its width (or, with AutoSize, a share of the
 * width the fixed columns leave, weighed by AutoSizeWeight and never below MinWidth), whether its
 * cells show their images, and its sort order. Header changes reach the view through
 * ColumnChanged, sort changes through ColumnSortChanged.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Selrefen.Controls {
	public class ListViewColumn {
		private ListViewColumnCollection _Owner;
		private string _Text;
		private int _Width = 100;
		private bool _AutoSize;
		private int _AutoSizeWeight = 1;
		private int _MinWidth;
		private bool _ShowImages;
		private SortOrder _Sort = SortOrder.None;

		internal void SetOwner(ListViewColumnCollection owner) {
			_Owner = owner;
		}

		private void Changed() {
			if (_Owner != null) {
				_Owner.ColumnChanged(this);
			}
		}

		/// <summary>
		/// The column's place in its view, or -1 outside a view.
		/// </summary>
		[Browsable(false)]
		public int Index {
			get { return _Owner == null ? -1 : _Owner.IndexOf(this); }
		}

		[DefaultValue(null)]
		public string Text {
			get { return _Text; }
			set {
				if (value != _Text) {
					_Text = value;
					Changed();
				}
			}
		}

		[DefaultValue(100)]
		public int Width {
			get { return _Width; }
			set {
				if (value != _Width) {
					_Width = value;
					Changed();
				}
			}
		}

		[DefaultValue(false)]
		public bool AutoSize {
			get { return _AutoSize; }
			set {
				if (value != _AutoSize) {
					_AutoSize = value;
					Changed();
				}
			}
		}

		[DefaultValue(1)]
		public int AutoSizeWeight {
			get { return _AutoSizeWeight; }
			set {
				if (value != _AutoSizeWeight) {
					_AutoSizeWeight = value;
					Changed();
				}
			}
		}

		[DefaultValue(0)]
		public int MinWidth {
			get { return _MinWidth; }
			set {
				if (value != _MinWidth) {
					_MinWidth = value;
					Changed();
				}
			}
		}

		[DefaultValue(false)]
		public bool ShowImages {
			get { return _ShowImages; }
			set {
				if (value != _ShowImages) {
					_ShowImages = value;
					Changed();
				}
			}
		}

		[DefaultValue(SortOrder.None)]
		public SortOrder Sort {
			get { return _Sort; }
			set {
				if (value != _Sort) {
					_Sort = value;
					if (_Owner != null) {
						_Owner.ColumnSortChanged(this);
					}
				}
			}
		}
	}
}
