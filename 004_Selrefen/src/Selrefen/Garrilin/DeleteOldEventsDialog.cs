/*
 * Deletes the uncategorized events older than the number of days set on the Setup tab, with their
 * video and image files. Execute asks first and shows the progress ("Delete Now"); StartAutoDelete
 * does the same without asking, at once and then every hour, while auto-delete is turned on.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Selrefen.Controls;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
	public class DeleteOldEventsDialog : Selrefen.Controls.FormBase
	{
		private Selrefen.Controls.FastLabel message;
		private System.Windows.Forms.ProgressBar progress;
		private System.Windows.Forms.Button delete;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		private static Timer _AutoDelete;
		private ArrayList _Events;

		public DeleteOldEventsDialog()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.message = new Selrefen.Controls.FastLabel();
			this.progress = new System.Windows.Forms.ProgressBar();
			this.delete = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Location = new System.Drawing.Point( 8, 8 );
			this.message.Multiline = true;
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size( 320, 44 );
			// 
			// progress
			// 
			this.progress.Location = new System.Drawing.Point( 8, 56 );
			this.progress.Name = "progress";
			this.progress.Size = new System.Drawing.Size( 320, 16 );
			// 
			// delete
			// 
			this.delete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.delete.Location = new System.Drawing.Point( 172, 82 );
			this.delete.Name = "delete";
			this.delete.TabIndex = 0;
			this.delete.Text = "Delete";
			this.delete.Click += new System.EventHandler( this.delete_Click );
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 254, 82 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 1;
			this.cancel.Text = "Cancel";
			// 
			// DeleteOldEventsDialog
			// 
			this.AcceptButton = this.delete;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 336, 115 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.message,
																	   this.progress,
																	   this.delete,
																	   this.cancel} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "eventsettings.html#autodelete" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeleteOldEventsDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Delete Old Events";
			this.ResumeLayout( false );
		}

		private void delete_Click( object sender, EventArgs e )
		{
			delete.Enabled = cancel.Enabled = false;
			progress.Maximum = _Events.Count;
			foreach ( CameraEvent evt in _Events )
			{
				evt.Delete();
				progress.Value++;
				progress.Update();
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Deletes the uncategorized events that began before the day the given number of days ago.
		/// </summary>
		/// <returns>The number of events deleted</returns>
		public static int DeleteOldEvents( int days )
		{
			ArrayList events = CameraEvent.FindOldEventsWithoutTags( days );
			foreach ( CameraEvent evt in events )
				evt.Delete();
			return events.Count;
		}

		public static DialogResult Execute()
		{
			int days = Preferences.PreferencesMain.AutoDeleteDays;
			ArrayList events = CameraEvent.FindOldEventsWithoutTags( days );
			if ( events.Count == 0 )
			{
				MessageBox.Show( ControlUtils.PluralText( "There are no uncategorized events older than {0} day{1}.", days ),
					"Delete Old Events", MessageBoxButtons.OK, MessageBoxIcon.Information );
				return DialogResult.Cancel;
			}

			using ( DeleteOldEventsDialog dialog = new DeleteOldEventsDialog() )
			{
				dialog._Events = events;
				dialog.message.Text = ControlUtils.PluralText( "{0} uncategorized event{1}", events.Count ) +
					ControlUtils.PluralText( " older than {0} day{1} will be deleted, with their videos. Delete them now?", days );
				return dialog.ShowDialog();
			}
		}

		/// <summary>
		/// Deletes the old events now and every hour from now on, whenever auto-delete is turned on.
		/// </summary>
		public static void StartAutoDelete()
		{
			if ( _AutoDelete != null )
				return;
			_AutoDelete = new Timer();
			_AutoDelete.Interval = 60 * 60 * 1000;
			_AutoDelete.Tick += new EventHandler( OnAutoDelete );
			_AutoDelete.Enabled = true;
			OnAutoDelete( null, EventArgs.Empty );
		}

		private static void OnAutoDelete( object sender, EventArgs e )
		{
			Preferences prefs = Preferences.PreferencesMain;
			if ( prefs != null && prefs.AutoDeleteEvents )
				DeleteOldEvents( prefs.AutoDeleteDays );
		}
	}
}
