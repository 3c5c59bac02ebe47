/*
 * Draws a camera event's tag images as a vertical stack of 32-pixel squares separated by 4-pixel
 * gaps, then fills the remaining clipped area with the back color. Setting Event triggers a
 * repaint, and the width stays fixed at 32.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.ObjectData;
using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	[Author(Authors.Mireria)]
	[CreationDate("3/6/2005")]
	public class CategoryImageView : ControlBase
	{
		public CategoryImageView()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | 
				ControlStyles.FixedWidth | ControlStyles.AllPaintingInWmPaint, true);

			Size = new Size(32, 96);

			// Cached images are sized 32x32 to match the square each tag is drawn into.
			_Cache = new ImageCache(new Size(32, 32));
		}

		private CameraEvent _Event;
		private ImageCache _Cache;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Advanced)]
		public CameraEvent Event
		{
			get { return _Event; }
			set
			{
				_Event = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Whatever width layout requests is replaced with 32.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// Adjust width of rectangle, so that it's fixed
			base.SetBoundsCore(x, y, 32, height, specified);
		}
		
		/// <summary>
		/// Left empty because OnPaint fills every area itself with BackColor.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rectangle = e.ClipRectangle;

			using (Brush brush = new SolidBrush(BackColor))
			{
				if (_Event != null)
				{
					Rectangle bounds = new Rectangle(0, 0, 32, 32);

					foreach (EventTag tag in _Event.Tags)
					{
						e.Graphics.FillRectangle(brush, bounds);
						e.Graphics.DrawImage(_Cache[tag.ImageFileName], bounds, 0, 0, 32, 32, GraphicsUnit.Pixel);
						// Draw seperation line
						e.Graphics.FillRectangle(brush, 0, bounds.Y + 32, 32, 4);

						// Each tag takes 36 pixels, so the third tag starts at y = 72.
						bounds.Offset(0, 36);
					}

					// Adjust rectangle so that only area below items are painted
					int height = bounds.Y;
					// With two tags, the fill starts at y = 72 and runs to the clip bottom.
					rectangle = new Rectangle(0, height, 32, e.ClipRectangle.Bottom - height);
				}

				e.Graphics.FillRectangle(brush, rectangle);
			}
		}
	}
}
