/*
 * Asks which kind of camera the user adds: one attached to this computer, which Garrilin then looks
 * for, or a network (web) camera reached at an address.
 */
using System;
using System.Windows.Forms;

using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class AddCameraDialog : Selrefen.Controls.FormBase
	{
		private System.Windows.Forms.RadioButton localCamera;
		private System.Windows.Forms.RadioButton webCamera;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public AddCameraDialog()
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
			this.localCamera = new System.Windows.Forms.RadioButton();
			this.webCamera = new System.Windows.Forms.RadioButton();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// localCamera
			// 
			this.localCamera.Checked = true;
			this.localCamera.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.localCamera.Location = new System.Drawing.Point( 12, 12 );
			this.localCamera.Name = "localCamera";
			this.localCamera.Size = new System.Drawing.Size( 320, 20 );
			this.localCamera.TabIndex = 0;
			this.localCamera.TabStop = true;
			this.localCamera.Text = "A camera connected to this computer";
			// 
			// webCamera
			// 
			this.webCamera.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.webCamera.Location = new System.Drawing.Point( 12, 36 );
			this.webCamera.Name = "webCamera";
			this.webCamera.Size = new System.Drawing.Size( 320, 20 );
			this.webCamera.TabIndex = 1;
			this.webCamera.Text = "A network (web) camera";
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 176, 68 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 2;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 258, 68 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 3;
			this.cancel.Text = "Cancel";
			// 
			// AddCameraDialog
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 344, 101 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.localCamera,
																	   this.webCamera,
																	   this.ok,
																	   this.cancel} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "setupoverview.html#addcamera" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddCameraDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Add Camera";
			this.ResumeLayout( false );
		}

		/// <param name="isWeb">Set on OK: true for a network camera</param>
		public static DialogResult ShowDialog( out bool isWeb )
		{
			using ( AddCameraDialog dialog = new AddCameraDialog() )
			{
				DialogResult result = dialog.ShowDialog();
				isWeb = result == DialogResult.OK && dialog.webCamera.Checked;
				return result;
			}
		}
	}
}
