/*
 * Shows a WeekScheduleGrid inside a scrolling panel with a 3D border. The view paints hour labels
 * in a left margin and weekday labels in a top margin. The margins are measured from the widest
 * weekday name in the current font and are recomputed when the font or handle changes. They drive
 * the layout and DesiredSize. Paint draws each label into a small offscreen bitmap and copies it
 * out, offset by the panel's AutoScrollPosition so the labels follow the scrolled grid. Mouse
 * events on the view's own surface are converted to grid coordinates and passed to the grid's
 * Handle methods.
 */
namespace Selrefen.Controls{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Selrefen.Common;

	/// <summary>
	/// Summary description for WeekScheduleView.
	/// </summary>
		[CreationDate("12/8/2005")]
	public class WeekScheduleView : System.Windows.Forms.UserControl
	{
		Panel _GridContainer;
		WeekScheduleGrid _Grid;
		/// <summary>
		/// These margins stay zero until RecalcMargins runs with a created handle.
		/// </summary>
		int _MarginX, _MarginY;

		public WeekScheduleView()
		{
			_GridContainer = new Panel();
			_GridContainer.AutoScroll = true;
			_GridContainer.BorderStyle = BorderStyle.Fixed3D;
			_Grid = new WeekScheduleGrid();
			_Grid.Resize+=new EventHandler(OnGridResize);
			_Grid.LocationChanged+=new EventHandler(OnGridMoved);
			_Grid.Size = new Size(100,100);
			_GridContainer.Controls.Add(_Grid);
			this.Controls.Add(_GridContainer);
		}

		public WeekScheduleGrid Grid
		{
			get{ return _Grid; }
		}

		public Size DesiredSize
		{
			get
			{
				Size gridSize = _Grid.DesiredSize;
				// Zero margins mean nothing has been measured yet, so a handle is forced and the
				// margins are computed. The result adds the margins and two 3D border thicknesses
				// on each axis to the grid's own size.
				if(_MarginX == 0 || _MarginY == 0)
				{
					if(!this.IsHandleCreated)
						this.CreateHandle();
					RecalcMargins();
				}
				return new Size(gridSize.Width + _MarginX + SystemInformation.Border3DSize.Width*2, gridSize.Height + _MarginY + SystemInformation.Border3DSize.Height*2);
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
			RecalcMargins();
		}

		protected override void OnParentFontChanged(EventArgs e)
		{
			base.OnParentFontChanged (e);
			RecalcMargins();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			RecalcMargins();
			// BeginInvoke delays centering until queued layout has run, so the panel's ClientSize
			// is final.
			BeginInvoke(new MethodInvoker(CenterGrid));
		}

		public void CenterGrid()
		{
			Size clientSize = _GridContainer.ClientSize;
			// Scrolls to the middle of the grid: a grid 480 px tall in a 300 px client gives Y =
			// 90. Math.Max keeps 0 on any axis where the grid fits.
			Point center = new Point(Math.Max(0, (_Grid.Width - clientSize.Width)/2), Math.Max(0, (_Grid.Height - clientSize.Height)/2));
			_GridContainer.AutoScrollPosition = center;
		}

		void RecalcMargins()
		{
			if(!this.IsHandleCreated)
				return;
			using(Graphics g = this.CreateGraphics())
			{
				SizeF maxsize = SizeF.Empty;
				// The widest weekday name sets the left margin, and its height sets the top
				// margin, each plus 4 px. The hour labels share that left width.
				foreach(DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
				{
					SizeF size = g.MeasureString(d.ToString(), this.Font);
					if(size.Width > maxsize.Width)
						maxsize = size;
				}
				_MarginX = (int)Math.Ceiling(maxsize.Width)+4;
				_MarginY = (int)Math.Ceiling(maxsize.Height)+4;
			}
			PerformLayout();
		}


		protected override void OnLayout(LayoutEventArgs levent)
		{
			// The panel takes the rest of the control. The grid is placed at AutoScrollPosition,
			// which is zero or negative, so the current scroll offset survives relayout, and it is
			// sized to DesiredSize so the panel scrolls when the grid is larger.
			_GridContainer.SetBounds(_MarginX, _MarginY, Width - _MarginX, Height - _MarginY);
			_Grid.SetBounds(_GridContainer.AutoScrollPosition.X, _GridContainer.AutoScrollPosition.Y, _Grid.DesiredSize.Width, _Grid.DesiredSize.Height);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// One label at a time is drawn into this buffer: it is at least a margin wide and two
			// cells tall, matching the hour label rectangles.
			using(Bitmap buffer = new Bitmap(Math.Max(_MarginX, _Grid.CellSize.Width), Math.Max(_MarginY, _Grid.CellSize.Height*2), System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			using(Graphics imagegc = Graphics.FromImage(buffer))
			using(StringFormat sf = new StringFormat(StringFormat.GenericTypographic))
			using(SolidBrush bgbrush = new SolidBrush(BackColor))
			using(SolidBrush textbrush = new SolidBrush(ForeColor))
			{
				//fill over any gaps to prevent flicker.
				int halfRowHeight = _Grid.CellSize.Height/2;
				// gridAdjust is how far the panel's client area sits inside its outer bounds,
				// which is the width of its 3D border.
				Point gridAdjust = PointToClient(_GridContainer.PointToScreen(Point.Empty));
				gridAdjust.Offset(-_GridContainer.Left, -_GridContainer.Top);
				// OnPaintBackground paints nothing, so these fills are what cover the margin areas
				// that no label draws over.
				Rectangle rect = new Rectangle(0,0, (_MarginX + gridAdjust.X), (_MarginY-halfRowHeight + gridAdjust.Y));
				e.Graphics.FillRectangle(bgbrush, rect);
				e.Graphics.FillRectangle(bgbrush, _MarginX, (_MarginY-halfRowHeight + gridAdjust.Y), (_MarginX + gridAdjust.X), _MarginY);
				e.Graphics.FillRectangle(bgbrush, (_MarginX + _Grid.Width), 0, Width - _Grid.Width - _MarginX, _MarginY);

				// The top-left block is excluded so hour labels scrolled upward cannot paint over
				// the corner.
				e.Graphics.ExcludeClip(rect);

				sf.LineAlignment = StringAlignment.Center;
				sf.Alignment = StringAlignment.Far;
				// Each hour label is two cells tall, and the first is centred on the grid's top
				// edge. Each step moves down two cells, so with 10 px cells the label for 1:00 is
				// centred 20 px below the top.
				rect = new Rectangle(0, (_MarginY +gridAdjust.Y-_Grid.CellSize.Height + _GridContainer.AutoScrollPosition.Y), _MarginX, _Grid.CellSize.Height*2);
				DateTime now = DateTime.Today;
				for(int row = 0; row < 24; row++)
				{
					// Only labels in the visible band below the top margin and above the control's
					// bottom are drawn; the rest are filled with the background.
					if(rect.Y + halfRowHeight >= (_MarginY + gridAdjust.Y -halfRowHeight) && rect.Bottom-halfRowHeight <= Height)
					{
						
						imagegc.Clear(BackColor);
						Rectangle irect = rect;
						irect.Offset(-irect.X,-irect.Y);
						//make sure hour time is off the grid
						irect.Width -= 4;
						// ToShortTimeString formats the hour with the current culture's short time
						// pattern.
						imagegc.DrawString(now.ToShortTimeString(), Font, textbrush, irect, sf);
						e.Graphics.DrawImage(buffer, rect, 0,0,rect.Width, rect.Height, GraphicsUnit.Pixel);
					}
					else
						e.Graphics.FillRectangle(bgbrush, rect);
					rect.Y += rect.Height;
					now = now.AddHours(1);
				}
				// Clears the strip below the last hour label.
				e.Graphics.FillRectangle(bgbrush, rect);
				// The whole corner is excluded before the weekday headers are drawn, so they
				// cannot overlap the hour column.
				e.Graphics.ExcludeClip(new Rectangle(0,0, _MarginX, _MarginY));

				sf.Alignment = StringAlignment.Center;
				// Weekday headers follow the horizontal scroll, one cell wide each, in DayOfWeek
				// order starting with Sunday.
				rect = new Rectangle(_MarginX + gridAdjust.X + _GridContainer.AutoScrollPosition.X, 0, _Grid.CellSize.Width, _MarginY);
				foreach(DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
				{
					imagegc.Clear(BackColor);
					Rectangle irect = rect;
					irect.Offset(-irect.X,-irect.Y);
					imagegc.DrawString(d.ToString(), Font, textbrush, irect, sf);
					e.Graphics.DrawImage(buffer, rect, 0,0,rect.Width, rect.Height, GraphicsUnit.Pixel);
					rect.X += _Grid.CellSize.Width;
				}
			}
			
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		void OnGridResize(object sender, EventArgs e)
		{
			Invalidate();
		}

		void OnGridMoved(object sender, EventArgs e)
		{
			Invalidate();
		}

		bool _ContainsMouse;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			Point p = _Grid.PointToClient(Control.MousePosition);
			// Only the right and bottom edges are tested, so points left of or above the grid,
			// such as over the hour labels, are forwarded with negative coordinates.
			if(p.X < _Grid.Width && p.Y < _Grid.Height)
			{
				_ContainsMouse = true;
				MouseEventArgs newe = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
				_Grid.HandleMouseDown(newe);
			}			
		}


		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			Point p = _Grid.PointToClient(Control.MousePosition);
			// Moves outside the grid's right or bottom edge tell the grid the mouse has left.
			if(p.X < _Grid.Width && p.Y < _Grid.Height)
			{
				_ContainsMouse = true;
				MouseEventArgs newe = new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta);
				_Grid.HandleMouseMove(newe);
			}
			else
			{
				_ContainsMouse = false;
				_Grid.HandleMouseLeave();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// The grid is notified only if the last move was forwarded to it, so it never gets a
			// second leave for the same exit.
			if(_ContainsMouse)
			{
				_ContainsMouse = false;
				_Grid.HandleMouseLeave();
			}
			base.OnMouseLeave (e);
		}
	}
}
