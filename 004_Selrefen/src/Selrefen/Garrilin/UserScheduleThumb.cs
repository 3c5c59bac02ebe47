using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Garrilin;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
    /// <summary>
    /// Represents a compact view of a user schedule.
    /// </summary>
    [Author(Selrefen.Common.Authors.DQ)]
    [CreationDate("12/10/2005")]
    public class UserScheduleThumb : ControlBase
    {
        private System.ComponentModel.Container components = null;

        private UserNotificationSchedule _Schedule = null;
        private Color _ScheduleColor = Color.LightGreen;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public UserScheduleThumb()
        {
            InitializeComponent();
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Releases resources used by this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Font = new Font("Tahoma", 8.25f);
            this.Name = "UserScheduleThumb";
            this.Size = new System.Drawing.Size(71, 50);

        }

        /// <summary>
        /// The size a schedule is shown at.
        /// </summary>
        public static Size ImageSize
        {
            get
            {
                return new Size(71, 50);
            }
        }

        /// <summary>
        /// Gets or sets the schedule to display.
        /// </summary>
        public UserNotificationSchedule Schedule
        {
            get
            {
                return _Schedule;
            }
            set
            {
                _Schedule = value;
                Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // nothing really
        }

        /// <summary>
        /// Gets or sets the schedule color.
        /// </summary>
        public Color ScheduleColor
        {
            get
            {
                return _ScheduleColor;
            }
            set
            {
                _ScheduleColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Determines whether the ScheduleColor property should be serialized
        /// </summary>
        protected bool ShouldSerializeScheduleColor()
        {
            return _ScheduleColor != Color.LightGreen;
        }

        /// <summary>
        /// Resets the ScheduleColor property to its default value.
        /// </summary>
        protected void ResetScheduleColor()
        {
            ScheduleColor = Color.LightGreen;
        }


        /// <summary>
        /// Paints a schedule onto a graphics surface.
        /// </summary>
        public static void PaintSchedule(Graphics g, ScheduleElementCollection elements, Rectangle area, Color backColor, Color scheduleColor)
        {
            using (Pen p = new Pen(backColor))
            {
                g.DrawRectangle(p, area.Left, area.Top, area.Width - 1, area.Height - 1);
            }

            // Clear the entire region
            g.FillRectangle(Brushes.White, area.Left + 1, area.Top + 1, area.Width - 2, area.Height - 2);

            if (elements == null)
            {
                // No data.. return
                return;
            }

            // Fill the block for each schedule element.
            
            float sliceWidth = (area.Width - 1) / 7f;
            float sliceHeight = (area.Height - 2) / 24f;

            using (Brush bScheduleColor = new SolidBrush(scheduleColor))
            {
                foreach (ScheduleElement element in elements)
                {
                    RectangleF rect = new RectangleF(
                        area.Left + 1 + sliceWidth * (int) element.Day,
                        area.Top + 1 + (float)(sliceHeight * element.StartTime.TotalHours),
                        sliceWidth - 1, 1);
                    rect.Height = Math.Max(1 + (float)(sliceHeight * element.EndTime.TotalHours) - (rect.Top - area.Top), 1);

                    g.FillRectangle(bScheduleColor, rect.X, rect.Y, rect.Width, rect.Height);
                }
            }

            // Paint alternating hourly blocks with a light gray tint.

            float altBlockHeight = sliceHeight / 2f;
            float altBlockTop = area.Top + altBlockHeight;

            using (SolidBrush b = new SolidBrush(Color.FromArgb(10, Color.Black)))
            {
                for (int k = 0; k < 24; k++)
                {
                    g.FillRectangle(b, area.Left + 1, altBlockTop, area.Width - 2, altBlockHeight);
                    altBlockTop += sliceHeight;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            PaintSchedule(e.Graphics, _Schedule == null ? null : _Schedule.Elements, ClientRectangle, BackColor, _ScheduleColor);
        }

        /// <summary>
        /// Applies color settings from a ColorSetings class.
        /// </summary>
        public override void ApplyColorSettings(ColorSettings c)
        {
            ScheduleColor = c.AccentColor;
        }
    }
}
