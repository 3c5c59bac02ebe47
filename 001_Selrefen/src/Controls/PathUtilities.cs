/*
 * Builds the outlines that the gel painters fill. CreateTabOutline gives the template a
 * TabPainter cuts its tab pieces from: a frame with rounded corners and, on the side named by the
 * alignment, the tab (the corner rectangle) joined to it by inside-rounded corners. The frame's
 * lines lie on its outermost pixels, and it meets the tab one pixel inside the corner rectangle.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class PathUtilities
	{
		private PathUtilities()
		{
		}

		public static GraphicsPath CreateRoundedRectangle(RectangleF r, int radius)
		{
			float d = radius * 2;
			GraphicsPath path = new GraphicsPath();
			if (d <= 0)
			{
				path.AddRectangle(r);
				return path;
			}
			path.AddArc(r.Left, r.Top, d, d, 180, 90);
			path.AddArc(r.Right - d, r.Top, d, d, 270, 90);
			path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
			path.AddArc(r.Left, r.Bottom - d, d, d, 90, 90);
			path.CloseFigure();
			return path;
		}

		public static GraphicsPath CreateTabOutline(Rectangle corner, Rectangle size, int radius, TabAlignment alignment)
		{
			int d = radius * 2;
			Rectangle f;
			switch (alignment)
			{
				case TabAlignment.Left:
					f = Rectangle.FromLTRB(corner.Right - 1, size.Top, size.Right - 1, size.Bottom - 1);
					break;
				case TabAlignment.Right:
					f = Rectangle.FromLTRB(size.Left, size.Top, corner.Left, size.Bottom - 1);
					break;
				case TabAlignment.Top:
					f = Rectangle.FromLTRB(size.Left, corner.Bottom - 1, size.Right - 1, size.Bottom - 1);
					break;
				default:
					f = Rectangle.FromLTRB(size.Left, size.Top, size.Right - 1, corner.Top);
					break;
			}
			int tx0 = corner.Left, tx1 = corner.Right - 1, ty0 = corner.Top, ty1 = corner.Bottom - 1;

			// Clockwise from the frame's top left corner; on the tab's side the outline leaves the
			// frame through an inside corner, rounds the tab's two outer corners and comes back.
			GraphicsPath path = new GraphicsPath();
			path.AddArc(f.Left, f.Top, d, d, 180, 90);
			if (alignment == TabAlignment.Top)
			{
				path.AddArc(tx0 - d, f.Top - d, d, d, 90, -90);
				path.AddArc(tx0, ty0, d, d, 180, 90);
				path.AddArc(tx1 - d, ty0, d, d, 270, 90);
				path.AddArc(tx1, f.Top - d, d, d, 180, -90);
			}
			path.AddArc(f.Right - d, f.Top, d, d, 270, 90);
			if (alignment == TabAlignment.Right)
			{
				path.AddArc(f.Right, ty0 - d, d, d, 180, -90);
				path.AddArc(tx1 - d, ty0, d, d, 270, 90);
				path.AddArc(tx1 - d, ty1 - d, d, d, 0, 90);
				path.AddArc(f.Right, ty1, d, d, 270, -90);
			}
			path.AddArc(f.Right - d, f.Bottom - d, d, d, 0, 90);
			if (alignment == TabAlignment.Bottom)
			{
				path.AddArc(tx1, f.Bottom, d, d, 270, -90);
				path.AddArc(tx1 - d, ty1 - d, d, d, 0, 90);
				path.AddArc(tx0, ty1 - d, d, d, 90, 90);
				path.AddArc(tx0 - d, f.Bottom, d, d, 0, -90);
			}
			path.AddArc(f.Left, f.Bottom - d, d, d, 90, 90);
			if (alignment == TabAlignment.Left)
			{
				path.AddArc(f.Left - d, ty1, d, d, 0, -90);
				path.AddArc(tx0, ty1 - d, d, d, 90, 90);
				path.AddArc(tx0, ty0, d, d, 180, 90);
				path.AddArc(f.Left - d, ty0 - d, d, d, 90, -90);
			}
			path.CloseFigure();
			return path;
		}
	}
}
