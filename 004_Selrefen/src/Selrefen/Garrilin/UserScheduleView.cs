/*
 * A row control that mirrors one user notification schedule: the thumbnail holds the schedule, and
 * the Schedule property copies its email, cell and remote flags into three toggle buttons.
 * Clicking a button writes its pushed state back into the schedule and raises a matching event,
 * and the Details links edit custom subject and body text. Clicking the thumbnail opens
 * ScheduleEditForm on the same schedule object. The delete button only raises CloseClick, so the
 * owner decides what removal means.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.ObjectData;
using Selrefen.Controls;
using Selrefen.Images;

namespace Selrefen.Garrilin 
{
    [Author(Authors.Eric), CreationDate("12/10/2005")]
    public class UserScheduleView : UserControl 
    {
        private GelButton remote;
        private GelButton cell;
        private GelButton email;
        /// <summary>
        /// The thumbnail is the only place the schedule is stored; the Schedule property and every
        /// handler read it from here.
        /// </summary>
        private UserScheduleThumb thumb;
        private Selrefen.Controls.HelpManager help;
        private Selrefen.Controls.CloseButton delete;
        private System.Windows.Forms.Panel panel1;
        private Selrefen.Controls.HintManager hints;
        private System.Windows.Forms.LinkLabel emailDetails;
        private System.Windows.Forms.LinkLabel cellDetails;
        private System.ComponentModel.IContainer components;

        public UserScheduleView()
        {
            // Images are assigned only after InitializeComponent, because the buttons do not exist
            // before it runs.
            this.InitializeComponent();

            this.email.Image = (Image)ImageManager.LoadImage("Env16");
            this.remote.Image = ImageManager.LoadImage("Rem");
            this.cell.Image = ImageManager.LoadImage("Cell");

            // Runs last so the color scheme is applied once all child controls have been added.
            Startup.StartupMain.Colors.Apply(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.remote = new Selrefen.Controls.GelButton();
            this.cell = new Selrefen.Controls.GelButton();
            this.email = new Selrefen.Controls.GelButton();
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.thumb = new Selrefen.Garrilin.UserScheduleThumb();
            this.delete = new Selrefen.Controls.CloseButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.hints = new Selrefen.Controls.HintManager(this.components);
            this.emailDetails = new System.Windows.Forms.LinkLabel();
            this.cellDetails = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // remote
            // 
            this.remote.BaseColor = System.Drawing.Color.Beige;
            this.help.SetHelpUrl(this.remote, "#notifyaction");
            this.hints.SetHint(this.remote, "Click to enable Garrilin Remote access.");
            this.remote.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.remote.ImageIndex = 4;
            this.remote.Location = new System.Drawing.Point(117, 15);
            this.remote.Margin = 4;
            this.remote.Name = "remote";
            this.remote.PushedColor = System.Drawing.Color.CornflowerBlue;
            this.remote.Size = new System.Drawing.Size(75, 24);
            this.remote.TabIndex = 1;
            this.remote.Text = "Remote";
            this.remote.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.remote.ToggleButton = true;
            this.remote.Click += new System.EventHandler(this.remote_Click);
            // 
            // cell
            // 
            this.cell.BaseColor = System.Drawing.Color.Beige;
            this.help.SetHelpUrl(this.cell, "#notifyaction");
            this.hints.SetHint(this.cell, "Click to enable cell notifications.");
            this.cell.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cell.Location = new System.Drawing.Point(275, 15);
            this.cell.Margin = 4;
            this.cell.Name = "cell";
            this.cell.PushedColor = System.Drawing.Color.CornflowerBlue;
            this.cell.Size = new System.Drawing.Size(75, 24);
            this.cell.TabIndex = 3;
            this.cell.Text = "Cell";
            this.cell.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cell.ToggleButton = true;
            this.cell.Click += new System.EventHandler(this.cell_Click);
            // 
            // email
            // 
            this.email.BaseColor = System.Drawing.Color.Beige;
            this.help.SetHelpUrl(this.email, "#notifyaction");
            this.hints.SetHint(this.email, "Click to enable email notifications.");
            this.email.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.email.Location = new System.Drawing.Point(196, 15);
            this.email.Margin = 4;
            this.email.Name = "email";
            this.email.PushedColor = System.Drawing.Color.CornflowerBlue;
            this.email.Size = new System.Drawing.Size(75, 24);
            this.email.TabIndex = 2;
            this.email.Text = "Email";
            this.email.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.email.ToggleButton = true;
            this.email.Click += new System.EventHandler(this.email_Click);
            // 
            // thumb
            // 
            this.thumb.BackColor = System.Drawing.Color.CornflowerBlue;
            this.thumb.Cursor = System.Windows.Forms.Cursors.Hand;
            this.thumb.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this.thumb, "#editnschedule");
            this.hints.SetHint(this.thumb, "Click to edit this schedule.");
            this.thumb.Location = new System.Drawing.Point(4, 4);
            this.thumb.Name = "thumb";
            this.thumb.Schedule = null;
            this.thumb.Size = new System.Drawing.Size(106, 50);
            this.thumb.TabIndex = 0;
            this.thumb.Click += new System.EventHandler(this.thumb_Click);
            // 
            // delete
            // 
            this.delete.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.help.SetHelpUrl(this.delete, "#deletenschedule");
            this.hints.SetHint(this.delete, "Click to delete this schedule.");
            this.delete.Location = new System.Drawing.Point(508, 4);
            this.delete.Name = "delete";
            this.delete.Size = new System.Drawing.Size(16, 16);
            this.delete.TabIndex = 4;
            this.delete.Click += new System.EventHandler(this.delete_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.CornflowerBlue;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 58);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(528, 1);
            this.panel1.TabIndex = 5;
            // 
            // emailDetails
            // 
            this.emailDetails.AutoSize = true;
            this.help.SetHelpUrl(this.emailDetails, "#messagedetail");
            this.emailDetails.Location = new System.Drawing.Point(208, 41);
            this.emailDetails.Name = "emailDetails";
            this.emailDetails.Size = new System.Drawing.Size(48, 17);
            this.emailDetails.TabIndex = 6;
            this.emailDetails.TabStop = true;
            this.emailDetails.Text = "Details...";
            this.emailDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.emailDetails_LinkClicked);
            // 
            // cellDetails
            // 
            this.cellDetails.AutoSize = true;
            this.help.SetHelpUrl(this.cellDetails, "#messagedetail");
            this.cellDetails.Location = new System.Drawing.Point(288, 41);
            this.cellDetails.Name = "cellDetails";
            this.cellDetails.Size = new System.Drawing.Size(48, 17);
            this.cellDetails.TabIndex = 7;
            this.cellDetails.TabStop = true;
            this.cellDetails.Text = "Details...";
            this.cellDetails.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.cellDetails_LinkClicked);
            // 
            // UserScheduleView
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.cellDetails);
            this.Controls.Add(this.emailDetails);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.delete);
            this.Controls.Add(this.thumb);
            this.Controls.Add(this.remote);
            this.Controls.Add(this.cell);
            this.Controls.Add(this.email);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this, "nschedules.html");
            this.Name = "UserScheduleView";
            this.Size = new System.Drawing.Size(528, 59);
            this.ResumeLayout(false);

        }

        protected override void OnParentBackColorChanged(EventArgs e) 
        {
            // The panel1 check skips the update if the child controls have not been created yet.
            // The separator line and thumbnail take the parent's color so they blend into whatever
            // container hosts the row.
            if (this.Parent != null && this.panel1 != null) 
            {
                this.panel1.BackColor = this.Parent.BackColor;
                this.thumb.BackColor = this.Parent.BackColor;
            }
            base.OnParentBackColorChanged (e);
        }

        protected override void OnParentChanged(EventArgs e) 
        {
            // Repeats the color copy when the row is moved to another parent, so the colors follow
            // the new parent as well as later changes to its color.
            if (this.Parent != null && this.panel1 != null) 
            {
                this.panel1.BackColor = this.Parent.BackColor;
                this.thumb.BackColor = this.Parent.BackColor;
            }
            base.OnParentChanged (e);
        }

        [field: NonSerialized]
        public event EventHandler ScheduleChanged;

        private void thumb_Click(object sender, EventArgs e) 
        {
            // With no schedule bound there is nothing to edit. The dialog then changes the bound
            // schedule object in place, so no value has to be reassigned here.
            if (this.thumb.Schedule == null) 
            {
                return;
            }
            if (ScheduleEditForm.ShowDialog(this.thumb.Schedule) != DialogResult.OK) 
            {
                return;
            }
            // Repaints and notifies only on OK. A cancelled dialog leaves the schedule untouched,
            // so no event is raised.
            this.thumb.Invalidate();

            if (ScheduleChanged != null) 
            {
                ScheduleChanged(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler EmailEnabledChanged;

        private void email_Click(object sender, EventArgs e) 
        {
            if (this.thumb.Schedule == null) 
            {
                return;
            }
            // Copies the button's pushed state into the schedule. The Details link is shown only
            // while email alerts are on, because custom text only matters then.
            this.thumb.Schedule.EmailEnabled = this.email.Pushed;
            this.emailDetails.Visible = this.email.Pushed;
            if (this.EmailEnabledChanged != null) 
            {
                this.EmailEnabledChanged(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler CellEnabledChanged;

        private void cell_Click(object sender, EventArgs e) 
        {
            if (this.thumb.Schedule == null) 
            {
                return;
            }
            this.thumb.Schedule.CellEnabled = this.cell.Pushed;
            this.cellDetails.Visible = this.cell.Pushed;
            if (this.CellEnabledChanged != null) 
            {
                this.CellEnabledChanged(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler RemoteEnabledChanged;

        private void remote_Click(object sender, EventArgs e) 
        {
            if (this.thumb.Schedule == null) 
            {
                return;
            }
            // Remote access has no custom text, so unlike email and cell there is no Details link
            // to show or hide.
            this.thumb.Schedule.RemoteEnabled = this.remote.Pushed;
            if (this.RemoteEnabledChanged != null) 
            {
                this.RemoteEnabledChanged(this, EventArgs.Empty);
            }
        }

        private void delete_Click(object sender, EventArgs e) 
        {
            // Raises CloseClick only. The schedule is not removed here; the subscriber must do it.
            this.OnCloseClick();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UserNotificationSchedule Schedule
        {
            get
            {
                return this.thumb.Schedule; 
            }
            set
            {
                // A null value disables every button and link and unpushes all three buttons. For
                // example, binding a schedule with EmailEnabled true and CellEnabled false pushes
                // email, shows its link and hides the cell link.
                this.thumb.Schedule = value;
                bool val = (value != null);
                this.email.Enabled = val;
                this.cell.Enabled = val;
                this.remote.Enabled = val;
                this.cellDetails.Enabled = val;
                this.emailDetails.Enabled = val;
                if (value != null) 
                {
                    this.email.Pushed = value.EmailEnabled;
                    this.cell.Pushed = value.CellEnabled;
                    this.remote.Pushed = value.RemoteEnabled;
                }
                else 
                {
                    this.email.Pushed = false;
                    this.cell.Pushed = false;
                    this.remote.Pushed = false;
                }
                // Link visibility is derived from the final pushed states, so it is correct in
                // both the null and non-null branches.
                this.cellDetails.Visible = this.cell.Pushed;
                this.emailDetails.Visible = this.email.Pushed;
            }
        }

        [field: NonSerialized]
        public event EventHandler CloseClick;

        protected virtual void OnCloseClick() 
        {
            if (this.CloseClick != null) 
            {
                this.CloseClick(this, EventArgs.Empty);
            }
        }

        private void emailDetails_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) 
        {
            if (this.thumb.Schedule == null) 
            {
                return;
            }
            // The text is copied into locals that the dialog edits by ref. It is written back only
            // on OK, so Cancel keeps the old subject and body.
            string subject = this.thumb.Schedule.CustomEmailSubject;
            string body = this.thumb.Schedule.CustomEmailBody;
            if (CustomEmailText.ShowDialog("Email", ref subject, ref body) != DialogResult.OK) 
            {
                return;
            }
            this.thumb.Schedule.CustomEmailSubject = subject;
            this.thumb.Schedule.CustomEmailBody = body;
        }

        private void cellDetails_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) 
        {
            if (this.thumb.Schedule == null) 
            {
                return;
            }
            // Same flow as the email link, using the cell fields and the "Cell" caption.
            string subject = this.thumb.Schedule.CustomCellSubject;
            string body = this.thumb.Schedule.CustomCellBody;
            if (CustomEmailText.ShowDialog("Cell", ref subject, ref body) != DialogResult.OK) 
            {
                return;
            }
            this.thumb.Schedule.CustomCellSubject = subject;
            this.thumb.Schedule.CustomCellBody = body;
        }
    }
}
