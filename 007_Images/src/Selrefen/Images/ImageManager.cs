/*
 * Loads PNG bitmaps and ICO icons embedded in this assembly and caches each by name in a static
 * table, so repeated requests share one object. The dispose methods empty a table, which
 * invalidates graphics handed out earlier.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Selrefen.Images {
	public class ImageManager {

		private ImageManager() {
		}

		public static void DisposeImages() {
			Hashtable images = _Images;
			_Images = new Hashtable();
			foreach (Bitmap image in images.Values)
			{
				if (image != null)
					image.Dispose();
			}
		}
		
		public static Bitmap LoadImage(string name) {
			if (name == null)
				return null;

			Bitmap image = (Bitmap)_Images[name];

			if (image == null)
			{
				string filename = name + ".png";
				// A name like Open probes the resource Selrefen.Images.Open.png. When that resource
				// is absent, the null stored below looks the same as a miss, so the probe repeats
				// on each call.
				if (typeof(ImageManager).Assembly.GetManifestResourceInfo(typeof(ImageManager).Namespace + Type.Delimiter + filename) != null)
					image = new Bitmap(typeof(ImageManager), filename);
				_Images[name] = image;
			}

			return image;
		}

		public static void DisposeIcons() {
			Hashtable icons = _Icons;
			_Icons = new Hashtable();
			foreach (Icon icon in icons.Values)
			{
				if (icon != null)
					icon.Dispose();
			}
		}

		public static Icon LoadIcon(string name) {
			Icon icon = (Icon)_Icons[name];

			if (icon == null)
			{
				icon = new Icon(typeof(ImageManager), name + ".ico");
				_Icons[name] = icon;
			}

			return icon;
		}

		private static Hashtable _Images = new Hashtable();
		private static Hashtable _Icons = new Hashtable();
	}
}
