/*
 * Draws a tab and its surrounding frame from one small pre-rendered template bitmap, so a tab of
 * any size costs only a few pixel copies and tiled fills. ValidateCache renders the template for
 * the current alignment, radius and colours. It then cuts four one-pixel edge strips from the
 * template into TextureBrush objects. PaintTab and PaintTabOnly copy the template's corners to the
 * target and stretch the strips along the straight edges between them. Any change to Radius,
 * TabAlignment, GelColor or BackColor throws the template away, and the next paint call builds it
 * again.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	[CreationDate("10/28/2004")]
	[Author(Authors.LorraRel)]
	public class TabPainter:IDisposable
	{
		/// <summary>
		/// Corner size in pixels; every template coordinate is a multiple of it.
		/// </summary>
		private int _Radius = 8;
		private TabAlignment _TabAlignment;
		private GelPainter _Painter;
		private Color _BackColor = SystemColors.Control;
		/// <summary>
		/// Edge brushes sampled from _Cache; ValidateCache creates them together with _Cache and
		/// DisposeCache releases them together.
		/// </summary>
		private TextureBrush _BLeft;
		private TextureBrush _BTop;
		private TextureBrush _BRight;
		private TextureBrush _BBottom;
		/// <summary>
		/// Template bitmap; null means it must be rebuilt before painting.
		/// </summary>
		private Bitmap _Cache;
		/// <summary>
		/// Graphics modes saved by PushModes and restored by PopModes; there is one saved pair per
		/// instance, so these calls must not be nested on the same painter.
		/// </summary>
		private InterpolationMode _InterpolationMode;
		private SmoothingMode _SmoothingMode;
		/// <summary>
		/// Initializes a new instance of the TabPainter class.
		/// </summary>
		public TabPainter()
		{
			_Painter = new GelPainter();
		}

		#region IDisposable Members

		public void Dispose()
		{
			DisposeCache();
		}

		#endregion
		private void DisposeCache()
		{
			// A null _Cache means no brushes were built either, so nothing here is disposed twice.
			if (!IsCacheValid)
			{
				return;
			}
			_Cache.Dispose();
			_Cache = null;

			_BLeft.Dispose();
			_BLeft = null;
			_BTop.Dispose();
			_BTop =null;
			_BRight.Dispose();
			_BRight =null;
			_BBottom.Dispose();
			_BBottom =null;
		}

		private bool IsCacheValid
		{
			get
			{
				return (_Cache != null);
			}
		}
		public int Radius
		{
			get
			{
				return _Radius;
			}
			set
			{
				// Comparing first keeps the template when the same radius is assigned again.
				if (value != _Radius)
				{
					DisposeCache();

					_Radius = value;
				}
			}
		}

		public TabAlignment TabAlignment
		{
			get
			{
				return _TabAlignment;
			}
			set
			{
				// The template layout depends on alignment, so a new alignment needs a new
				// template.
				if (value != _TabAlignment)
				{
					DisposeCache();

					_TabAlignment = value;
				}
			}
		}
		public GelPainter Painter
		{
			get
			{
				return _Painter;
			}
		}

		public Color GelColor
		{
			get
			{
				return Painter.GelColor;
			}
			set
			{
				// The new colour reaches the GelPainter before the template is dropped, so the
				// rebuild uses it; changing the colour through Painter directly does not drop the
				// template.
				if (value != GelColor)
				{
					Painter.GelColor = value;
					DisposeCache();
				}
			}
		}

		public Color BackColor
		{
			get
			{
				return _BackColor;
			}
			set
			{
				if (value != _BackColor)
				{
					_BackColor = value;
					DisposeCache();
				}
			}
		}

		private void ValidateCache()
		{
			if (IsCacheValid)
			{
				return;
			}


			// size is the template bitmap, bounds the part filled with BackColor, corner the
			// rectangle passed to the outline builder, and cl/ct/cr/cb the points where the edge
			// strips are sampled.
			Rectangle size; 
			Rectangle bounds; 
			Rectangle corner; 
			Point cl, ct, cr, cb; 
			Rectangle boxSize; 

			// For Left with R=8 the template is 48x64, the outline corner is (0,24,24,24) and the
			// back colour covers (23,0,25,64), the frame side to the right of the tab.
			switch(_TabAlignment)
			{
				case TabAlignment.Left:
					corner = new Rectangle(0,3*_Radius,3*_Radius,3*_Radius);

					cl = new Point(3*_Radius-1,2*_Radius);
					ct = new Point(4*_Radius-1,0);
					cr = new Point(5*_Radius,2*_Radius);
					cb = new Point(4*_Radius,7*_Radius);
					
					size = new Rectangle(0,0,6*_Radius,8*_Radius);
					bounds = new Rectangle(3*_Radius-1,0,3*_Radius+1,8*_Radius);
					break;
				case TabAlignment.Right:
					corner = new Rectangle(3*_Radius,3*_Radius,3*_Radius,3*_Radius);
					cl = new Point(0,2*_Radius);
					ct = new Point(_Radius,0);
					cr = new Point(5*_Radius,2*_Radius);
					cb = new Point(_Radius,7*_Radius);

					size = new Rectangle(0,0,6*_Radius,8*_Radius);
					bounds = new Rectangle(0,0,3*_Radius+1,8*_Radius);

					break;
				case TabAlignment.Top:
					corner = new Rectangle(3*_Radius,0,3*_Radius,3*_Radius);
					cl = new Point(3*_Radius,1+_Radius);
					ct = new Point(_Radius+1,3*_Radius-1);
					cr = new Point(5*_Radius,1+_Radius);
					cb = new Point(_Radius,5*_Radius);
					
					size = new Rectangle(0,0,8*_Radius,6*_Radius);
					bounds = new Rectangle(0,3*_Radius-1,8*_Radius,3*_Radius);
					break;
				case TabAlignment.Bottom:
					corner = new Rectangle(3*_Radius,3*_Radius,3*_Radius,3*_Radius);
					cl = new Point(0,1*_Radius);
					ct = new Point(4*_Radius,0);
					cr = new Point(7*_Radius,1*_Radius);
					cb = new Point(3*_Radius,5*_Radius);

					size = new Rectangle(0,0,8*_Radius,6*_Radius);
					bounds = new Rectangle(0,0,4*_Radius,3*_Radius+1);
					break;
				// Any other alignment builds no template, so _Cache stays null and every paint
				// call tries again.
				default:
					return;
			}
			_Cache = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			
			using(GraphicsPath outline = PathUtilities.CreateTabOutline(corner, size, _Radius, _TabAlignment))
			{
				using (Graphics g = Graphics.FromImage(_Cache))
				{
					using(Brush filler = new SolidBrush(_BackColor))
					{
						// The bitmap starts transparent and only bounds gets the back colour, so
						// the antialiased outline blends into BackColor on the frame side and into
						// transparency elsewhere.
						g.Clear(Color.Transparent);

						g.FillRectangle(filler,bounds);

						// Antialiasing is switched on after the rectangle fill, so only the curved
						// outline is smoothed.
						g.SmoothingMode = SmoothingMode.AntiAlias;

						using (Brush gel = new SolidBrush(_Painter.GelColor))
						{
							g.FillPath(gel,outline);
							
						}
						// The outline is stroked twice: first in translucent black (alpha 83),
						// then with the system dark pen on top.
						using(Pen p = new Pen(Color.FromArgb(83,Color.Black)))
						{
							g.DrawPath(p,outline);
						}
						g.DrawPath(SystemPens.ControlDarkDark, outline);
						// Creating the strips from g gives them the template's resolution, so
						// DrawImage copies pixels 1:1.
						using(Bitmap lTex = new Bitmap(_Radius,1, g))
						using(Bitmap tTex = new Bitmap(1,_Radius, g))
						using(Bitmap rTex = new Bitmap(_Radius,1, g))
						using(Bitmap bTex = new Bitmap(1,_Radius, g))
						{
							// Left and right strips are R pixels wide and 1 high, read rightward
							// from cl and cr; top and bottom strips are 1 wide and R high, read
							// downward from ct and cb.
							boxSize = new Rectangle(0,0,_Radius,1);
							using(Graphics gLeft = Graphics.FromImage(lTex))
							{
								gLeft.DrawImage(_Cache, boxSize,cl.X,cl.Y,_Radius, 1, GraphicsUnit.Pixel);
							}
							using(Graphics gRight = Graphics.FromImage(rTex))
							{
								gRight.DrawImage(_Cache, boxSize,cr.X,cr.Y,_Radius, 1, GraphicsUnit.Pixel);
							}
							using(Graphics gTop = Graphics.FromImage(tTex))
							{
								gTop.DrawImage(_Cache, new Rectangle(0,0,1,_Radius),ct.X,ct.Y,1, _Radius, GraphicsUnit.Pixel);
							}
							using(Graphics gBottom = Graphics.FromImage(bTex))
							{
								gBottom.DrawImage(_Cache, new Rectangle(0,0,1,_Radius),cb.X,cb.Y,1, _Radius, GraphicsUnit.Pixel);
							}
					
							// PaintBrush relies on these wrap modes: TileFlipX marks the top and
							// bottom brushes, which are filled as horizontal bands, and TileFlipY
							// marks the side brushes, which are filled as vertical bands.
							_BLeft = new TextureBrush(lTex, WrapMode.TileFlipY);
							_BTop = new TextureBrush(tTex, WrapMode.TileFlipX);
							_BRight = new TextureBrush(rTex, WrapMode.TileFlipY);
							_BBottom = new TextureBrush(bTex, WrapMode.TileFlipX);
						}
					}//filler
				}
			}//outline
		}

		private void PaintBrush(Graphics g, TextureBrush brush, int x, int y, int amount, int offset)
		{
			// The brushes are shared between calls, so the previous translation is cleared before
			// the new one is applied.
			brush.ResetTransform();

			Rectangle position;

			// The texture origin is moved to y (or x) so the strip's first pixel lines up with the
			// edge; offset moves only the fill rectangle. For example, y=40 with offset 1 fills
			// from row 39, while the texture still starts at row 40.
			if (brush.WrapMode == WrapMode.TileFlipX)
			{
				position = new Rectangle(x,y-offset,amount,_Radius);
				brush.TranslateTransform(0,y);
			}
			else
			{

				position = new Rectangle(x-offset,y,_Radius,amount);
				brush.TranslateTransform(x,0);
			}
			g.FillRectangle(brush, position);
		}

		private void CopyCorner(Graphics g, int x, int y, int srcX, int srcY, bool fillBack)
		{
			// Copies an R x R block from the template unscaled; with R=8 that is an 8x8 block
			// taken from (srcX,srcY).
			Rectangle pos = new Rectangle (x,y,_Radius,_Radius);

			g.DrawImage(_Cache, pos, srcX,srcY,_Radius,_Radius, GraphicsUnit.Pixel);
		}

		private void CopyInsideCorner(Graphics g, int x, int y, int srcX, int srcY)
		{
			// Inner corners, where the tab meets the frame, span two radii; with R=8 that is a
			// 16x16 block.
			int size = _Radius*2;
			Rectangle pos = new Rectangle (x,y,size,size);

			g.DrawImage(_Cache, pos, srcX,srcY,size,size, GraphicsUnit.Pixel);
		}

		private void PushModes(Graphics g)
		{
			_InterpolationMode = g.InterpolationMode;
			_SmoothingMode = g.SmoothingMode;


			// Nearest-neighbour interpolation keeps the 1:1 template copies and tiled strips
			// sharp, with no resampling blur.
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.SmoothingMode = SmoothingMode.HighSpeed;
		}

		private void PopModes(Graphics g)
		{
			g.InterpolationMode = _InterpolationMode;
			g.SmoothingMode = _SmoothingMode;
		}

		/// <summary>
		/// Draws only the tab's own edges and corners, skipping the frame around bounds.
		/// </summary>
		public void PaintTabOnly(System.Drawing.Graphics g, System.Drawing.Rectangle tab, System.Drawing.Rectangle bounds)
		{
			PaintTabInternal(g, tab, bounds, true);
		}

		public void PaintTab(System.Drawing.Graphics g, System.Drawing.Rectangle tab, System.Drawing.Rectangle bounds)
		{
			PaintTabInternal(g, tab, bounds, false);
		}

		private void PaintTabInternal(System.Drawing.Graphics g, System.Drawing.Rectangle tab, System.Drawing.Rectangle bounds, bool tabOnly)
		{
			// Every copy below reads _Cache and the edge brushes, so they must exist first.
			ValidateCache();

			// The caller's modes are restored in the finally block even if drawing throws.
			PushModes(g);
			try
			{
				// With R=8 and tab (10,10,100,30), tabInner is (18,18,84,14) and tabBorder is
				// (2,2,116,46); tabFrameBorder is bounds shrunk by 8 on every side.
				Rectangle tabInner = tab;
				tabInner.Inflate(-_Radius, -_Radius);

				Rectangle tabBorder = tab;
				tabBorder.Inflate(_Radius, _Radius);

				Rectangle tabFrameBorder = bounds;
				tabFrameBorder.Inflate(-_Radius, -_Radius);

				using(Brush fill = new SolidBrush(_Painter.GelColor))
				{
					switch(_TabAlignment)
					{

						case TabAlignment.Left:
							// Left: the frame's four corners are copied at tab.Right and
							// tabFrameBorder.Right, at the top of bounds and at
							// tabFrameBorder.Bottom.
							if (!tabOnly)
							{
								CopyCorner(g,tab.Right,bounds.Y,3*Radius-1,0, true);
								CopyCorner(g,tabFrameBorder.Right,bounds.Y,5*Radius,0, true);

								CopyCorner(g,tab.Right,tabFrameBorder.Bottom,3*Radius-1,7*Radius,true);
								CopyCorner(g,tabFrameBorder.Right,tabFrameBorder.Bottom,5*Radius,7*Radius, true);	
							}

							// The tab's own outer corners sit on its left side; the column 3*R-1
							// matches where the template's back colour starts.
							CopyCorner(g,tab.X,tab.Top,3*Radius-1,0, false);
							CopyCorner(g,tab.X,tabInner.Bottom,3*Radius-1,7*Radius, false);	

							// The concave corners where the tab joins the frame are placed one
							// pixel right of tabInner.Right.
							CopyInsideCorner(g,tabInner.Right+1,tabBorder.Y , 2*Radius, 2*Radius);
							CopyInsideCorner(g,tabInner.Right+1,tabInner.Bottom , 2*Radius, 5*Radius);

							if (!tabOnly)
								PaintBrush(g,_BTop, tabBorder.Right,bounds.Y,tabFrameBorder.Right-tabBorder.Right+1,0);

							PaintBrush(g,_BTop, tabInner.X,tab.Y, tabInner.Width+1,0);

							if (!tabOnly)
							{
								PaintBrush(g,_BLeft, tab.Right,tabFrameBorder.Y,tabBorder.Y-tabFrameBorder.Y,0);
								PaintBrush(g,_BLeft, tab.Right,tabBorder.Bottom,tabFrameBorder.Bottom-tabBorder.Bottom,0);
							}


							PaintBrush(g,_BLeft, tab.X,tabInner.Y,tabInner.Height,0);

							if (!tabOnly)
								PaintBrush(g,_BBottom, tabBorder.Right-1,tabFrameBorder.Bottom, tabFrameBorder.Right-tabBorder.Right+1,0);

							PaintBrush(g,_BBottom, tabInner.X,tabInner.Bottom, tabInner.Width+1,0);

							if (!tabOnly)
								PaintBrush(g,_BRight, tabFrameBorder.Right,tabFrameBorder.Y, tabFrameBorder.Height,0);

							// The tab body is filled 2*R wider than tabInner, so the gel also
							// covers the gap across the tab's open right edge.
							g.FillRectangle(fill,tabInner.X,tabInner.Y,tabInner.Width+(2*_Radius),tabInner.Height);
							break;
						case TabAlignment.Top:
							if (!tabOnly)
							{
								// Top: the frame's top corners are copied one pixel above
								// tab.Bottom, so the tab and the frame overlap by one pixel.
								CopyCorner(g,bounds.X,tab.Bottom-1,3*Radius,0, true);
								CopyCorner(g,tabFrameBorder.Right,tab.Bottom-1,5*Radius,0, true);

								CopyCorner(g,bounds.X,tabFrameBorder.Bottom,0,5*Radius,true);
								CopyCorner(g,tabFrameBorder.Right,tabFrameBorder.Bottom,7*Radius,5*Radius,true);	
							}

							CopyCorner(g,tab.X,tab.Y,3*Radius,0, false);
							CopyCorner(g,tabInner.Right,tab.Y,5*Radius,0, false);

							CopyInsideCorner(g,tabBorder.Left,tabInner.Bottom,2*Radius, 2*Radius);
							CopyInsideCorner(g,tabInner.Right,tabInner.Bottom,5*Radius, 2*Radius);
							if (!tabOnly)
							{
								PaintBrush(g,_BTop, tabFrameBorder.X, tab.Bottom, tabBorder.X-tabFrameBorder.X,0);
								PaintBrush(g,_BTop, tabBorder.Right, tab.Bottom, tabFrameBorder.Right-tabBorder.Right,0);	
							}
							PaintBrush(g,_BTop, tabInner.X, tab.Y, tabInner.Width,0);

							if (!tabOnly)
								PaintBrush(g,_BLeft, bounds.X, tabBorder.Bottom-1, tabFrameBorder.Bottom-tabBorder.Bottom+1,1);

							PaintBrush(g,_BLeft, tab.X, tabInner.Y, tabInner.Height,1);

							if (!tabOnly)
								PaintBrush(g,_BBottom, tabFrameBorder.X, tabFrameBorder.Bottom, tabFrameBorder.Width,0);
							
							PaintBrush(g,_BRight, tabInner.Right, tabInner.Y, tabInner.Height,0);

							if (!tabOnly)
								PaintBrush(g,_BRight, tabFrameBorder.Right, tabBorder.Bottom-1, tabFrameBorder.Bottom-tabBorder.Bottom+1,0);

							break;
						case TabAlignment.Right:
							break;
					}
				}
			}
			finally
			{
				PopModes(g);
			}
		}
		

		
	}
}
