using System;
using System.Windows.Forms;

using Selrefen.Controls;

namespace Selrefen.Controls
{
	/// <summary>
	/// Represents a selection of a time block on a schedule grid
	/// </summary>
	public class ScheduleGridElement
	{
        private DayOfWeek _Day;
        private TimeSpan _StartTime;
        private TimeSpan _EndTime;

        internal ScheduleGridElement(DayOfWeek day, TimeSpan start, TimeSpan end)
        {
            _Day = day;
            _StartTime = start;
            _EndTime = end;
        }

        /// <summary>
        /// Gets the time block day.
        /// </summary>
        public DayOfWeek Day
        {
            get
            {
                return _Day;
            }
        }

        /// <summary>
        /// Gets the time block start time.
        /// </summary>
        public TimeSpan StartTime
        {
            get
            {
                return _StartTime;
            }
        }

        /// <summary>
        /// Gets the time block end time.
        /// </summary>
        public TimeSpan EndTime
        {
            get
            {
                return _EndTime;
            }
        }
	}
}
