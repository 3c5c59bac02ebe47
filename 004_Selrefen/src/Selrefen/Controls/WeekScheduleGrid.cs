/*
 * A Windows Forms control that shows a week as 7 day columns of 48 half-hour cells and lets the
 * user set or clear cells by clicking or dragging with the left mouse button. Mouse handlers track
 * the hovered cell (_HotX/_HotY), the drag anchor (_SetX/_SetY) and the value a drag writes
 * (_SetValue). SelectedArea turns these into a cell rectangle that OnPaint shades and
 * HandleMouseUp writes into _Data. Cell size comes from OnResize and is never below a minimum
 * measured from the widest time-range label. A timer scrolls a scrollable parent while a drag is
 * held past its edge. Enumerating the control yields one ScheduleGridElement per run of
 * consecutive set cells within a day.
 */
namespace Selrefen.Controls {
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Collections;

	using Selrefen.Common;

	// Represents a grid that users can modify to specify a weekly schedule
	[Author(Authors.Josh)]
	[CreationDate("12/8/2005")]
    public class WeekScheduleGrid : UserControl, IEnumerable, IApplyColorSettings {

		/// <summary>
		/// Walks a copy of the grid made at construction, so edits after GetEnumerator do not
		/// change what is enumerated. Each MoveNext yields one maximal run of set cells in a day,
		/// scanning day 0 to 6 and, within a day, half-hour 0 to 47.
		/// </summary>
		private class TimeBlockEnumerator : IEnumerator {
			private bool[,] _Data;
			private ScheduleGridElement _Current;
			/// <summary>
			/// -1 means enumeration has not started; FindNext treats negative values as 0.
			/// </summary>
			private int _X = -1, _Y = -1;

			public TimeBlockEnumerator(bool[,] data)  {
				_Data = (bool[,]) data.Clone();
			}

			public void Reset()  {
				_X = _Y = -1;
				_Current = null;
			}

			public object Current {
				get { return _Current; }
			}

			/// <summary>
			/// Resumes at (x, y): the rest of the current day from y, then later days from 0. It
			/// leaves x and y on the first set cell found. Once it fails, x is 7, so any later
			/// MoveNext fails again.
			/// </summary>
			private bool FindNext(ref int x, ref int y) {
				int startX = x < 0 ? 0 : x, startY = y < 0 ? 0 : y;
				x = startX;
				for (; x < 7; x++) {
					y = x == startX ? startY : 0;
					for (; y < 48; y++) {
						if (_Data[x,y])
							return true;
					}
				}
				
				return false;
			}

			public bool MoveNext() {
				if (FindNext(ref _X, ref _Y)) {
					// endY becomes the first clear cell after the run, or 48, and is used as an
					// exclusive end. Example: day 1 with cells 16 to 19 set gives Monday, 8:00 to
					// 10:00.
					int endY = _Y + 1;
					for (; endY < 48; endY++) {
						if (!_Data[_X,endY])
							break;
					}
					_Current = new ScheduleGridElement((DayOfWeek) _X, TimeSpan.FromHours(_Y / 2.0), TimeSpan.FromHours(endY / 2.0));
					// Resuming at endY, a clear cell or 48, makes the next search skip the run
					// just returned.
					_Y = endY;
					return true;
				}
				
				_Current = null;
				return false;
			}
		}

		public WeekScheduleGrid() {
			// User painting with double buffering, together with the empty OnPaintBackground,
			// means each frame is drawn only by OnPaint.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			_ScrollTimer.Enabled = false;
			_ScrollTimer.Interval = 60;
			_ScrollTimer.Tick += new EventHandler(ScrollTimer);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_ScrollTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged(e);
			RecalcMinCellSize();
		}

		protected override void OnParentFontChanged(EventArgs e) {
			base.OnParentFontChanged(e);
			RecalcMinCellSize();
		}

		/// <summary>
		/// Text can only be measured once a window handle exists, so the minimum cell size is
		/// computed again here.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			RecalcMinCellSize();
		}

		/// <summary>
		/// Measures the label of every start/end pair of row boundaries, including the "All day"
		/// pair (0, 48). It keeps the size of the widest label and adds 2 pixels of padding.
		/// Without a handle it returns early and the minimums keep their previous values, which
		/// start at zero.
		/// </summary>
		private void RecalcMinCellSize() {
			if (!IsHandleCreated)
				return;
			SizeF maxSize = SizeF.Empty;
			using (Graphics graphics = CreateGraphics()) {
				for (int i = 0; i < _CellCountY - 1; i++) {
					for (int j = i + 1; j < _CellCountY; j++) {
						SizeF size = graphics.MeasureString(CellText(i, j), Font);
						if (size.Width > maxSize.Width)
							maxSize = size;
					}
				}
			}
			
			_MinCellWidth = (int) Math.Ceiling(maxSize.Width) + 2;
			_MinCellHeight = (int) Math.Ceiling(maxSize.Height) + 2;
		}

		// The table of whether cells are selected for each half-hour block
		// Note that the grid control is transposed with respect to this data matrix
		private bool[,] _Data = new bool[7,48];

		private int _MinCellWidth, _MinCellHeight, _CellWidth, _CellHeight, _GridWidth, _GridHeight;

		/// <summary>
		/// x is the day index (0 to 6) and y the half-hour index (0 to 47). Indices outside these
		/// ranges throw from the array.
		/// </summary>
		public bool this[int x, int y] {
			get { return _Data[x, y]; }
			set {
				_Data[x, y] = value;
				Invalidate();
			}
		}

		public void ClearTimes() {
			Array.Clear(_Data, 0, _Data.Length);
			Invalidate();
		}

		/// <summary>
		/// Adds to the existing cells and clears none. Times are rounded to the nearest half-hour
		/// index, and the end is exclusive. Example: 9:10 to 10:40 gives 18.33 and 21.33, which
		/// round to 18 and 21, so cells 18 to 20 are set. Math.Round rounds halves to even, so 9:15
		/// (18.5) rounds to 18. An end at or before the start sets nothing.
		/// </summary>
		public void AddTime(DayOfWeek day, TimeSpan startTime, TimeSpan endTime) {
			int dayIndex = (int) day;
			int startY = (int) Math.Round(startTime.TotalHours * 2), endY = (int) Math.Round(endTime.TotalHours * 2);
			for (int i = startY; i < endY; i++)
				_Data[dayIndex, i] = true;
			Invalidate();
		}

		// Read-only
		public Size CellSize {
			get { return new Size(_CellWidth, _CellHeight); }
		}

		// Read-only
		public Size GridSize {
			get { return new Size(_GridWidth, _GridHeight); }
		}

		// Read-only
		public Point CellCount {
			get { return new Point(_CellCountX, _CellCountY); }
		}

		/// <summary>
		/// Forces a handle to exist so the minimum cell size can be measured. The extra pixel
		/// leaves room for the closing grid line.
		/// </summary>
		public Size DesiredSize {
			get {
				if (_MinCellWidth == 0 || _MinCellHeight == 0) {
					if (!IsHandleCreated)
						CreateHandle();
					RecalcMinCellSize();
				}
				return new Size(_MinCellWidth * _CellCountX + 1, _MinCellHeight * _CellCountY + 1);
			}
		}

		private int _CellCountX = 7, _CellCountY = 48;

		protected override void OnResize(EventArgs e) {
			// One pixel is reserved for the right border line. Example: a width of 701 gives cells
			// 100 pixels wide, unless the measured minimum is larger.
			int width = (int) Math.Floor((Width - 1) / (double) _CellCountX);
			_CellWidth = Math.Max(width, _MinCellWidth);

			int height = (int) Math.Floor((Height - 1) / (double) _CellCountY);
			_CellHeight = Math.Max(height, _MinCellHeight);

			_GridWidth = _CellWidth * _CellCountX;
			_GridHeight = _CellHeight * _CellCountY;

			base.OnResize (e);
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
			// Grows any requested size up to the minimum grid size, so the control cannot be made
			// too small to show its labels.
			int newWidth = Math.Max(width, _MinCellWidth * _CellCountX + 1), newHeight = Math.Max(height, _MinCellHeight * _CellCountY + 1);
			if (newWidth != width || newHeight != height) {
				base.SetBoundsCore(x, y, newWidth, newHeight, specified | BoundsSpecified.Size);
			} else {
				base.SetBoundsCore(x, y, width, height, specified);
			}
		}

		public static TimeSpan CellTime(int cellY) {
			return TimeSpan.FromHours(cellY / 2.0);
		}

		/// <summary>
		/// When the culture's short time pattern uses 24-hour 'H', the culture format is used and
		/// includeAmPm is ignored. Otherwise a 12-hour form is built, leaving out minutes on the
		/// hour: 13:00 gives "1 PM" or "1", and 13:30 gives "1:30 PM". The trailing space in "h "
		/// stops the one-letter pattern being read as a standard format specifier, and TrimEnd
		/// removes it.
		/// </summary>
		public static string TimeString(TimeSpan time, bool includeAmPm) {
			if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.IndexOf('H') >= 0) {
				DateTime d = DateTime.Today;
				DateTime dt = d.Add(time);
				return dt.ToShortTimeString();
			}
			if (time.Minutes == 0) {
				DateTime d = DateTime.Today;
				DateTime dt = d.Add(time);
				return dt.ToString(includeAmPm ? "h tt" : "h ").TrimEnd();
			} else {
				DateTime d = DateTime.Today;
				DateTime dt = d.Add(time);
				return dt.ToString(includeAmPm ? "h:mm tt" : "h:mm");
			}
		}

		/// <summary>
		/// The AM/PM marker is shown on the start time only when the two times fall in different
		/// halves of the day. An end of 24:00 has Hours 0, so 20:00 to 24:00 shows "8 PM - 12 AM",
		/// while 9:00 to 10:30 shows "9 - 10:30 AM".
		/// </summary>
		public static string TimeString(TimeSpan startTime, TimeSpan endTime) {
			if ((startTime.Hours < 12) != (endTime.Hours < 12))
				return String.Format("{0} - {1}", TimeString(startTime, true), TimeString(endTime, true));
			return String.Format("{0} - {1}", TimeString(startTime, false), TimeString(endTime, true));
		}

		/// <summary>
		/// startY and endY are row boundaries, with endY exclusive; the arguments may be given in
		/// either order.
		/// </summary>
		public string CellText(int startY, int endY) {
			if (startY > endY) {
				int temp = endY;
				endY = startY;
				startY = temp;
			}
			if (startY == 0 && endY == _CellCountY)
				return "All day";
			else
				return TimeString(CellTime(startY), CellTime(endY));
		}

		/// <summary>
		/// Returns the affected area in cell coordinates (x is the day, y the half-hour). A -1
		/// hovered coordinate from HitTest means a whole row (x) or whole column (y). While the
		/// button is down, the area spans from the anchor to the hovered cell; a missing anchor
		/// axis covers that entire axis. The (-1, -1, -1, -1) result contains no cell and makes the
		/// HandleMouseUp loops run zero times.
		/// </summary>
		private Rectangle SelectedArea(bool mouseDown) {
			if (_HotX >= 0 || _HotY >= 0 || _SetX >= 0 || _SetY >= 0) {
				if (mouseDown) {
					int hotY = Math.Max(_HotY, 0), hotX = Math.Max(_HotX, 0);
					if (_SetX < 0 && _SetY < 0)
						return new Rectangle(-1, -1, -1, -1);
					else if (_SetX < 0)
						return new Rectangle(0, Math.Min(_SetY, hotY), _CellCountX, Math.Abs(hotY - _SetY) + 1);
					else if (_SetY < 0)
						return new Rectangle(Math.Min(_SetX, hotX), 0, Math.Abs(hotX - _SetX) + 1, _CellCountY);
					else
						return new Rectangle(Math.Min(_SetX, hotX), Math.Min(_SetY, hotY), Math.Abs(hotX - _SetX) + 1, Math.Abs(hotY - _SetY) + 1);
				} else {
					if (_HotX < 0)
						return new Rectangle(0, _HotY, _CellCountX, 1);
					else if (_HotY < 0)
						return new Rectangle(_HotX, 0, 1, _CellCountY);
					else
						return new Rectangle(_HotX, _HotY, 1, 1);
				}
			} else {
				return new Rectangle(-1, -1, -1, -1);
			}
		}

		private Rectangle Normalize(Rectangle r) {
			if (r.Width < 0) {
				r.X = r.Right;
				r.Width = -r.Width;
			}
			if (r.Height < 0) {
				r.Y = r.Bottom;
				r.Height = -r.Height;
			}
			return r;
		}

		protected override void OnMouseLeave(EventArgs e) {
			HandleMouseLeave();
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Stops auto-scrolling and clears the hover, so no hover highlight is painted after the
		/// pointer leaves.
		/// </summary>
		public void HandleMouseLeave() {
			_ScrollTimer.Enabled = false;
			_HotX = _HotY = -1;
			Invalidate();
		}

		#region Colors
		private Color _ScheduleColor = Color.LightGreen;
		public Color ScheduleColor {
			get { return _ScheduleColor; }
			set {
				_ScheduleColor = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Follows the Windows Forms designer convention: the color is written to designer code
		/// only when it differs from the default, and Reset restores the default.
		/// </summary>
		protected bool ShouldSerializeScheduleColor() {
			return (_ScheduleColor != Color.LightGreen);
		}
		protected void ResetScheduleColor() {
			ScheduleColor = Color.LightGreen;
		}

		private Color _HighlightColor = Color.LightGreen;
		public Color HighlightColor {
			get { return _HighlightColor; }
			set {
				_HighlightColor = value;
				Invalidate();
			}
		}
		protected bool ShouldSerializeHighlightColor() {
			return (_HighlightColor != Color.LightGreen);
		}
		protected void ResetHighlightColor() {
			HighlightColor = Color.LightGreen;
		}
		#endregion

		/// <summary>
		/// Alpha value, from 0 to 255, of the overlay drawn on highlighted cells.
		/// </summary>
		private int _OverlayOpacity = 180;

		protected override void OnPaintBackground(PaintEventArgs e) {
			// do nothing, since there's nothing to draw outside of the cells
		}

		protected override void OnPaint(PaintEventArgs e) {
			// Background painting is skipped, so the strips to the right of and below the grid are
			// filled here instead.
			e.Graphics.FillRectangle(SystemBrushes.Control, _GridWidth + 1, 0, Width - _GridWidth, Height);
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, _GridHeight + 1, Width, Height - _GridHeight);
			using (SolidBrush darkSelectedBrush = new SolidBrush(Color.FromArgb(10, Color.Black)), lightSelectedBrush = new SolidBrush(Color.FromArgb(_OverlayOpacity, Color.White)), foreBrush = new SolidBrush(ForeColor)) {
				using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
				using (SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(_OverlayOpacity, _HighlightColor)))
				using (SolidBrush filledBrush = new SolidBrush(Color.FromArgb(128, _ScheduleColor))) {
					e.Graphics.FillRectangle(Brushes.White, 0, 0, _GridWidth, _GridHeight);
					format.Alignment = StringAlignment.Far;
					format.LineAlignment = StringAlignment.Near;
					// Inner grid lines are drawn only when cells are larger than 6 pixels.
					if (_CellHeight > 6 && _CellWidth > 6) {
						for (int y = 0; y <= _GridHeight; y += _CellHeight) {
							e.Graphics.DrawLine(Pens.LightBlue, 0, y, _GridWidth, y);
						}
						for (int x = 0; x <= _GridWidth; x += _CellWidth) {
							e.Graphics.DrawLine(Pens.LightBlue, x, 0, x, _GridHeight);
						}
					}
					e.Graphics.DrawRectangle(Pens.LightBlue, 0, 0, _GridWidth, _GridHeight);

					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					// Control.MouseButtons reads the current button state, so the drag preview is
					// shown only while the left button is held.
					Rectangle highlighted = SelectedArea((MouseButtons == MouseButtons.Left));
					// The cell rectangle is inset by one pixel so the fills do not cover the grid
					// lines.
					Rectangle r = new Rectangle(1, 1, _CellWidth - 1, _CellHeight - 1);
					for (int x = 0; x < _CellCountX; x++) {
						r.Y = 1;
						for (int y = 0; y < _CellCountY; y++) {
							if (_Data[x, y])
								e.Graphics.FillRectangle(filledBrush, r);
							if (highlighted.Contains(x, y))
								e.Graphics.FillRectangle(_SetValue ? highlightBrush : lightSelectedBrush, r);
							// Odd rows get a faint dark tint, which visually marks each hour as
							// two rows.
							if ((y % 2) == 1)
								e.Graphics.FillRectangle(darkSelectedBrush, r);
							// The range label is drawn once, in the top-left cell of the
							// highlighted area.
							if (x == highlighted.X && y == highlighted.Y)
								e.Graphics.DrawString(CellText(highlighted.Top, highlighted.Bottom), Font, foreBrush, r, format);
							r.Y += _CellHeight;
						}
						r.X += _CellWidth;
					}
				}
			}
		}

		private bool HitTest(int x, int y, out int gx, out int gy) {
			// Points right of or below the grid clamp to the last cell. Points left of or above
			// the parent's visible edge (-Left, -Top) give -1, so dragging off those edges selects
			// whole rows or columns. The return value is ignored by the callers.
			gx = (x < -Left) ? -1 : ((x >= _GridWidth) ? _CellCountX - 1 : (int) Math.Floor(x / ((double) _CellWidth)));
			gy = (y < -Top) ? -1 : ((y >= _GridHeight) ? _CellCountY - 1 : (int) Math.Floor(y / ((double) _CellHeight)));
			return (gx >= 0 && gx < _CellCountX && gy >= 0 && gy < _CellCountY);
		}

		/// <summary>
		/// On a single cell, the click toggles it. On a whole row or column, it sets all cells when
		/// fewer than half are set and clears them otherwise. Example: 3 of 7 set means set, and 4
		/// of 7 means clear. A tie, such as 24 of 48, clears.
		/// </summary>
		private void CalcSetValue() {
			bool isDay = _HotX >= 0, isTime = _HotY >= 0;
			if (isDay && isTime) { // simple toggle for a single cell
				_SetValue = !_Data[_HotX, _HotY];
			} else if (isTime && !isDay) { // majority vote for a whole time (row)
				int trueCount = 0, falseCount = 0;
				for (int i=0; i<_CellCountX; i++) {
					if (_Data[i, _HotY])
						trueCount++;
					else
						falseCount++;
				}
				_SetValue = (trueCount < falseCount);
			} else if (isDay && !isTime) { // majority vote for a whole day (column)
				int trueCount = 0, falseCount = 0;
				for (int i=0; i<_CellCountY; i++) {
					if (_Data[_HotX, i])
						trueCount++;
					else
						falseCount++;
				}
				_SetValue = (trueCount < falseCount);
			} else { // both invalid, default to true
				_SetValue = true;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			HandleMouseDown(e);
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Anchors the drag at the press location. Capture keeps the move and up events arriving
		/// when the pointer leaves the control. _SetValue comes from the hovered cell.
		/// </summary>
		public void HandleMouseDown(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				HitTest(e.X, e.Y, out _SetX, out _SetY);
				CalcSetValue();
				Invalidate();
				Capture = true;
			}
		}

		/// <summary>
		/// Chooses a scroll step of two cell heights toward whichever edge of the parent the
		/// pointer has passed. A positive step moves AutoScrollPosition toward 0. The finally block
		/// sets the timer to run exactly when a step is nonzero, including after the early returns
		/// that leave both steps at zero.
		/// </summary>
		private void CalcAutoScrollDelta() {
			_ScrollX = _ScrollY = 0;
			try {
				// check that the parent is scrollable and is grabbing the mouse
				ScrollableControl sc = Parent as ScrollableControl;
				if (sc == null)
					return;
				
				if (!Capture || MouseButtons != MouseButtons.Left)
					return;

				// check if the mouse is close to the edge of the shown area but needs scrolling
				Point m = Parent.PointToClient(Control.MousePosition);
				Point p = sc.AutoScrollPosition;
				Size z = Parent.ClientSize;
				Point minPos = new Point(z.Width - Width, Parent.ClientSize.Height - Height);
				if (m.X < 0 && p.X < 0)
					_ScrollX = _CellHeight * 2;
				else if (m.X > z.Width && p.X >= minPos.X)
					_ScrollX = -_CellHeight * 2;

				if (p.Y < 0 && m.Y < 0)
					_ScrollY = _CellHeight * 2;
				else if (m.Y > z.Height && p.Y >= minPos.Y)
					_ScrollY = -_CellHeight * 2;
			} finally {
				// if we can't scroll, turn off the timer
				// else make sure the timer is on
				_ScrollTimer.Enabled = (_ScrollX != 0 || _ScrollY != 0);
			}
		}

		private void ScrollDelta() {
			ScrollableControl sc = Parent as ScrollableControl;
			if (sc == null)
				return;
			Point curPos = sc.AutoScrollPosition;
			Size z = Parent.ClientSize;
			Point minPos = new Point(z.Width - Width, Parent.ClientSize.Height - Height);
			// The AutoScrollPosition getter returns negative offsets while the setter takes
			// positive ones, so the sum is clamped between minPos and 0 and then negated. Example:
			// a current Y of -100 and a step of 24 give -76, which is set as 76.
			Point newPos = new Point(-Math.Max(Math.Min(curPos.X + _ScrollX, 0), minPos.X), -Math.Max(Math.Min(curPos.Y + _ScrollY, 0), minPos.Y));
			if ((-newPos.X != curPos.X || -newPos.Y != curPos.Y)) {
				sc.AutoScrollPosition = newPos;
				_ScrollTimer.Enabled = true;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			HandleMouseMove(e);
			base.OnMouseMove(e);
		}

		/// <summary>
		/// While dragging, _SetValue stays as chosen at the press. Only hovering recomputes it, so
		/// the preview matches what a click would do.
		/// </summary>
		public void HandleMouseMove(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left && Parent != null) {
				CalcAutoScrollDelta();
			} else {
				_ScrollTimer.Enabled = false;
			}

			int hotX, hotY;
			HitTest(e.X, e.Y, out hotX, out hotY);
			if (hotX != _HotX || hotY != _HotY) {
				_HotX = hotX;
				_HotY = hotY;

				if (e.Button != MouseButtons.Left)
					CalcSetValue();
				
				Invalidate();
			} else {
				if (e.Button == MouseButtons.Left)
					Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			HandleMouseUp(e);
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Writes _SetValue into every cell of the dragged area, then clears the anchor and
		/// recomputes the hover preview.
		/// </summary>
		public void HandleMouseUp(MouseEventArgs e) {
			// do this while we still can
			_ScrollTimer.Enabled = false;
			Rectangle selected = SelectedArea(true);
			for (int x = selected.X; x < selected.Right; x++) {
				for (int y = selected.Y; y < selected.Bottom; y++) {
					_Data[x, y] = _SetValue;
				}
			}
			_SetX = _SetY = -1;

			CalcSetValue();
			Invalidate();
		}

		// Auto-Scrolling data
		private int _ScrollX, _ScrollY;
		/// <summary>
		/// A Windows Forms timer, so each tick and scroll runs on the UI thread.
		/// </summary>
		private Timer _ScrollTimer = new Timer();

		private void ScrollTimer(object sender, EventArgs e) {
			ScrollDelta();
		}

		/// <summary>
		/// Returns an enumerator for all the time blocks represented by the schedule grid
		/// </summary>
		public IEnumerator GetEnumerator() {
			// Each enumerator works on its own snapshot of the grid.
			return new TimeBlockEnumerator(_Data);
		}

		#region Drag-to-Set Logic
		/// <summary>
		/// -1 means no drag is in progress or the pointer is outside the grid on that axis.
		/// </summary>
		private int _SetX = -1, _SetY = -1; // start drag location
		private int _HotX = -1, _HotY = -1; // currently hovered cell location
		/// <summary>
		/// The value a drag writes: true sets cells and false clears them.
		/// </summary>
		private bool _SetValue = true;
		#endregion

		/// <summary>
		/// The accent color becomes the fill color for set cells.
		/// </summary>
		public void ApplyColorSettings(ColorSettings settings) {
			ScheduleColor = settings.AccentColor;
			HighlightColor = settings.HighlightColor;
		}
	}

}
