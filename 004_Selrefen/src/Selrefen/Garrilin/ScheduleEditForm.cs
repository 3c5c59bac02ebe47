/*
 * A modal dialog that edits the weekly time ranges of either a UserNotificationSchedule or a
 * MonitorSchedule through a WeekScheduleView grid. Each public static entry point goes through a
 * Show...Dialog helper. The helper builds the form, copies the schedule's elements into the grid,
 * shows the dialog, and on OK replaces the schedule's elements with the grid's contents. The
 * Create variants pass a null schedule, so the grid starts as built and a new schedule is made
 * only after OK. On Cancel nothing is created or changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Controls;
using Selrefen.Common;

namespace Selrefen.Garrilin 
{
    [Author(Authors.Eric), CreationDate("12/10/2004")]
    public class ScheduleEditForm : FormBase 
    {
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
        private Selrefen.Controls.HelpManager help;
        private Selrefen.Controls.WeekScheduleView schedule;
        private System.ComponentModel.IContainer components;
        private object _State;

        public ScheduleEditForm()
        {
            this.InitializeComponent();
            // Sizes the form to fit the grid plus a scrollbar, padding and both frame borders, at
            // least 400 wide and never wider than the screen's working area. For example, a
            // desired width of 860 with a 17-pixel scrollbar and 4-pixel frame gives 860+17+16+8 =
            // 901. Setting Width raises Resize, which recentres the buttons.
            this.Width = Math.Min(Screen.PrimaryScreen.WorkingArea.Width, 
                Math.Max(400, this.schedule.DesiredSize.Width + SystemInformation.VerticalScrollBarWidth + 16 + SystemInformation.FrameBorderSize.Width * 2));
        }

        protected override void Dispose( bool disposing ) 
        {
            if( disposing ) 
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.schedule = new Selrefen.Controls.WeekScheduleView();
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.SuspendLayout();
            // 
            // ok
            // 
            this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ok.Location = new System.Drawing.Point(366, 509);
            this.ok.Name = "ok";
            this.ok.TabIndex = 1;
            this.ok.Text = "OK";
            // 
            // cancel
            // 
            this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancel.Location = new System.Drawing.Point(448, 509);
            this.cancel.Name = "cancel";
            this.cancel.TabIndex = 2;
            this.cancel.Text = "Cancel";
            // 
            // schedule
            // 
            this.schedule.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.schedule.Location = new System.Drawing.Point(8, 0);
            this.schedule.Name = "schedule";
            this.schedule.Size = new System.Drawing.Size(872, 501);
            this.schedule.TabIndex = 0;
            // 
            // ScheduleEditForm
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(888, 540);
            this.ControlBox = false;
            this.Controls.Add(this.schedule);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.ok);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this, "editschedule.html");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScheduleEditForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Schedule";
            this.Resize += new System.EventHandler(this.ScheduleEditForm_Resize);
            this.ResumeLayout(false);
        }

        public static DialogResult CreateNotifySchedule(Selrefen.ObjectData.UserAccount account, Selrefen.ObjectData.CameraInformation camera, out Selrefen.ObjectData.UserNotificationSchedule schedule) 
        {
            // The out value stays null unless the user presses OK, in which case it holds the
            // newly added schedule.
            schedule = null;
            return ShowNotifyDialog(ref schedule, account, camera);
        }

        public static DialogResult ShowDialog(Selrefen.ObjectData.UserNotificationSchedule schedule)
        {
            // The parameter is copied into a local so it can be passed by ref. The schedule object
            // is edited in place, so the caller sees the changes.
            Selrefen.ObjectData.UserNotificationSchedule realSchedule = schedule;
            return ShowNotifyDialog(ref realSchedule, realSchedule.Account, realSchedule.Camera);
        }

        private static DialogResult ShowNotifyDialog (ref Selrefen.ObjectData.UserNotificationSchedule schedule, Selrefen.ObjectData.UserAccount account, Selrefen.ObjectData.CameraInformation camera) 
        {
            using (ScheduleEditForm form = new ScheduleEditForm()) 
            {
                // A null schedule skips LoadSchedule, so a new schedule starts from the grid as
                // constructed.
                form._State = schedule;
                form.LoadSchedule(schedule);
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK) 
                {
                    if (schedule == null) 
                    {
                        // The new schedule is added to the account only after OK, so cancelling
                        // never leaves an empty schedule in the account.
                        schedule = account.Schedules.Add(camera);
                    }
                    form.SaveSchedule(schedule);
                }
                return result;
            }
        }

        private void LoadSchedule (Selrefen.ObjectData.UserNotificationSchedule notifySchedule)
        {
            if (notifySchedule == null) 
            {
                return;
            }
            // The grid is cleared before the stored ranges are added, so they do not pile on top
            // of existing entries.
            this.schedule.Grid.ClearTimes();
            foreach (Selrefen.ObjectData.ScheduleElement element in notifySchedule.Elements) 
            {
                this.schedule.Grid.AddTime(element.Day, element.StartTime, element.EndTime);
            }
        }

        private void SaveSchedule (Selrefen.ObjectData.UserNotificationSchedule notifySchedule) 
        {
            // The elements are replaced wholesale from the grid, so ranges removed in the grid are
            // also removed from the schedule.
            notifySchedule.Elements.Clear();
            foreach (ScheduleGridElement element in this.schedule.Grid) 
            {
                notifySchedule.Elements.Add(element.Day, element.StartTime, element.EndTime);
            }
        }

        public static DialogResult CreateMonitorSchedule (out Selrefen.ObjectData.MonitorSchedule schedule) 
        {
            schedule = null;
            return ShowMonitorDialog(ref schedule);
        }

        public static DialogResult ShowDialog(Selrefen.ObjectData.MonitorSchedule schedule)
        {
            Selrefen.ObjectData.MonitorSchedule realSchedule = schedule;
            return ShowMonitorDialog(ref realSchedule);
        }

        private static DialogResult ShowMonitorDialog (ref Selrefen.ObjectData.MonitorSchedule schedule) 
        {
            using (ScheduleEditForm form = new ScheduleEditForm()) 
            {
                form._State = schedule;
                form.LoadSchedule(schedule);
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK) 
                {
                    if (schedule == null) 
                    {
                        // Mirrors the notification path, except a new monitor schedule is made by
                        // MonitorSchedule.New rather than added to an account.
                        schedule = Selrefen.ObjectData.MonitorSchedule.New();
                    }
                    form.SaveSchedule(schedule);
                }
                return result;
            }
        }

        private void LoadSchedule (Selrefen.ObjectData.MonitorSchedule monitorSchedule)
        {
            if (monitorSchedule == null) 
            {
                return;
            }
            // Same load as the notification overload: clear the grid, then add one grid range per
            // stored element.
            this.schedule.Grid.ClearTimes();
            foreach (Selrefen.ObjectData.ScheduleElement element in monitorSchedule.Elements) 
            {
                this.schedule.Grid.AddTime(element.Day, element.StartTime, element.EndTime);
            }
        }

        private void SaveSchedule (Selrefen.ObjectData.MonitorSchedule monitorSchedule) 
        {
            // Same replace-all save as the notification overload.
            monitorSchedule.Elements.Clear();
            foreach (ScheduleGridElement element in this.schedule.Grid) 
            {
                monitorSchedule.Elements.Add(element.Day, element.StartTime, element.EndTime);
            }
        }

        [field: NonSerialized]
        public event TextChangingEventHandler ValidateName;

        protected virtual void OnValidateName(TextChangingEventArgs e) 
        {
            if (this.ValidateName != null) 
            {
                this.ValidateName(this, e);
            }
        }

        private void ScheduleEditForm_Resize(object sender, EventArgs e) 
        {
            // Centres the pair: OK ends 4 pixels left of the middle, and Cancel starts 8 pixels
            // after OK. For example, with width 888 and 75-wide buttons, OK goes to 444-75-4 = 365
            // and Cancel to 365+75+8 = 448.
            this.ok.Left = (this.ClientSize.Width / 2) - this.ok.Width - 4;
            this.cancel.Left = this.ok.Right + 8;
        }
    }
}
