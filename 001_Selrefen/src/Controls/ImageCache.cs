/*
 * Keeps the pictures a control shows, by name: a picture file's path, or the name of one of the
 * program's own images. Each picture is loaded once, brought to ImageSize when ResizeImages is on,
 * and kept until the cache is disposed; a name that gives no picture returns NotFound, which the
 * cache does not own. MessageImage draws a text in place of a camera frame.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Selrefen.Common;
using Selrefen.Images;

namespace Selrefen.Controls
{
	public class ImageCache : IDisposable
	{
		private Hashtable _Images = new Hashtable();
		private Size _ImageSize = Size.Empty;
		private bool _ResizeImages;
		private Bitmap _NotFound;

		public ImageCache()
		{
		}

		/// <summary>
		/// A cache that brings every picture to the given size.
		/// </summary>
		public ImageCache(Size imageSize)
		{
			_ImageSize = imageSize;
			_ResizeImages = true;
		}

		public Size ImageSize
		{
			get { return _ImageSize; }
			set
			{
				if (value != _ImageSize)
				{
					_ImageSize = value;
					Clear();
				}
			}
		}

		public bool ResizeImages
		{
			get { return _ResizeImages; }
			set
			{
				if (value != _ResizeImages)
				{
					_ResizeImages = value;
					Clear();
				}
			}
		}

		public Bitmap NotFound
		{
			get { return _NotFound; }
			set { _NotFound = value; }
		}

		public Bitmap this[string name]
		{
			get
			{
				if (Utils.IsEmpty(name))
					return _NotFound;
				if (!_Images.Contains(name))
				{
					Bitmap image = LoadImage(name);
					if (image != null && _ResizeImages && !_ImageSize.IsEmpty && image.Size != _ImageSize)
					{
						Bitmap resized = new Bitmap(image, _ImageSize);
						image.Dispose();
						image = resized;
					}
					_Images[name] = image;
				}
				Bitmap cached = (Bitmap)_Images[name];
				return cached != null ? cached : _NotFound;
			}
		}

		/// <summary>
		/// A new copy, owned by the caller, of a picture file or of one of the program's images;
		/// null when the name gives neither.
		/// </summary>
		internal static Bitmap LoadImage(string name)
		{
			if (Utils.IsEmpty(name))
				return null;
			if (File.Exists(name))
			{
				try
				{
					using (Image file = Image.FromFile(name))
						return new Bitmap(file);
				}
				catch (OutOfMemoryException)
				{
					// not a picture file
					return null;
				}
			}
			Bitmap resource = ImageManager.LoadImage(name);
			return resource == null ? null : new Bitmap(resource);
		}

		private void Clear()
		{
			foreach (Bitmap image in _Images.Values)
			{
				if (image != null)
					image.Dispose();
			}
			_Images.Clear();
		}

		public void Dispose()
		{
			Clear();
		}

		/// <summary>
		/// A camera-frame-sized picture that shows the message in the brush's colour.
		/// </summary>
		public static Bitmap MessageImage(string message, Brush brush)
		{
			Bitmap image = new Bitmap(352, 288, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(image))
			using (Font font = new Font("Tahoma", 12f, FontStyle.Bold))
			using (StringFormat format = new StringFormat())
			{
				g.Clear(Color.White);
				format.Alignment = format.LineAlignment = StringAlignment.Center;
				g.DrawString(message, font, brush, new RectangleF(0, 0, image.Width, image.Height), format);
			}
			return image;
		}
	}
}
