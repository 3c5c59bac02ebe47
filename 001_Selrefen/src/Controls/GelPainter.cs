using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Security;
using Selrefen.Common;

namespace Selrefen.Controls
{
	[Author(Authors.NateObnolia)]
	[CreationDate("9/20/2004")]
	public class GelPainter
	{
		private Color _GelColor;
		private GelState _State;

		public GelPainter()
		{
			GelColor = Color.LightGreen;
		}

		public Color GelColor
		{
			get { return _GelColor; }
			set { _GelColor = value; }
		}

		public GelState State
		{
			get { return _State; }
			set { _State = value; }
		}

		public bool Pushed
		{
			get { return (_State & GelState.Pushed) == GelState.Pushed; }
		}

		public bool Hovered
		{
			get { return (_State & GelState.Hovered) == GelState.Hovered; }
		}

		public bool Disabled
		{
			get { return (_State & GelState.Disabled) == GelState.Disabled; }
		}

		public void FillRectangle(Graphics g, RectangleF r, float radius, GelStage stage)
		{
			Color c = Disabled ? _DisabledColor : (Hovered ? this.GelColor : ControlUtils.Lighten(this.GelColor, 0.9));

			r.Width -= 1;
			r.Height -= 1;

			if(r.Width < 1 || r.Height < 1)
				return;

			using(GraphicsPath p = new GraphicsPath())
			{
				if(radius == 0)
				{
					p.AddRectangle(r);
				}
				else
				{
					float short_side = Math.Min(r.Height, r.Width);

					// if the rectangle is is really small, then force the radius to be as large as we can make it
					if(r.Height <= 32)
						radius = Math.Max(short_side, radius);

					radius = Math.Min(Math.Max(16, radius), short_side);

					p.AddArc(r.Left, r.Top, radius, radius, 180, 90);
					p.AddArc(r.Right - radius, r.Top, radius, radius, 270, 90);
					p.AddArc(r.Right - radius, r.Bottom - radius, radius, radius, 0, 90);
					p.AddArc(r.Left, r.Bottom - radius, radius, radius, 90, 90);
					p.CloseAllFigures();
				}

				this.DrawGelPath(g, p, c, stage);
			}
		}

		private static Color _DisabledColor = ControlUtils.Lighten(Color.FromArgb(224, 224, 233), 0.55);

		public Size DrawGelPath(Graphics g, GraphicsPath path, Color color, GelStage stage)
		{
			g.SmoothingMode = SmoothingMode.AntiAlias;

			using(Region region = new Region(path))
			using(Brush brush = new SolidBrush(color))
			using(Pen dark_pen = new Pen(Color.FromArgb(220, 128, 128, 128), 1))
			using(Pen border = new Pen(color, Pushed ? 5 : 3))
			{
				if((stage & GelStage.Background) == GelStage.Background)
					g.FillPath(brush, path);

				// let's set the clipping region
				g.Clip = region;

				// let's calculate the bounds
				RectangleF bounds = path.GetBounds();

				// set the size
				Size size = Rectangle.Round(bounds).Size;

				// paint the back light
				if((stage & GelStage.BackLight) == GelStage.BackLight)
				{
					RectangleF rect = bounds;

					rect.Height /= 2;

					rect.Y += rect.Height;

					using(LinearGradientBrush back_light = new LinearGradientBrush(rect, Color.Transparent, Color.FromArgb(128, Color.White), 90, false))
					{
						rect.Y += 1;
						// it makes a nice effect if we don't paint an entire rectangle
						rect.Height -= 1;

						// clip
						g.IntersectClip(rect);

						back_light.WrapMode = WrapMode.TileFlipY;

						// paint
						g.FillRectangle(back_light, rect);

						// clip
						g.Clip = region;
					}
				}

				// paint the front light
				if(Disabled == false && (stage & GelStage.FrontLight) == GelStage.FrontLight)
				{
					using(GraphicsPath front_light = new GraphicsPath())
					{
						// first line
						front_light.AddLine(bounds.Left, bounds.Top, bounds.Right, bounds.Top);

						// second line
						float bottom;

						// calculate a bottom for the curve
						bottom = bounds.Top + bounds.Height * 0.4f;

						// let's determine the appropriate radius (same as the one used above)
						float radius = 16;
						float short_side = Math.Min(bounds.Height, bounds.Width);

						if(bounds.Height <= 32)
							radius = Math.Max(short_side, radius);

						radius = Math.Min(radius, short_side);

						// now, let's make sure that the curve, as defined below, will never violate the bounds of our bubble
						float max_height = Math.Min(bottom - bounds.Top, radius);
						float max_width = Math.Min(bounds.Width / 3, radius);

						// now finish defining the curve, the important points are the two beginning and ending points (so they are the same as the existing rectangle)
						// and the 9 and 11 o'clock points (so the curve starts up high and then returns to the top)
						front_light.AddBezier(bounds.Right, bottom, bounds.Right - max_width, bottom - max_height, bounds.Left + max_width, bottom + max_height, bounds.Left, bottom);

						// close the path (the two curves will be joined by a straight line on the two side)
						front_light.CloseAllFigures();

						// now, fill this in with a nice gradient (within the clipping region)
						RectangleF rect = front_light.GetBounds();

						// paint
						using(LinearGradientBrush effect = new LinearGradientBrush(rect, Color.White, Color.FromArgb(13, Color.White), 90, false))
						{
							// clip
							g.IntersectClip(rect);

							effect.WrapMode = WrapMode.TileFlipY;

							// paint
							g.FillPath(effect, front_light);

							// clip
							g.Clip = region;
						}
					}
				}

				// paint the border
				g.DrawPath(border, path);

				if((stage & GelStage.Background) == GelStage.Background)
				{
					g.ResetClip();
					g.DrawPath(dark_pen, path);
				}

				return (size);
			}
		}

		public void FillRectangle(Graphics g, RectangleF r, float radius)
		{
			this.FillRectangle(g, r, radius, GelStage.All);
		}
	}
}
