/*
 * Sets the password that brings Garrilin back from Stealth Mode, typed twice, and the email address
 * the password is sent to in case it is forgotten. OK is enabled once both passwords match and the
 * address is valid; the values are written back only on OK.
 */
using System;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class ChangeStealthPasswordDialog : Selrefen.Controls.FormBase
	{
		private Selrefen.Controls.FastLabel passwordLabel;
		private Selrefen.Controls.FastLabel confirmLabel;
		private Selrefen.Controls.FastLabel emailLabel;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.TextBox confirm;
		private System.Windows.Forms.TextBox email;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public ChangeStealthPasswordDialog()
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
			this.passwordLabel = new Selrefen.Controls.FastLabel();
			this.confirmLabel = new Selrefen.Controls.FastLabel();
			this.emailLabel = new Selrefen.Controls.FastLabel();
			this.password = new System.Windows.Forms.TextBox();
			this.confirm = new System.Windows.Forms.TextBox();
			this.email = new System.Windows.Forms.TextBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point( 8, 11 );
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size( 110, 17 );
			this.passwordLabel.Text = "Password:";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point( 122, 8 );
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size( 200, 21 );
			this.password.TabIndex = 0;
			this.password.TextChanged += new System.EventHandler( this.field_TextChanged );
			// 
			// confirmLabel
			// 
			this.confirmLabel.Location = new System.Drawing.Point( 8, 38 );
			this.confirmLabel.Name = "confirmLabel";
			this.confirmLabel.Size = new System.Drawing.Size( 110, 17 );
			this.confirmLabel.Text = "Confirm password:";
			// 
			// confirm
			// 
			this.confirm.Location = new System.Drawing.Point( 122, 35 );
			this.confirm.Name = "confirm";
			this.confirm.PasswordChar = '*';
			this.confirm.Size = new System.Drawing.Size( 200, 21 );
			this.confirm.TabIndex = 1;
			this.confirm.TextChanged += new System.EventHandler( this.field_TextChanged );
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point( 8, 65 );
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size( 110, 17 );
			this.emailLabel.Text = "Send it to (email):";
			// 
			// email
			// 
			this.email.Location = new System.Drawing.Point( 122, 62 );
			this.email.Name = "email";
			this.email.Size = new System.Drawing.Size( 200, 21 );
			this.email.TabIndex = 2;
			this.email.TextChanged += new System.EventHandler( this.field_TextChanged );
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Enabled = false;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 166, 96 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 3;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 248, 96 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 4;
			this.cancel.Text = "Cancel";
			// 
			// ChangeStealthPasswordDialog
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 330, 129 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.passwordLabel, this.password,
																	   this.confirmLabel, this.confirm,
																	   this.emailLabel, this.email,
																	   this.ok, this.cancel} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "stealthoptions.html#password" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeStealthPasswordDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Stealth Mode Password";
			this.ResumeLayout( false );
		}

		private void field_TextChanged( object sender, EventArgs e )
		{
			ok.Enabled = !Utils.IsEmpty( password.Text ) && password.Text == confirm.Text
				&& Selrefen.Mail.Mail.IsValidAddress( email.Text.Trim() );
		}

		public static DialogResult ChangeStealthPassword( ref string password, ref string email )
		{
			using ( ChangeStealthPasswordDialog dialog = new ChangeStealthPasswordDialog() )
			{
				dialog.password.Text = dialog.confirm.Text = Utils.NotNull( password );
				dialog.email.Text = Utils.NotNull( email );

				DialogResult result = dialog.ShowDialog();
				if ( result == DialogResult.OK )
				{
					password = dialog.password.Text;
					email = dialog.email.Text.Trim();
				}
				return result;
			}
		}
	}
}
