/*
 * A wizard page for choosing whether and how the camera is monitored on a schedule. The user
 * either picks "no schedule" or selects a MonitorSchedule from an owner-drawn combo, which lists
 * every cached schedule in sorted order as a thumbnail. OnPageLoad copies state.Camera.Schedule
 * into the controls, and OnPageHide writes the choice back. New, Edit and Delete go through
 * ScheduleEditForm or schedule.Delete and then rebuild the list. The _Updating flag stops the
 * combo and radio handlers from triggering each other.
 */
namespace SetupPages {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections;
	using System.Threading;

	using System.Drawing.Imaging;

	using Selrefen.Common;
	using Selrefen.Objects;
	using Selrefen.ObjectData;
	using Selrefen.Garrilin;
	using static Selrefen.Garrilin.Startup;
	using Selrefen.Controls;
	using Selrefen.Controls.Wizards;
	using Selrefen.Images;
	using Selrefen.Sounds;

	[ Author( Authors.Seldaren )]
	[ CreationDate( "10/29/2004" )]
	public class MonitorSchedulePage : Page {
		private System.Windows.Forms.ComboBox scheduleNames;
		private System.Windows.Forms.RadioButton noSchedule;
		private System.Windows.Forms.RadioButton existingSchedule;
		private System.Windows.Forms.Button newSchedule;
		private System.Windows.Forms.Button editSchedule;
		private System.Windows.Forms.Button deleteSchedule;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set while a handler changes the other control, so that control's own handler returns at
		/// once.
		/// </summary>
		private bool _Updating;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.scheduleNames = new System.Windows.Forms.ComboBox();
			this.noSchedule = new System.Windows.Forms.RadioButton();
			this.existingSchedule = new System.Windows.Forms.RadioButton();
			this.newSchedule = new System.Windows.Forms.Button();
			this.editSchedule = new System.Windows.Forms.Button();
			this.deleteSchedule = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// scheduleNames
			// 
			this.scheduleNames.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.scheduleNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.scheduleNames.Enabled = false;
			this.scheduleNames.ItemHeight = 54;
			this.scheduleNames.Location = new System.Drawing.Point(23, 55);
			this.scheduleNames.MaxDropDownItems = 5;
			this.scheduleNames.Name = "scheduleNames";
			this.scheduleNames.Size = new System.Drawing.Size(133, 60);
			this.scheduleNames.TabIndex = 2;
			this.scheduleNames.SelectedIndexChanged += new System.EventHandler(this.scheduleNames_SelectedIndexChanged);
			this.scheduleNames.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.scheduleNames_DrawItem);
			// 
			// noSchedule
			// 
			this.noSchedule.Checked = true;
			this.noSchedule.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.noSchedule.Location = new System.Drawing.Point(8, 8);
			this.noSchedule.Name = "noSchedule";
			this.noSchedule.Size = new System.Drawing.Size(360, 19);
			this.noSchedule.TabIndex = 0;
			this.noSchedule.TabStop = true;
			this.noSchedule.Text = "&Leave this for now. I\'ll turn camera monitoring on and off as needed.";
			this.noSchedule.CheckedChanged += new System.EventHandler(this.noSchedule_CheckedChanged);
			// 
			// existingSchedule
			// 
			this.existingSchedule.Enabled = false;
			this.existingSchedule.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.existingSchedule.Location = new System.Drawing.Point(8, 34);
			this.existingSchedule.Name = "existingSchedule";
			this.existingSchedule.Size = new System.Drawing.Size(239, 19);
			this.existingSchedule.TabIndex = 1;
			this.existingSchedule.Text = "&Monitor this camera using this schedule:";
			// 
			// newSchedule
			// 
			this.newSchedule.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.newSchedule, "#addingschedule");
			this.newSchedule.Location = new System.Drawing.Point(23, 123);
			this.newSchedule.Name = "newSchedule";
			this.newSchedule.TabIndex = 3;
			this.newSchedule.Text = "&New...";
			this.newSchedule.Click += new System.EventHandler(this.newSchedule_Click);
			// 
			// editSchedule
			// 
			this.editSchedule.Enabled = false;
			this.editSchedule.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.editSchedule, "#addingschedule");
			this.editSchedule.Location = new System.Drawing.Point(105, 123);
			this.editSchedule.Name = "editSchedule";
			this.editSchedule.TabIndex = 4;
			this.editSchedule.Text = "&Edit...";
			this.editSchedule.Click += new System.EventHandler(this.editSchedule_Click);
			// 
			// deleteSchedule
			// 
			this.deleteSchedule.Enabled = false;
			this.deleteSchedule.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.deleteSchedule, "#deletingschedule");
			this.deleteSchedule.Location = new System.Drawing.Point(187, 123);
			this.deleteSchedule.Name = "deleteSchedule";
			this.deleteSchedule.TabIndex = 5;
			this.deleteSchedule.Text = "&Delete";
			this.deleteSchedule.Click += new System.EventHandler(this.deleteSchedule_Click);
			// 
			// MonitorSchedulePage
			// 
			this.Controls.Add(this.deleteSchedule);
			this.Controls.Add(this.editSchedule);
			this.Controls.Add(this.newSchedule);
			this.Controls.Add(this.scheduleNames);
			this.Controls.Add(this.noSchedule);
			this.Controls.Add(this.existingSchedule);
			this.Description = "Set the schedule during the week that this camera will be monitored.";
			this.help.SetHelpUrl(this, "setupwizard_schedule.html");
			this.Name = "MonitorSchedulePage";
			this.Title = "Monitoring Schedule";
			this.ResumeLayout(false);

		}
		
		public MonitorSchedulePage() {
			InitializeComponent();
			Image = ImageManager.LoadImage( "Camera-48" );
		}
		
		protected override void Dispose( bool disposing ) {
			if ( disposing ) {
				if ( _Buffer != null ) {
					_Buffer.Dispose();
					_Buffer = null;
				}
				if (components != null) {
					components.Dispose();
				}
			}
			
			base.Dispose( disposing );
		}

		/// <summary>
		/// Rebuilds the items from the object cache, sorted, and restores the previous selection by
		/// reference. The radio, combo, Edit and Delete are enabled only when at least one schedule
		/// exists.
		/// </summary>
		private void RefreshScheduleList() {
			object selected = scheduleNames.SelectedItem;
			
			scheduleNames.Items.Clear();
			ArrayList schedules = new ArrayList();
			foreach ( MonitorSchedule schedule in ObjectCache.FindAll(typeof(MonitorSchedule)) ) {
				schedules.Add( schedule );
			}
			schedules.Sort();
			foreach ( object obj in schedules ) {
				scheduleNames.Items.Add( obj );
			}
			scheduleNames.SelectedItem = selected;
			
			bool hasSchedules = scheduleNames.Items.Count > 0;
			existingSchedule.Enabled = scheduleNames.Enabled = editSchedule.Enabled = deleteSchedule.Enabled = hasSchedules;
		}
		
		protected override void OnPageLoad() {
			if ( Wizard == null ) {
				return;
			}
			
			CameraSetupState state = Wizard.State as CameraSetupState;
			if ( state == null ) {
				return;
			}
			
			// The list is filled first so the camera's schedule is present when it is selected.
			RefreshScheduleList();
			
			if ( state.Camera.Schedule != null ) {
				existingSchedule.Checked = true;
				scheduleNames.SelectedItem = state.Camera.Schedule;
			}
			else {
				// Checking noSchedule runs its handler, which clears the combo selection if the
				// check state changed.
				noSchedule.Checked = true;
			}
		}
		
		protected override void OnPageHide() {
			if ( Wizard == null ) {
				return;
			}
			
			CameraSetupState state = Wizard.State as CameraSetupState;
			if ( state == null ) {
				return;
			}
			
			// The radio decides the result. Otherwise the selected item is used, which is null
			// when nothing is selected.
			if ( noSchedule.Checked ) {
				state.Camera.Schedule = null;
				scheduleNames.SelectedItem = null;
			}
			else {
				MonitorSchedule schedule = scheduleNames.SelectedItem as MonitorSchedule;
				state.Camera.Schedule = schedule;
			}
		}
		
		private void newSchedule_Click(object sender, System.EventArgs e) {
			MonitorSchedule schedule;
			// The list is rebuilt only on OK, and before the selection, so the new schedule is
			// among the items.
			if ( DialogResult.OK != ScheduleEditForm.CreateMonitorSchedule( out schedule ) ) {
				return;
			}
			
			RefreshScheduleList();
			scheduleNames.SelectedItem = schedule;
			
			existingSchedule.Checked = true;
		}
		
		private void editSchedule_Click(object sender, System.EventArgs e) {
			if ( DialogResult.OK != ScheduleEditForm.ShowDialog( (MonitorSchedule)scheduleNames.SelectedItem ) ) {
				return;
			}
			RefreshScheduleList();
		}

		private void deleteSchedule_Click(object sender, System.EventArgs e) {
			// The list is rebuilt even when nothing was selected.
			MonitorSchedule schedule = (MonitorSchedule)scheduleNames.SelectedItem;
			if ( schedule != null ) {
				schedule.Delete();
			}
			
			RefreshScheduleList();
		}

		private void scheduleNames_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Choosing any schedule switches to the "existing schedule" radio.
			if ( _Updating ) {
				return;
			}
			
			_Updating = true;
			try {
				existingSchedule.Checked = true;
			}
			finally {
				_Updating = false;
			}
		}

		private void noSchedule_CheckedChanged(object sender, System.EventArgs e) {
			// Clearing the selection raises SelectedIndexChanged. _Updating makes that handler
			// return, so it cannot re-check existingSchedule and undo this choice.
			if ( _Updating || !noSchedule.Checked ) {
				return;
			}
			
			_Updating = true;
			try {
				scheduleNames.SelectedItem = null;
			}
			finally {
				_Updating = false;
			}
		}

		/// <summary>
		/// Off-screen bitmap reused across DrawItem calls and sized to the item bounds; disposed in
		/// Dispose.
		/// </summary>
		private System.Drawing.Bitmap _Buffer;

		private void scheduleNames_DrawItem( object sender, System.Windows.Forms.DrawItemEventArgs e ) {
			Rectangle r = e.Bounds;
			
			// CacheSizeChanged receives the item size and the buffer by ref. If the buffer is left
			// null, a new one is created at the item size.
			ControlUtils.CacheSizeChanged( r.Width, e.Bounds.Height, ref _Buffer );
			if ( _Buffer == null ) {
				_Buffer = ControlUtils.CreateCache( e.Bounds.Width, e.Bounds.Height, e.Graphics );
			}
			Graphics g = Graphics.FromImage( _Buffer );
			try {
				g.Clear( Color.White );
				
				// An index of -1 means no item, for example the closed combo with nothing
				// selected; it is drawn as "No schedule".
				MonitorSchedule schedule = ( e.Index < 0 ) ? null : (MonitorSchedule)scheduleNames.Items[e.Index];
				// The combo is disabled when there are no schedules (see RefreshScheduleList), so
				// a disabled item reads "No schedules".
				bool disabled = ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled);
				
				// Is this item for "no schedule"?
				if ( disabled || null == schedule ) {
					using ( Font f = new Font( "Georgia", 12.5f ) ) {
						using ( StringFormat sf = new StringFormat( StringFormat.GenericTypographic ) ) {
							using ( SolidBrush brush = new SolidBrush( disabled ? StartupMain.Colors.DisabledColor : StartupMain.Colors.AccentColor ) ) {
								sf.LineAlignment = StringAlignment.Center;
								sf.Alignment = StringAlignment.Center;
								g.DrawString( disabled ? "No schedules" : "No schedule", f, brush, new RectangleF( 0, 0, e.Bounds.Width, e.Bounds.Height ), sf );
							}
						}
					}
				}
				else {
					if ( 0!=(e.State & DrawItemState.Selected) ) {
						// Selected items get the accent color at alpha 120 of 255 behind the
						// thumbnail.
						using ( SolidBrush hilite = new SolidBrush( Color.FromArgb( 120, StartupMain.Colors.AccentColor ) ) ) {
							g.FillRectangle( hilite, 0, 0, _Buffer.Width, _Buffer.Height );
						}
					}

					Rectangle rectScheduleView = new Rectangle( 0, 0, UserScheduleThumb.ImageSize.Width, UserScheduleThumb.ImageSize.Height );
					// Centres the thumbnail in the item. For example, an item 129 wide and a
					// thumbnail 100 wide give X = 29/2 = 14, using integer division.
					rectScheduleView.X += (e.Bounds.Width-rectScheduleView.Width)/2;
					rectScheduleView.Y += (e.Bounds.Height-rectScheduleView.Height)/2;
					UserScheduleThumb.PaintSchedule( g, ((MonitorSchedule)scheduleNames.Items[e.Index]).Elements, rectScheduleView, StartupMain.Colors.NotifyPageColor, StartupMain.Colors.AccentColor );
				}
			}
			finally {
				// The buffer's Graphics is released before the buffer is copied to the screen.
				g.Dispose();
			}

			// Copies only the item-sized corner of the buffer, so a buffer larger than the item is
			// cropped rather than scaled.
			e.Graphics.DrawImage( _Buffer, e.Bounds, 0, 0, e.Bounds.Width, e.Bounds.Height, GraphicsUnit.Pixel );
		}
	}
}
