/*
 * Moves the event storage, the videos, images and event records, into an "Events" folder in the
 * chosen folder, showing the progress. Writing of the records waits meanwhile. Every file is copied
 * first and the old folder removed only when all are in place; when a copy fails, the copies are
 * removed and the events stay where they were.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
	public class MoveEventStorageDialog : Selrefen.Controls.FormBase
	{
		private Selrefen.Controls.FastLabel message;
		private System.Windows.Forms.ProgressBar progress;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		private string _Source;
		private string _Target;

		public MoveEventStorageDialog()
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
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// message
			// 
			this.message.Location = new System.Drawing.Point( 8, 8 );
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size( 360, 32 );
			// 
			// progress
			// 
			this.progress.Location = new System.Drawing.Point( 8, 44 );
			this.progress.Name = "progress";
			this.progress.Size = new System.Drawing.Size( 360, 16 );
			// 
			// MoveEventStorageDialog
			// 
			this.ClientSize = new System.Drawing.Size( 376, 70 );
			this.ControlBox = false;
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.message,
																	   this.progress} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.help.SetHelpUrl( this, "eventsettings.html#storagelocation" );
			this.Name = "MoveEventStorageDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Moving Events";
			this.Shown += new System.EventHandler( this.OnShown );
			this.ResumeLayout( false );
		}

		private void OnShown( object sender, EventArgs e )
		{
			Update();
			DialogResult = MoveEvents() ? DialogResult.OK : DialogResult.Abort;
		}

		private bool MoveEvents()
		{
			string source = Path.GetFullPath( _Source ).TrimEnd( '/', '\\' );
			string[] files = Directory.Exists( source ) ? Directory.GetFiles( source, "*", SearchOption.AllDirectories ) : new string[0];
			progress.Maximum = files.Length + 1;
			DataManager.Active.SuspendWriting();
			try
			{
				try
				{
					Directory.CreateDirectory( _Target );
					foreach ( string file in files )
					{
						string target = Path.Combine( _Target, file.Substring( source.Length + 1 ) );
						Directory.CreateDirectory( Path.GetDirectoryName( target ) );
						File.Copy( file, target );
						progress.Value++;
						progress.Update();
					}
				}
				catch ( Exception x )
				{
					try
					{
						Directory.Delete( _Target, true );
					}
					catch
					{
					}
					MessageBox.Show( this, string.Format( "The events could not be moved:\r\n{0}", x.Message ),
						"Event Storage", MessageBoxButtons.OK, MessageBoxIcon.Stop );
					return false;
				}
				CameraEvent.EventBasePath = _Target;
				try
				{
					if ( Directory.Exists( source ) )
						Directory.Delete( source, true );
				}
				catch ( Exception x )
				{
					GlobalExceptionHandler.LogException( "The old event folder could not be removed.", x, false );
				}
				return true;
			}
			finally
			{
				DataManager.Active.ResumeWriting();
			}
		}

		/// <param name="newBasePath">The chosen folder; on OK, the event folder made in it</param>
		public static DialogResult ShowDialog( ref string newBasePath )
		{
			string target = Utils.EnsureTrailingBackslash( Path.Combine( Path.GetFullPath( newBasePath ), "Events" ) );
			string source = Utils.EnsureTrailingBackslash( Path.GetFullPath( CameraEvent.EventBasePath ) );
			if ( target.StartsWith( source, StringComparison.OrdinalIgnoreCase ) )
			{
				MessageBox.Show( "The events cannot be moved into a folder of their own storage.",
					"Event Storage", MessageBoxButtons.OK, MessageBoxIcon.Stop );
				return DialogResult.Abort;
			}

			using ( MoveEventStorageDialog dialog = new MoveEventStorageDialog() )
			{
				dialog._Source = source;
				dialog._Target = target;
				dialog.message.Text = string.Format( "Moving the events to {0}...", target );
				DialogResult result = dialog.ShowDialog();
				if ( result == DialogResult.OK )
					newBasePath = target;
				return result;
			}
		}
	}
}
