/*
 * The registration of Garrilin: the name, email address and license key kept under the machine's
 * Garrilin Registration key. A key counts only when the key code (FileEncryption) recovers it for
 * that name and address. Execute lets the user enter the three and stores them only when the key
 * is accepted.
 */
using System;
using System.Windows.Forms;

using Microsoft.Win32;

using Selrefen.Common;
using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class RegistrationDialog : Selrefen.Controls.FormBase
	{
		private const string RegistrationKey = @"SOFTWARE\Selrefen\Garrilin\1.0\Registration";

		private Selrefen.Controls.FastLabel nameLabel;
		private Selrefen.Controls.FastLabel emailLabel;
		private Selrefen.Controls.FastLabel keyLabel;
		private System.Windows.Forms.TextBox userName;
		private System.Windows.Forms.TextBox email;
		private System.Windows.Forms.TextBox key;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public RegistrationDialog()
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
			this.nameLabel = new Selrefen.Controls.FastLabel();
			this.emailLabel = new Selrefen.Controls.FastLabel();
			this.keyLabel = new Selrefen.Controls.FastLabel();
			this.userName = new System.Windows.Forms.TextBox();
			this.email = new System.Windows.Forms.TextBox();
			this.key = new System.Windows.Forms.TextBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point( 8, 11 );
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size( 90, 17 );
			this.nameLabel.Text = "Registered to:";
			// 
			// userName
			// 
			this.userName.Location = new System.Drawing.Point( 100, 8 );
			this.userName.Name = "userName";
			this.userName.Size = new System.Drawing.Size( 260, 21 );
			this.userName.TabIndex = 0;
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point( 8, 38 );
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size( 90, 17 );
			this.emailLabel.Text = "Email:";
			// 
			// email
			// 
			this.email.Location = new System.Drawing.Point( 100, 35 );
			this.email.Name = "email";
			this.email.Size = new System.Drawing.Size( 260, 21 );
			this.email.TabIndex = 1;
			// 
			// keyLabel
			// 
			this.keyLabel.Location = new System.Drawing.Point( 8, 65 );
			this.keyLabel.Name = "keyLabel";
			this.keyLabel.Size = new System.Drawing.Size( 90, 17 );
			this.keyLabel.Text = "License Key:";
			// 
			// key
			// 
			this.key.Location = new System.Drawing.Point( 100, 62 );
			this.key.Name = "key";
			this.key.Size = new System.Drawing.Size( 260, 21 );
			this.key.TabIndex = 2;
			// 
			// ok
			// 
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 204, 96 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 3;
			this.ok.Text = "OK";
			this.ok.Click += new System.EventHandler( this.ok_Click );
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 286, 96 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 4;
			this.cancel.Text = "Cancel";
			// 
			// RegistrationDialog
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 368, 129 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.nameLabel, this.userName,
																	   this.emailLabel, this.email,
																	   this.keyLabel, this.key,
																	   this.ok, this.cancel} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "registration.html" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RegistrationDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Register Garrilin";
			this.ResumeLayout( false );
		}

		/// <summary>
		/// Whether the key code recovers the license key for this name and address.
		/// </summary>
		public static bool IsValidKey( string userName, string email, string regKey )
		{
			if ( Utils.IsEmpty( userName ) || Utils.IsEmpty( email ) || Utils.IsEmpty( regKey ) )
				return false;
			try
			{
				FileEncryption.RecoverPrivateKey( regKey.Trim(), userName, email );
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the registration; true only when one is stored and its key is accepted.
		/// </summary>
		public static bool GetRegistrationInfo( out string userName, out string email, out string regKey )
		{
			userName = email = regKey = null;
			try
			{
				using ( RegistryKey k = Registry.LocalMachine.OpenSubKey( RegistrationKey, false ) )
				{
					if ( k == null )
						return false;
					userName = (string)k.GetValue( "User Name" );
					email = (string)k.GetValue( "Email Address" );
					regKey = (string)k.GetValue( "License Key" );
				}
			}
			catch ( Exception )
			{
				return false;
			}
			return IsValidKey( userName, email, regKey );
		}

		private void ok_Click( object sender, EventArgs e )
		{
			if ( !IsValidKey( userName.Text.Trim(), email.Text.Trim(), key.Text ) )
			{
				MessageBox.Show( this, "The license key is not valid for this name and email address.",
					"Register Garrilin", MessageBoxButtons.OK, MessageBoxIcon.Stop );
				return;
			}
			try
			{
				using ( RegistryKey k = Registry.LocalMachine.CreateSubKey( RegistrationKey ) )
				{
					k.SetValue( "User Name", userName.Text.Trim() );
					k.SetValue( "Email Address", email.Text.Trim() );
					k.SetValue( "License Key", key.Text.Trim() );
				}
			}
			catch ( Exception x )
			{
				MessageBox.Show( this, string.Format( "The registration could not be stored:\r\n{0}", x.Message ),
					"Register Garrilin", MessageBoxButtons.OK, MessageBoxIcon.Stop );
				return;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Lets the user enter a registration; OK only once an accepted one is stored.
		/// </summary>
		public static DialogResult Execute()
		{
			using ( RegistrationDialog dialog = new RegistrationDialog() )
			{
				string userName, email, regKey;
				GetRegistrationInfo( out userName, out email, out regKey );
				dialog.userName.Text = Utils.NotNull( userName );
				dialog.email.Text = Utils.NotNull( email );
				dialog.key.Text = Utils.NotNull( regKey );
				return dialog.ShowDialog();
			}
		}
	}
}
