/*
 * The base of the notifications that NotificationForm shows: a message, an action text, a time and
 * an image. It also writes and reads the images that travel after a message object (see
 * AdditionalDataAttribute): the length of a JPEG (Int32, 0 for no image), then the JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
	[Serializable]
	public abstract class NotificationBase : SerializableObject
	{
		[NonSerialized]
		protected Bitmap _Image;

		protected NotificationBase() : base()
		{
		}

		public abstract string Message
		{
			get;
		}

		/// <summary>
		/// The text of the pop-up's action link, or null for none.
		/// </summary>
		public virtual string ActionMessage
		{
			get
			{
				return null;
			}
		}

		public abstract DateTime Time
		{
			get;
		}

		public Bitmap Image
		{
			get
			{
				return _Image;
			}
			internal set
			{
				_Image = value;
			}
		}

		/// <summary>
		/// Loads the image from a file; it stays null when the file cannot be read.
		/// </summary>
		protected void LoadImage(string imageFileName)
		{
			try
			{
				using (System.Drawing.Image image = System.Drawing.Image.FromFile(imageFileName))
					_Image = new Bitmap(image);
			}
			catch (Exception)
			{
				_Image = null;
			}
		}

		public static void SaveImage(Stream s, Bitmap image)
		{
			byte[] data = new byte[0];
			if (image != null)
			{
				MemoryStream stream = new MemoryStream();
				image.Save(stream, ImageFormat.Jpeg);
				data = stream.ToArray();
			}
			BinaryWriter writer = new BinaryWriter(s);
			writer.Write(data.Length);
			writer.Write(data);
			writer.Flush();
		}

		public static Bitmap LoadImage(Stream s)
		{
			BinaryReader reader = new BinaryReader(s);
			int length = reader.ReadInt32();
			if (length == 0)
				return null;
			using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(reader.ReadBytes(length))))
				return new Bitmap(image);
		}
	}
}
