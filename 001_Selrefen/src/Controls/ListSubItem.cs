/*
 * One cell of a row, holding text, an image and an image index. Each setter stores only a value
 * that differs from the current one and then notifies the owning row, which passes the change up
 * to its collection.
 */
using System.Drawing;
using System.ComponentModel;

namespace Selrefen.Controls {
	public class ListSubItem {
		private ListItem _Item;
		private string _Text;
		private Image _Image;
		/// <summary>
		/// -1 is the starting value, matching the DefaultValue attribute below.
		/// </summary>
		private int _ImageIndex = -1;
		
		internal ListSubItem(ListItem item) {
			_Item = item;
		}
		
		protected void Changed() {
			if (_Item != null) {
				_Item.Changed(this);
			}
		}

		public string Text {
			get { return _Text; }
			set {
				// Strings compare by value here, so assigning equal text causes no change
				// notification.
				if (value != _Text) {
					_Text = value;
					Changed();
				}
			}
		}

		[DefaultValue(-1)]
		public int ImageIndex {
			get { return _ImageIndex; }
			set {
				if (value != _ImageIndex) {
					_ImageIndex = value;
					Changed();
				}
			}
		}

		[DefaultValue(null)]
		public Image Image {
			get { return _Image; }
			set {
				if (value != _Image) {
					_Image = value;
					Changed();
				}
			}
		}
	}
}
