/*
 * Describes one file or in-memory bitmap for Mail to send, with the name shown to recipients and
 * an optional inline content ID.
 */
using System.IO;
using System.Drawing;

namespace Selrefen.Mail
{
	public class Attachment
	{
		string _FileName;
		string _DisplayName;
		Bitmap _Image;
		string _InlineId;

		/// <summary>
		/// The display name defaults to the file name without its directory.
		/// </summary>
		public Attachment(string filename)
		{
			_FileName = filename;
			_DisplayName = Path.GetFileName(filename);
		}

		public Attachment(string filename, string displayName)
		{
			_FileName = filename;
			_DisplayName = displayName;
		}

		public Attachment(string filename, string displayName, string inlineId)
		{
			_FileName = filename;
			_DisplayName = displayName;
			_InlineId = inlineId;
		}

		/// <summary>
		/// Holds an image instead of a file, so FileName stays null; Mail encodes it as JPEG and
		/// may dispose it after sending.
		/// </summary>
		public Attachment(Bitmap bitmap, string displayName, string inlineId)
		{
			_Image = bitmap;
			_DisplayName = displayName;
			_InlineId = inlineId;
		}

		public string FileName
		{
			get
			{
				return _FileName;
			}
		}

		public string DisplayName
		{
			get
			{
				return _DisplayName;
			}
		}

		public Bitmap Image
		{
			get
			{
				return _Image;
			}
		}

		public string InlineId
		{
			get
			{
				return _InlineId;
			}
		}

		/// <summary>
		/// Any non-null InlineId, even an empty one, marks the attachment inline.
		/// </summary>
		public bool IsInline
		{
			get
			{
				return _InlineId != null;
			}
		}
	}
}
