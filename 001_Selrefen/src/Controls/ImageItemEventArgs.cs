/*
 * Names the picture that an ImageSelector added or removed.
 */
using System;

namespace Selrefen.Controls
{
	public class ImageItemEventArgs : EventArgs
	{
		public ImageItemEventArgs( ImageItem item )
		{
			_Item = item;
		}

		public ImageItem Item
		{
			get { return _Item; }
		}

		private ImageItem _Item;
	}
}
