/*
 * A picture offered by an ImageSelector: one of the program's own images (FromResource), which
 * stays in the selector, or a picture file the user added, which the user may remove again.
 * FileName is the image's name or the file's path, and is what the program stores.
 */
using System.Drawing;
using Selrefen.Images;

namespace Selrefen.Controls
{
	public class ImageItem : GelItem
	{
		private string _FileName;
		private bool _IsResource;

		public ImageItem( string fileName ) :
			base( null, ImageCache.LoadImage( fileName ) )
		{
			_FileName = fileName;
		}

		private ImageItem( string resourceName, Image image ) :
			base( null, image )
		{
			_FileName = resourceName;
			_IsResource = true;
		}

		public static ImageItem FromResource( string resourceName )
		{
			return new ImageItem( resourceName, ImageManager.LoadImage( resourceName ) );
		}

		public string FileName
		{
			get { return _FileName; }
		}

		internal bool IsResource
		{
			get { return _IsResource; }
		}
	}
}
