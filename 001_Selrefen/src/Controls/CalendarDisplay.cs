/*
 * Draws one month as a grid of day cells under a title row that has left and right arrows, and
 * lets the user select a single date or a range of dates with the mouse or keyboard. StartMonth
 * fixes which month is shown, and RecalcDaySize turns that month and the control's size into the
 * cached grid numbers that painting and hit-testing use. Mouse and key handlers change the
 * selection through SelectedDate or SelectDates, and both move the displayed month to follow it.
 * Each day's look depends on the DateClickQuery event, which is raised once for each day cell on
 * every paint. Holding an arrow uses a native timer, handled in WndProc, to keep stepping months.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;
using Api = Win32.Api;

namespace Selrefen.Controls
{
	[Author(Authors.LorraRel
		)]
	[CreationDate("9/28/2004")]
	public class CalendarDisplay : ControlBase
	{
		#region Private data

		/// <summary>
		/// Native timer message number; WndProc compares incoming messages against it to drive
		/// arrow auto-repeat.
		/// </summary>
		private const int WM_TIMER=0x0113;

		/// <summary>
		/// Always the first day of a month at midnight, because the StartMonth setter normalizes
		/// every value it stores.
		/// </summary>
		private DateTime _StartMonth;
		private Color _SelectionColor=Color.CornflowerBlue;
		private Color _HighlightColor=SystemColors.Highlight;
		/// <summary>
		/// Hit areas for the month arrows. They are set only in OnPaint, so they stay empty until
		/// the first paint.
		/// </summary>
		private Rectangle _LeftArrow;
		private Rectangle _RightArrow;
		/// <summary>
		/// DateTime.MinValue here means the press did not land on a day, either because it hit an
		/// arrow or because it fell outside the days of the month.
		/// </summary>
		private DateTime _MouseDownDate;
		private bool _MouseDownLeft, _MouseDownRight;
		private DateTime _SelectedDate;
		private DateTime _FirstSelectedDate;
		private DateTime _LastSelectedDate;
		private int _HeaderSize;
		private int _WeekHeight;
		private int _DayWidth;
		/// <summary>
		/// Weekday index of the 1st of the shown month, 0 for Sunday through 6 for Saturday, used
		/// as the column offset of day 1.
		/// </summary>
		private int _FirstDay;
		private int _Weeks;
		private int _Year;
		private int _Month;
		private int _Days;

		#endregion

		#region Constructors

		public CalendarDisplay() : base()
		{
			// The StartMonth assignment below runs RecalcDaySize, which divides by the week count
			// and reads Width and Height, so the size is set first.
			Size=new Size(120, 120);

			// Cause the control to repaint when the text changes.

			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// Send double click events as ordinary mouse clicks.

			SetStyle(ControlStyles.StandardDoubleClick, false);

			// Initialize things.

			StartMonth=DateTime.Today;

			Opaque=true;
		}
		#endregion

		#region Text property

		/// <summary>
		/// Hidden from the property grid and from designer serialization; the getter and setter
		/// only pass through to the base property.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new string Text
		{
			get
			{
				return base.Text;
			}

			set
			{
				base.Text=value;
			}
		}
		#endregion

		#region SelectionColor

		/// <summary>
		/// Designer hooks: the color is written out only when it differs from CornflowerBlue, and a
		/// reset restores that color through the setter so the control repaints.
		/// </summary>
		protected bool ShouldSerializeSelectionColor()   {
			return _SelectionColor !=Color.CornflowerBlue;
		}
		protected void ResetSelectionColor()     {
			SelectionColor=Color.CornflowerBlue;
		}
		public Color SelectionColor
		{
			get
			{
				return _SelectionColor;
			}

			set
			{
				// The control repaints only when the color actually changes.
				if(value!=_SelectionColor) {
					_SelectionColor=value;
					Invalidate();
				}
			}
		}
		#endregion

		#region HighlightColor


		/// <summary>
		/// Same designer pattern as SelectionColor, using the system highlight color as the
		/// default.
		/// </summary>
		protected bool ShouldSerializeHighlightColor()   {
			return _HighlightColor !=SystemColors.Highlight;
		}
		protected void ResetHighlightColor()     {
			HighlightColor=SystemColors.Highlight;
		}
		public Color HighlightColor
		{
			get
			{
				return _HighlightColor;
			}

			set
			{
				if(value!=_HighlightColor) {
					_HighlightColor=value;
					Invalidate();
				}
			}
		}
		#endregion

		#region Utility methods

		/// <summary>Determine the number of weeks in a given month with days displayed.

		/// </summary>
		public static int DisplayWeeks(int year, int month)
		{
			int rem;
			// Counts the 7-day rows needed for the leading blank cells plus the days. Example: a
			// 31-day month starting on Wednesday (3) gives 34 / 7 = 4 with remainder 6, so the
			// remainder adds a fifth row.
			int weeks=Math.DivRem(StartDay(year, month)+DateTime.DaysInMonth(year, month), 7, out rem);

			if(rem>0) {
				weeks++;
			}

			return weeks;
		}
		/// <summary>Return the number of the weekday on which the month starts: 0=Sunday, 6=Saturday.

		/// </summary>
		public static int StartDay(int year, int month)
		{
			return (int)(new DateTime(year, month, 1).DayOfWeek);
		}
		#endregion

		#region Date range

		/// <summary>
		/// Compares against the first day of the current month, which is the value the constructor
		/// sets through StartMonth = DateTime.Today.
		/// </summary>
		private bool ShouldSerializeStartMonth()   {
			return _StartMonth !=DateTime.Today-TimeSpan.FromDays(DateTime.Today.Day-1);
		}
		/// <summary>Gets or sets the actual date displayed, normalized to the first of the month.

		/// </summary>

		public DateTime StartMonth
		{
			get
			{
				return _StartMonth;
			}

			set
			{
				// Strips the time and steps back to day 1; for example, the 15th at 10:30 becomes
				// the 1st at midnight.
				value=value.Date-TimeSpan.FromDays(value.Day-1);

				if(value!=_StartMonth) {
					_StartMonth=value;
					// Grid numbers depend on the month, so they are recomputed before the repaint
					// is requested.
					RecalcDaySize();
					Invalidate();
				}
			}
		}
		/// <summary>Gets the first date displayed.

		/// </summary>
		[Browsable(false)]
		public DateTime FirstDisplayDate
		{
			get
			{
				return _StartMonth;
			}
		}

		/// <summary>Gets the last date displayed.

		/// </summary>
		[Browsable(false)]
		public DateTime LastDisplayDate
		{
			get
			{
				// Moves to the 1st of the following month, rolling December over into January of
				// the next year, and then steps back one day. For December this gives December 31.
				int year=_Year;
				int month=_Month+1;

				while(month>12) {
					month-=12;
					year++;
				}
				return new DateTime(year, month, 1).AddDays(-1);
			}
		}
		/// <summary>Calculates the display rectangle of a given date.

		/// </summary>
		public Rectangle DayRectangle(DateTime day)
		{
			// Time of day is dropped. Dates outside the shown month give Rectangle.Empty.
			day=day.Date;

			int row, col;

			if(DateToRowCol(day, out row, out col)) {
				return new Rectangle(col*_DayWidth, _HeaderSize+row*_WeekHeight, _DayWidth, _WeekHeight);
			}
			return Rectangle.Empty; // invalid

		}
		#endregion

		/// <summary>
		/// Converts client coordinates to a date in the shown month. With clientOnly true, points
		/// in blank cells or outside the grid give DateTime.MinValue. With clientOnly false, the
		/// point is first clamped into the grid and blank cells snap to the 1st or the last day, so
		/// dragging outside the grid still gives a date.
		/// </summary>
		public DateTime MouseToDate(int x, int y, bool clientOnly)
		{
			if(!clientOnly) {

				// Calculate position within client display area, in bounds
				x=Math.Min(7*_DayWidth-1, Math.Max(1, x));
				y=Math.Min(_HeaderSize+_WeekHeight*_Weeks-1, Math.Max(_HeaderSize+1, y));
			}
			if(y>_HeaderSize && y<Height && x>=0) {
				// Example: day width 17, header 18, week height 16, month starting on Wednesday
				// (3). The point x=40, y=50 gives column 2 and row 32/16 = 2, so the day is 2*7 +
				// 2 - 3 + 1 = 14.
				int column=x/_DayWidth;

				if(column>6) {
					return DateTime.MinValue;
				}
				int row=(y-_HeaderSize)/_WeekHeight;

				if(row==0) {
					if(column<_FirstDay) { // starting row, so before the 1st of month
						if(!clientOnly) {
							return new DateTime(_Year, _Month, 1);
						}
						return DateTime.MinValue; // invalid
					}
				}
				int currDay=row*7+column-_FirstDay+1;

				int days=DateTime.DaysInMonth(_Year, _Month);

				if(currDay>days) { // ending row, past the end of month
					if(!clientOnly) {
						return new DateTime(_Year, _Month, days);
					}
					return DateTime.MinValue; // invalid
				}
				return new DateTime(_Year, _Month, currDay);
			}
			return DateTime.MinValue; // invalid
		}

		/// <summary>
		/// Marks arrow, Home and End keys, with or without Shift, as input keys so they reach
		/// OnKeyDown.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch(keyData) {
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Home:
				case Keys.End:
				case Keys.Shift|Keys.Up:
				case Keys.Shift|Keys.Down:
				case Keys.Shift|Keys.Left:
				case Keys.Shift|Keys.Right:
				case Keys.Shift|Keys.Home:
				case Keys.Shift|Keys.End:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch(e.KeyData) {
				case Keys.Shift|Keys.Up:
					// Shift variants widen the range at one end through SelectDates. Plain keys
					// collapse to a single date through SelectedDate.
					SelectDates(_FirstSelectedDate.AddDays(-7), _LastSelectedDate);
					break;

				case Keys.Up:
					// Guards against AddDays throwing when stepping a week back from a date near
					// DateTime.MinValue.
					if(_FirstSelectedDate>=DateTime.MinValue.AddDays(7))
						SelectedDate=_FirstSelectedDate.AddDays(-7);
					break;

				case Keys.Shift|Keys.Down:
					SelectDates(_FirstSelectedDate, _LastSelectedDate.AddDays(7));
					break;

				case Keys.Down:
					SelectedDate=_LastSelectedDate.AddDays(7);
					break;

				case Keys.Shift|Keys.Left:
					SelectDates(_FirstSelectedDate.AddDays(-1), _LastSelectedDate);
					break;

				case Keys.Left:
					// Same underflow guard for stepping one day back.
					if(_FirstSelectedDate>DateTime.MinValue)
						SelectedDate=_FirstSelectedDate.AddDays(-1);
					break;

				case Keys.Shift|Keys.Right:
					SelectDates(_FirstSelectedDate, _LastSelectedDate.AddDays(1));

					break;

				case Keys.Right:
					SelectedDate=_LastSelectedDate.AddDays(1);
					break;

				case Keys.Shift|Keys.Home:
					SelectDates(new DateTime(_FirstSelectedDate.Year, _FirstSelectedDate.Month, 1),
						_LastSelectedDate);
					break;

				case Keys.Home:
					SelectedDate=new DateTime(_FirstSelectedDate.Year, _FirstSelectedDate.Month, 1);
					break;

				case Keys.Shift|Keys.End:
					// Extends the selection to the last day of the month that holds the current
					// range end.
					int days1=DateTime.DaysInMonth(_LastSelectedDate.Year, _LastSelectedDate.Month);
					SelectDates(_FirstSelectedDate, new DateTime(_LastSelectedDate.Year, _LastSelectedDate.Month, days1));
					break;

				case Keys.End:
					int days2=DateTime.DaysInMonth(_LastSelectedDate.Year, _LastSelectedDate.Month);
					SelectedDate=new DateTime(_LastSelectedDate.Year, _LastSelectedDate.Month, days2);
					break;
			}
			base.OnKeyDown(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();

			// Arrow hit-testing uses the rectangles from the last paint.
			_MouseDownLeft=_LeftArrow.Contains(e.X, e.Y);
			_MouseDownRight=_RightArrow.Contains(e.X, e.Y);

			if(_MouseDownLeft||_MouseDownRight) {
				// Starts timer 1 with a 500 ms first delay. WndProc then repeats the arrow click
				// every 100 ms while the button stays down.
				Api.SetTimer(Handle, 1, 500, IntPtr.Zero);
				// Cleared so that OnClick and OnMouseMove treat this press as an arrow press and
				// not as a day press.
				_MouseDownDate=DateTime.MinValue;
			} else {
				_MouseDownDate=MouseToDate(e.X, e.Y, true);

				if(_MouseDownDate>DateTime.MinValue) {
					SelectedDate=_MouseDownDate;
					// Capture keeps mouse moves coming during a drag that leaves the control, so
					// OnMouseMove can go on extending the range.
					Capture=true;
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Left &&

				!(_MouseDownLeft||_MouseDownRight)&&
				_MouseDownDate>DateTime.MinValue) {
				// Passes false so a drag past the grid edge clamps to the first or last day
				// instead of giving no date.
				DateTime temp=MouseToDate(e.X, e.Y, false);

				if(temp>DateTime.MinValue) {
					// The pressed date stays as one end of the range, and SelectDates orders the
					// two ends.
					SelectDates(_MouseDownDate, temp);
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Capture=false;
			// Stops any arrow auto-repeat.
			Api.KillTimer(Handle, 1);

			base.OnMouseUp(e);
			// The flags are cleared only after base.OnMouseUp, so any handler run during that call
			// still sees which arrow was pressed.
			_MouseDownLeft=false;
			_MouseDownRight=false;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Each wheel notch of +120 moves one month back and -120 moves one forward. The
			// integer division drops partial deltas, so a delta of 60 changes nothing.
			StartMonth=StartMonth.AddMonths(-e.Delta/120);
			base.OnMouseWheel(e);
		}

		public static DateTime IncrementDate(DateTime date, int days, int months, int years)
		{
			// Applies years first, then months, then days, so a month-end date may be clamped by
			// AddMonths before the days are added.
			DateTime newDate=date.AddYears(years);

			return newDate.AddMonths(months).AddDays(days);
		}

		protected override void OnClick(EventArgs e)
		{
			// A day press raises DateClick. An arrow press steps the shown month. WndProc also
			// calls this method on timer ticks.
			if(_MouseDownDate>DateTime.MinValue) {
				OnDateClick(new DateEventArgs(_MouseDownDate));
			} else if(_MouseDownLeft) {
				StartMonth=IncrementDate(StartMonth, 0, -1, 0);
			} else if(_MouseDownRight) {
				StartMonth=IncrementDate(StartMonth, 0, 1, 0);
			}
			base.OnClick(e);
		}

		[Browsable(false)]
		public DateTime SelectedDate
		{
			get
			{
				return _SelectedDate;
			}

			set
			{
				value=value.Date;

				// Also runs when a multi-day range holds the same date, so that range collapses to
				// one day and listeners are told.
				if(value!=_SelectedDate || _FirstSelectedDate!=_LastSelectedDate) {
					_FirstSelectedDate=_LastSelectedDate=_SelectedDate=value;
					// The StartMonth setter normalizes the date, so the view switches to the month
					// of the new date.
					StartMonth=_SelectedDate;
					Invalidate();
					OnDateSelectionChanged(EventArgs.Empty);
				}
			}
		}
		[Browsable(false)]
		public DateTime FirstSelectedDate
		{
			get
			{
				return _FirstSelectedDate;
			}
		}
		[Browsable(false)]
		public DateTime LastSelectedDate
		{
			get
			{
				return _LastSelectedDate;
			}
		}
		/// <summary>
		/// Swaps the ends if they are reversed. The shown month and SelectedDate both follow the
		/// later end. The change event is raised only when either end really changes.
		/// </summary>
		public void SelectDates(DateTime first, DateTime last)
		{
			first=first.Date;
			last=last.Date;
			if(last < first) {
				DateTime temp=first;
				first=last;
				last=temp;
			}

			if(first!=_FirstSelectedDate || last!=_LastSelectedDate) {
				StartMonth=last;
				_SelectedDate=last;
				_FirstSelectedDate=first;
				_LastSelectedDate=last;
				Invalidate();
				OnDateSelectionChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Left empty because the control is opaque and OnPaint covers the whole area itself,
		/// partly through PaintParentBackground.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// This method intentionally left blank.
		}

		private bool DateToRowCol(DateTime date, out int row, out int col)
		{
			if(date.Year!=_Year || date.Month!=_Month) {
				row=-1;
				col=-1;
				return false; // invalid

			} else {
				// Example: with the 1st on Wednesday (3), day 10 gives 10 + 3 - 1 = 12, which is
				// row 1 and column 5 (Friday).
				row=Math.DivRem(date.Day+_FirstDay-1, 7, out col);
				return true;
			}
		}

		/// <summary>
		/// Caches the month layout. Example: Width 120 gives day width floor(119/7) = 17. With a
		/// font height of 13 the header is 18, and Height 120 over 5 weeks gives
		/// floor((120-18-2)/5) = 20.
		/// </summary>
		private void RecalcDaySize()
		{
			_Year=_StartMonth.Year;
			_Month=_StartMonth.Month;
			_Days=DateTime.DaysInMonth(_Year, _Month);
			_Weeks=DisplayWeeks(_Year, _Month);
			_HeaderSize=(int)Math.Round(Font.Height+5d);
			_DayWidth=(int)Math.Floor((Width-1)/7d);
			_WeekHeight=(int)Math.Floor((double)(Height-_HeaderSize-2)/(double)_Weeks);

			DateTime firstDay=new DateTime(_Year, _Month, 1);
			_FirstDay=(int)(firstDay.DayOfWeek);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			RecalcDaySize();
			base.OnSizeChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			RecalcDaySize();
			base.OnFontChanged(e);
		}

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			// The grid covers whole cells only. The leftover strips to the right and below are
			// filled with the parent background by the two calls that follow.
			Rectangle rect=new Rectangle(0, 0, _DayWidth*7, _WeekHeight*_Weeks+_HeaderSize+1);

			// Skips painting when the control is too small to hold any cell.
			if(rect.Width<=0 || rect.Height<=0) return;

			PaintEventArgs arg=new PaintEventArgs(e.Graphics, new
				Rectangle(rect.Right, 0, Width-rect.Width, Height));

			PaintParentBackground(arg);

			arg=new PaintEventArgs(e.Graphics, new Rectangle(0, rect.Bottom,
				Width, Height-rect.Height));

			PaintParentBackground(arg);

			using(Pen gridPen=new Pen(ControlUtils.Lighten(BackColor, (double)0.65))) // grid

				using(StringFormat format=new StringFormat(StringFormat.GenericTypographic)) {
					using(Brush unusedDayBrush=new SolidBrush(ControlUtils.Lighten
							   (BackColor, (double)0.75))) { // unused inner day names
						using(Brush selBrush=new SolidBrush(Color.FromArgb(32,
								   _SelectionColor))) { // non-clickable day background
							using(Brush overlayBrush=new SolidBrush(Color.FromArgb
									   (128, Color.White))) { // non-clickable day overlay
								using(Font clickableFont=new Font(Font.FontFamily, Font.SizeInPoints,
										  FontStyle.Bold)) {
									e.Graphics.SmoothingMode=SmoothingMode.HighSpeed; // for speed
									format.LineAlignment=StringAlignment.Center;
									format.Alignment=StringAlignment.Center;

									using(LinearGradientBrush brush=new LinearGradientBrush(rect,
											  ControlUtils.Lighten(BackColor, (double)1.05),
											  ControlUtils.Lighten(BackColor, (double)0.95), (float)60)) // bkgnd for row headers
									{
										e.Graphics.FillRectangle(brush, rect);
									}

									int y=_HeaderSize+1;

									DateTime firstDate=new DateTime(_Year, _Month, 1);
									e.Graphics.DrawString(firstDate.ToString("MMMM yyyy"), Font, Brushes
										.Black, new RectangleF(0, 1, Width, _HeaderSize), format);

									for(int row=0; row<_Weeks; ++row) {
										int x=0;

										for(int col=0; col<7; ++col) {
											// Zero-based day index for this cell. Values below 0
											// or at or above _Days are blank cells that show only
											// a weekday initial.
											int currDay=row*7+col-_FirstDay;
											Rectangle dayRect=new Rectangle(x+1, y, _DayWidth, _WeekHeight);

											if(currDay < 0 || currDay >=_Days) { // unused
												// The first blank cell after the month's last day
												// draws the line that closes the last day's right
												// edge.
												if(currDay==_Days) {
													e.Graphics.DrawLine(gridPen, x, y, x, y+_WeekHeight);
												}
												e.Graphics.DrawString(((DayOfWeek)col).ToString()[0].ToString(),
													Font, unusedDayBrush, dayRect, format);
											} else if(currDay>=0&&currDay<_Days) { // day

												DateTime currDate=

													// the date for this column on this row

													new DateTime(_Year, _Month,
																							   currDay+1);

												// Days stay non-clickable unless a DateClickQuery
												// handler says otherwise. Clickable days are drawn
												// white in bold, and the rest get a faint selection
												// tint under a white wash.
												if(IsDateClickable(currDate)) {
													e.Graphics.FillRectangle(Brushes.White, dayRect);
													e.Graphics.DrawString(String.Format("{0}",
														(currDay+1)), clickableFont, Brushes.Black,
														   dayRect, format);
												} else {
													e.Graphics.FillRectangle(selBrush, dayRect);
													e.Graphics.FillRectangle(overlayBrush, dayRect);
													e.Graphics.DrawString(String.Format("{0}",
														(currDay+1)), Font, Brushes.Black, dayRect, format);
												}

												// Today's cell gets a 3-pixel outline in the
												// highlight color, drawn inset from the cell edges.
												if(currDate==DateTime.Today) {
													Rectangle highlightRect=dayRect;
													highlightRect.X-=1;
													highlightRect.Inflate(-2, -2);
													using(Pen focusPen=new Pen(Color.FromArgb(220,
															  _HighlightColor), 3))
														e.Graphics.DrawRectangle(focusPen, highlightRect);
												}

												// The selection tint is drawn over both the day
												// background and the today outline.
												if(currDate==this.SelectedDate ||
												   (currDate>=_FirstSelectedDate
													 && currDate<=_LastSelectedDate)) {
													using(Brush selectionBrush=new SolidBrush
															   (Color.FromArgb(128,
																   _SelectionColor)))
														e.Graphics.FillRectangle(selectionBrush,
															   dayRect);
												}

												e.Graphics.DrawLine(gridPen, x, y, x, y+_WeekHeight-1);
											}
											x+=dayRect.Width;
										}
										e.Graphics.DrawLine(gridPen, rect.Left, y, rect.Right, y);
										y+=_WeekHeight; // paint next row
									}
									e.Graphics.DrawRectangle(gridPen, rect);
									e.Graphics.SmoothingMode=SmoothingMode.AntiAlias; // for 'quality'


									float arrowHeight=12;
									float arrowWidth=arrowHeight*0.75F;
									float length=arrowHeight*0.5F;
									// Centers the 12-pixel-high arrows vertically in the header. A
									// header of 18 gives offset 3, so each arrow hit area is 9 + 6
									// = 15 pixels wide.
									float offset=(float)Math.Max((_HeaderSize-arrowHeight)/2,
										(double)0);

									using(Brush fillBrush=new SolidBrush(_SelectionColor)) {
										using(GraphicsPath polygon=new
												   GraphicsPath()) {
											polygon.AddLines(new PointF[]{
											new PointF(offset, offset+length), new PointF(offset+arrowWidth,
												   offset), new PointF(offset+arrowWidth,
											   _HeaderSize-offset)});
											polygon.CloseAllFigures();
											// The hit area is stored during painting, and it
											// covers the full header height next to the arrow.
											_LeftArrow=new Rectangle(1, 1, (int)(arrowWidth+2*offset),
												   _HeaderSize-1);
											e.Graphics.FillPath(fillBrush, polygon);
										}

										using(GraphicsPath polygon=new
												   GraphicsPath()) {
											polygon.AddLines(new PointF[]{
											new PointF(rect.Width-1-offset, offset+length), new
												   PointF(rect.Width-1-offset-arrowWidth, offset), new
												   PointF(rect.Width-1-offset-arrowWidth,
											   _HeaderSize-offset)});
											polygon.CloseAllFigures();
											_RightArrow=new
												   Rectangle((int)(rect.Width-arrowWidth-2*offset-1), 1,
												   (int)(arrowWidth+2*offset), _HeaderSize-1);
											e.Graphics.FillPath(fillBrush, polygon);
										}
									}
								}
							}
						}
					}
				}
		}

		protected override void WndProc(ref Message m)
		{
			if(m.Msg==WM_TIMER) { // repeating timer

				// The timer is killed on every tick, so it keeps running only when it is started
				// again below.
				Api.KillTimer(Handle, 1);

				if(_MouseDownLeft || _MouseDownRight) {
					// While an arrow is still held, repeats the arrow click, which steps one
					// month, and restarts the timer at the faster 100 ms rate.
					OnClick(EventArgs.Empty);
					Api.SetTimer(Handle, 1, 100, IntPtr.Zero);
				}
			}
			base.WndProc(ref m);
		}

		#endregion

		#region Events

		#region DateClickQuery

		/// <summary>Fires when the control needs to determine whether a date is clickable or not.

		/// </summary>
		public event DateQueryEventHandler DateClickQuery;

		/// <summary>Raise <see cref="DateClickQuery"/>.

		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDateClickQuery(DateQueryEventArgs e)
		{
			// Handlers can set Clickable on the shared args object, and IsDateClickable reads it
			// after every handler has run.
			if(DateClickQuery!=null)
				DateClickQuery(this, e);
		}

		/// <summary>Return whether or not the specified day is clickable.

		/// </summary>
		protected bool IsDateClickable(DateTime date)
		{
			// Starts from false, so with no handler every day is drawn as non-clickable. This runs
			// once for each day cell on every paint.
			DateQueryEventArgs e=new DateQueryEventArgs(date, false);
			OnDateClickQuery(e);
			return e.Clickable;
		}
		#endregion

		#region DateClick

		/// <summary>Fires when a date is clicked.

		/// </summary>
		public event DateEventHandler DateClick;

		/// <summary>Raise <see cref="DateClick"/>.

		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDateClick(DateEventArgs e)
		{
			// Raised from OnClick with the date under the mouse press, whether or not the day is
			// clickable.
			if(DateClick!=null)
				DateClick(this, e);
		}
		#endregion

		#region DateSelectionChanged

		/// <summary>Fires when the date selection changes.

		/// </summary>
		public event EventHandler DateSelectionChanged;

		/// <summary>Raise <see cref="DateSelectionChanged"/>.

		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDateSelectionChanged(EventArgs e)
		{
			if(DateSelectionChanged!=null)
				DateSelectionChanged(this, e);
		}

		#endregion

		#endregion

		#region ApplyColorSettings

		/// <summary>
		/// Each color setter repaints only when its value changes.
		/// </summary>
		public override void ApplyColorSettings(ColorSettings c)
		{
			SelectionColor=c.SelectionColor;
			HighlightColor=c.HighlightColor;
			BackColor=c.NormalButtonColor;
			ForeColor=c.NormalTextColor;
		}
		#endregion
	}

	/// <summary>Describes a day.

	/// </summary>
	public class DateEventArgs:EventArgs
	{
		private DateTime _Date;

		public DateEventArgs(DateTime date)
		{
			// Only the date part is kept, so handlers never see a time of day.
			_Date=date.Date;
		}

		public DateTime Date
		{
			get
			{
				return _Date;
			}
		}

	}

	public class DateQueryEventArgs:DateEventArgs
	{
		/// <summary>
		/// Writable so that DateClickQuery handlers can report their answer back to the control.
		/// </summary>
		private bool _Clickable;

		public DateQueryEventArgs(DateTime date, bool clickable):base(date)
		{
			_Clickable=clickable;
		}

		public bool Clickable
		{
			get
			{
				return _Clickable;
			}

			set
			{
				_Clickable=value;
			}
		}
	}
}
