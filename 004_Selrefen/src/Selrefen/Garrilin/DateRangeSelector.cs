/*
 * Shows six preset date-range buttons stacked above a calendar and keeps the two in step. A click
 * on a preset works out its range in GetDates and hands it to the calendar. Any change to the
 * calendar's selection recomputes every preset's range, marks as pushed only the buttons whose
 * range equals the current selection, and then raises DateSelectionChanged for the owner. A timer
 * fires first at the next midnight and then once a day, so the presets follow the new Today. The
 * calendar asks EventsOnDate, through DateClickQuery, which days may be clicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
	/// <summary>
	/// Provides buttons for setting UI date range filters, backed by a calendar display.
	/// </summary>
	[CreationDate ("11/26/2004"), Author (Authors.FenveRen)]
	public class DateRangeSelector : FastPanel
	{
		/// <summary>
		/// The calendar alone holds the selected range; the buttons hold no range of their own and
		/// are matched against it each time it changes.
		/// </summary>
		private Selrefen.Controls.CalendarDisplay calendar;
		private Selrefen.Controls.FastPanel pnlDateButtons;
		private Selrefen.Controls.GelButton tbLastSixMonths;
		private Selrefen.Controls.GelButton tbLastMonth;
		private Selrefen.Controls.GelButton tbLastTwoWeeks;
		private Selrefen.Controls.GelButton tbThisWeek;
		private Selrefen.Controls.GelButton tbToday;
    private HintManager hints;
    /// <summary>
    /// Created disabled in InitializeComponent; the constructor gives it its first interval and
    /// starts it.
    /// </summary>
    private System.Windows.Forms.Timer refreshDates;
    private GelButton selectAll;
    private HelpManager help;
    /// <summary>
    /// Owns hints, refreshDates and help, so disposing it in Dispose also disposes them.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>Initializes a new instance of DateRangeSelector.</summary>
		public DateRangeSelector ()
		{
			InitializeComponent();

      Bitmap imgCalendar = ImageManager.LoadImage("Calendar16");
      // Each child of pnlDateButtons is cast to GelButton here and in the other loops, so adding a
      // control of any other type to that panel would throw InvalidCastException.
      foreach (GelButton button in pnlDateButtons.Controls)
        button.Image = imgCalendar;

      UseBackColor = true;

			// Starts on today's date, which matches tbToday being set Pushed in
			// InitializeComponent.
			calendar.SelectDates (DateTime.Now, DateTime.Now);
      // Milliseconds left until the next midnight, so the first tick comes just after the date
      // changes: at 21:30:00 this is 2.5 hours, or 9,000,000 ms.
      refreshDates.Interval = (int) Math.Round((DateTime.Now.Date.AddDays (1) - DateTime.Now).TotalMilliseconds);
      refreshDates.Enabled = true;
    }

		/// <summary>See <see cref="Control.Dispose"/>.</summary>
		protected override void Dispose ( bool disposing )
		{
			// components is null until InitializeComponent runs, hence the check.
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
      this.components = new System.ComponentModel.Container();
      this.calendar = new Selrefen.Controls.CalendarDisplay();
      this.pnlDateButtons = new Selrefen.Controls.FastPanel();
      this.selectAll = new Selrefen.Controls.GelButton();
      this.tbLastSixMonths = new Selrefen.Controls.GelButton();
      this.tbLastMonth = new Selrefen.Controls.GelButton();
      this.tbLastTwoWeeks = new Selrefen.Controls.GelButton();
      this.tbThisWeek = new Selrefen.Controls.GelButton();
      this.tbToday = new Selrefen.Controls.GelButton();
      // Passing the container makes it own these components.
      this.hints = new Selrefen.Controls.HintManager(this.components);
      this.refreshDates = new System.Windows.Forms.Timer(this.components);
      this.help = new Selrefen.Controls.HelpManager(this.components);
      this.pnlDateButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // calendar
      // 
      this.calendar.BackColor = System.Drawing.Color.Beige;
      this.calendar.Dock = System.Windows.Forms.DockStyle.Top;
      this.help.SetHelpUrl(this.calendar, "#calendar");
      this.calendar.Location = new System.Drawing.Point(0, 184);
      this.calendar.Name = "calendar";
      this.calendar.Opaque = true;
      this.calendar.SelectedDate = new System.DateTime(0);
      this.calendar.Size = new System.Drawing.Size(189, 141);
      this.calendar.StartMonth = new System.DateTime(2004, 10, 1, 0, 0, 0, 0);
      this.calendar.TabIndex = 1;
      this.hints.SetHint(this.calendar, "Click to select a day, or click and drag to select multiple days");
      // DateClickQuery decides which days may be clicked; DateSelectionChanged drives the button
      // matching.
      this.calendar.DateClickQuery += new Selrefen.Controls.DateQueryEventHandler(this.calendar_DateClickQuery);
      this.calendar.DateSelectionChanged += new System.EventHandler(this.calendar_DateSelectionChanged);
      // 
      // pnlDateButtons
      // 
      this.pnlDateButtons.Controls.Add(this.selectAll);
      this.pnlDateButtons.Controls.Add(this.tbLastSixMonths);
      this.pnlDateButtons.Controls.Add(this.tbLastMonth);
      this.pnlDateButtons.Controls.Add(this.tbLastTwoWeeks);
      this.pnlDateButtons.Controls.Add(this.tbThisWeek);
      this.pnlDateButtons.Controls.Add(this.tbToday);
      this.pnlDateButtons.Dock = System.Windows.Forms.DockStyle.Top;
      this.help.SetHelpUrl(this.pnlDateButtons, "#timebuttons");
      this.pnlDateButtons.Location = new System.Drawing.Point(0, 0);
      this.pnlDateButtons.Name = "pnlDateButtons";
      this.pnlDateButtons.Size = new System.Drawing.Size(189, 184);
      this.pnlDateButtons.TabIndex = 0;
      // 
      // selectAll
      // 
      this.selectAll.BackColor = System.Drawing.SystemColors.Control;
      this.selectAll.BaseColor = System.Drawing.Color.Beige;
      this.selectAll.Dock = System.Windows.Forms.DockStyle.Top;
      this.selectAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.selectAll.ImageIndex = 0;
      this.selectAll.Location = new System.Drawing.Point(0, 150);
      this.selectAll.Margin = 8;
      this.selectAll.Name = "selectAll";
      this.selectAll.PushedColor = System.Drawing.Color.CornflowerBlue;
      this.selectAll.Size = new System.Drawing.Size(189, 30);
      this.selectAll.TabIndex = 5;
      this.selectAll.Text = "All Events";
      this.selectAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.selectAll.ToggleButton = true;
      this.hints.SetHint(this.selectAll, "Click to view all events");
      // All six buttons share this handler; the sender tells which preset was clicked.
      this.selectAll.Click += new System.EventHandler(this.dateButtonClick);
      // 
      // tbLastSixMonths
      // 
      this.tbLastSixMonths.BackColor = System.Drawing.SystemColors.Control;
      this.tbLastSixMonths.BaseColor = System.Drawing.Color.Beige;
      this.tbLastSixMonths.Dock = System.Windows.Forms.DockStyle.Top;
      this.tbLastSixMonths.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbLastSixMonths.ImageIndex = 0;
      this.tbLastSixMonths.Location = new System.Drawing.Point(0, 120);
      this.tbLastSixMonths.Margin = 8;
      this.tbLastSixMonths.Name = "tbLastSixMonths";
      this.tbLastSixMonths.PushedColor = System.Drawing.Color.CornflowerBlue;
      this.tbLastSixMonths.Size = new System.Drawing.Size(189, 30);
      this.tbLastSixMonths.TabIndex = 4;
      this.tbLastSixMonths.Text = "Past Six Months";
      this.tbLastSixMonths.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbLastSixMonths.ToggleButton = true;
      this.hints.SetHint(this.tbLastSixMonths, "Click to view events from the past six months");
      this.tbLastSixMonths.Click += new System.EventHandler(this.dateButtonClick);
      // 
      // tbLastMonth
      // 
      this.tbLastMonth.BackColor = System.Drawing.SystemColors.Control;
      this.tbLastMonth.BaseColor = System.Drawing.Color.Beige;
      this.tbLastMonth.Dock = System.Windows.Forms.DockStyle.Top;
      this.tbLastMonth.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbLastMonth.ImageIndex = 0;
      this.tbLastMonth.Location = new System.Drawing.Point(0, 90);
      this.tbLastMonth.Margin = 8;
      this.tbLastMonth.Name = "tbLastMonth";
      this.tbLastMonth.PushedColor = System.Drawing.Color.CornflowerBlue;
      this.tbLastMonth.Size = new System.Drawing.Size(189, 30);
      this.tbLastMonth.TabIndex = 3;
      this.tbLastMonth.Text = "Past Month";
      this.tbLastMonth.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbLastMonth.ToggleButton = true;
      this.hints.SetHint(this.tbLastMonth, "Click to view events from the past month");
      this.tbLastMonth.Click += new System.EventHandler(this.dateButtonClick);
      // 
      // tbLastTwoWeeks
      // 
      this.tbLastTwoWeeks.BackColor = System.Drawing.SystemColors.Control;
      this.tbLastTwoWeeks.BaseColor = System.Drawing.Color.Beige;
      this.tbLastTwoWeeks.Dock = System.Windows.Forms.DockStyle.Top;
      this.tbLastTwoWeeks.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbLastTwoWeeks.ImageIndex = 0;
      this.tbLastTwoWeeks.Location = new System.Drawing.Point(0, 60);
      this.tbLastTwoWeeks.Margin = 8;
      this.tbLastTwoWeeks.Name = "tbLastTwoWeeks";
      this.tbLastTwoWeeks.PushedColor = System.Drawing.Color.CornflowerBlue;
      this.tbLastTwoWeeks.Size = new System.Drawing.Size(189, 30);
      this.tbLastTwoWeeks.TabIndex = 2;
      this.tbLastTwoWeeks.Text = "Past Two Weeks";
      this.tbLastTwoWeeks.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbLastTwoWeeks.ToggleButton = true;
      this.hints.SetHint(this.tbLastTwoWeeks, "Click to view events from the past two weeks");
      this.tbLastTwoWeeks.Click += new System.EventHandler(this.dateButtonClick);
      // 
      // tbThisWeek
      // 
      this.tbThisWeek.BackColor = System.Drawing.SystemColors.Control;
      this.tbThisWeek.BaseColor = System.Drawing.Color.Beige;
      this.tbThisWeek.Dock = System.Windows.Forms.DockStyle.Top;
      this.tbThisWeek.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbThisWeek.ImageIndex = 0;
      this.tbThisWeek.Location = new System.Drawing.Point(0, 30);
      this.tbThisWeek.Margin = 8;
      this.tbThisWeek.Name = "tbThisWeek";
      this.tbThisWeek.PushedColor = System.Drawing.Color.CornflowerBlue;
      this.tbThisWeek.Size = new System.Drawing.Size(189, 30);
      this.tbThisWeek.TabIndex = 1;
      this.tbThisWeek.Text = "This Week";
      this.tbThisWeek.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbThisWeek.ToggleButton = true;
      this.hints.SetHint(this.tbThisWeek, "Click to view events during the past week");
      this.tbThisWeek.Click += new System.EventHandler(this.dateButtonClick);
      // 
      // tbToday
      // 
      this.tbToday.BackColor = System.Drawing.SystemColors.Control;
      this.tbToday.BaseColor = System.Drawing.Color.Beige;
      this.tbToday.Dock = System.Windows.Forms.DockStyle.Top;
      this.tbToday.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbToday.ImageIndex = 0;
      this.tbToday.Location = new System.Drawing.Point(0, 0);
      this.tbToday.Margin = 8;
      this.tbToday.Name = "tbToday";
      // The only button pushed at start, matching the constructor's selection of today.
      this.tbToday.Pushed = true;
      this.tbToday.PushedColor = System.Drawing.Color.CornflowerBlue;
      this.tbToday.Size = new System.Drawing.Size(189, 30);
      this.tbToday.TabIndex = 0;
      this.tbToday.Text = "Today";
      this.tbToday.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.tbToday.ToggleButton = true;
      this.hints.SetHint(this.tbToday, "Click to view events from today");
      this.tbToday.Click += new System.EventHandler(this.dateButtonClick);
      // 
      // refreshDates
      // 
      this.refreshDates.Tick += new System.EventHandler(this.refreshDates_Tick);
      // 
      // DateRangeSelector
      // 
      this.Controls.Add(this.calendar);
      // Added after the calendar so it docks above it; the calendar's Location of 184 equals the
      // panel's height.
      this.Controls.Add(this.pnlDateButtons);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.help.SetHelpUrl(this, "timefilters.html");
      this.Name = "DateRangeSelector";
      this.Size = new System.Drawing.Size(189, 335);
      this.pnlDateButtons.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion

    /// <summary>
    /// Raised after the preset buttons have been updated for the new calendar selection.
    /// </summary>
    public event System.EventHandler DateSelectionChanged;
    /// <summary>Raises the <see cref="DateSelectionChanged"/> event.</summary>
    protected void OnDateSelectionChanged(object sender, EventArgs e)
    {
      // Passes this, not the given sender, so handlers always see the selector as the source.
      if (DateSelectionChanged != null)
        DateSelectionChanged(this, e);
    }

    /// <summary>Gets the selected first date.</summary>
    public DateTime FirstSelectedDate
    {
      // Read straight from the calendar each time; no copy of the range is kept here.
      get { return calendar.FirstSelectedDate; }
    }

    /// <summary>Gets the selected last date.</summary>
    public DateTime LastSelectedDate
    {
      get { return calendar.LastSelectedDate; }
    }

    /// <summary>Selects a range of dates.</summary>
    public void SelectDates(DateTime first, DateTime last)
    {
      // Only sets the calendar; button states change through the calendar's selection event, not
      // here.
      calendar.SelectDates(first, last);
    }

    /// <summary>
    /// Works out the range for a preset, with last set to today in every branch; both
    /// calendar_DateSelectionChanged and dateButtonClick depend on it giving the same answer for
    /// the same button on the same day.
    /// </summary>
    private void GetDates(GelButton dateButton, out DateTime first, out DateTime last)
    {
      first = DateTime.Today;
      if (dateButton == tbToday)
        last = first;
      else if (dateButton == tbThisWeek)
      {
        last = first;
        // Six days back, so with today as 15 March the range runs from 9 March to 15 March.
        first = first.AddDays(-6);

      }
      else if (dateButton == tbLastTwoWeeks)
      {
        last = first;
        // Thirteen days back: for 15 March this gives 2 March to 15 March.
        first = last.AddDays(-13);
      }
      else if (dateButton == tbLastMonth)
      {
        last = first;
        // One month back plus one day: for 15 March, AddMonths gives 15 February and the range
        // starts on 16 February.
        first = first.AddMonths(-1).AddDays(1);
      }
      else if (dateButton == tbLastSixMonths)
      {
        last = first;
        // For 15 March, six months back is 15 September and the range starts on 16 September.
        first = last.AddMonths(-6).AddDays(1);
      }
      else if (dateButton == selectAll)
      {
        // From the earliest DateTime up to today, covering every stored event date.
        first = DateTime.MinValue;
        last  = DateTime.Today;
      }
      else
      {
        last = first;
        // Any other button gets the same range as selectAll.
        first = DateTime.MinValue;
      }
    }

    private void dateButtonClick(object sender, EventArgs e)
    {
      // Pushes only the clicked button at once, without waiting for the calendar to report back.
      foreach (GelButton dateButton in pnlDateButtons.Controls)
        dateButton.Pushed = dateButton == sender;
      DateTime first, last;
      // The cast holds because only GelButtons are wired to this handler.
      GetDates((GelButton) sender, out first, out last);
      calendar.SelectDates(first, last);
    }

    private void calendar_DateSelectionChanged(object sender, EventArgs e)
    {
      DateTime first, last;
      foreach (GelButton dateButton in pnlDateButtons.Controls)
      {
        GetDates(dateButton, out first, out last);
        // A button stays pushed only when its range matches the selection exactly; a dragged range
        // equal to no preset leaves every button unpushed.
        dateButton.Pushed = (calendar.FirstSelectedDate == first) && (calendar.LastSelectedDate == last);
      }
      // Raised after the buttons are updated, so handlers see matching button states.
      OnDateSelectionChanged(this, e);
    }

    /// <summary>Handle an event deletion by redrawing the calendar.</summary>
    public void EventsDeleted()
    {
      // Forces the calendar to repaint after events are removed.
      calendar.Invalidate();
    }

    /// <summary>Handle an event insertion by redrawing the calendar.</summary>
    public void EventInserted()
    {
      // Forces the calendar to repaint after an event is added.
      calendar.Invalidate();
    }

    /// <summary>Determines whether there are any events occurring on the specified date.</summary>
    private bool EventsOnDate(DateTime date)
    {
      // Uses the active DataManager when one exists, and otherwise falls back to the static
      // start-time index keyed by date only.
      if (DataManager.Active != null)
        return DataManager.Active.EventsExistForDay(date);
      return CameraEvent.EventStartIndex.Lookup(date.Date).Count > 0;
    }

    /// <summary>Respond to a dynamic click highlighting request.</summary>
    private void calendar_DateClickQuery(object sender, DateQueryEventArgs e)
    {
      // In design mode no day is clickable, and EventsOnDate is never called there.
      e.Clickable = !DesignMode && EventsOnDate(e.Date);
    }

    private void refreshDates_Tick(object sender, EventArgs e)
    {
      // Reruns the matching against the new Today; the calendar keeps the old selection, so a
      // pushed Today button becomes unpushed after midnight.
      calendar_DateSelectionChanged(sender, e);
      // After the first tick at midnight the timer fires every 86,400,000 ms, which is 24 hours.
      refreshDates.Interval = 1000 * 60 * 60 * 24;  // once per day
    }
	}
}
