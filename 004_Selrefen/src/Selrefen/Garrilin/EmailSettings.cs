/*
 * The email settings of Garrilin: the mail (SMTP) server and port that the notifications, the
 * invitations and the events sent from the Monitor tab go through, the account for servers that
 * ask for one, and the address they are sent from. Execute shows them from the preferences and
 * stores them there on OK; OK is enabled once a server, a port and a valid address are entered.
 */
using System;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class EmailSettings : Selrefen.Controls.FormBase
	{
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.FastLabel serverLabel;
		private Selrefen.Controls.FastLabel portLabel;
		private Selrefen.Controls.FastLabel usernameLabel;
		private Selrefen.Controls.FastLabel passwordLabel;
		private Selrefen.Controls.FastLabel addressLabel;
		private Selrefen.Controls.TextBoxSample server;
		private System.Windows.Forms.TextBox port;
		private System.Windows.Forms.TextBox username;
		private System.Windows.Forms.TextBox password;
		private Selrefen.Controls.TextBoxSample address;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public EmailSettings()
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
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.serverLabel = new Selrefen.Controls.FastLabel();
			this.portLabel = new Selrefen.Controls.FastLabel();
			this.usernameLabel = new Selrefen.Controls.FastLabel();
			this.passwordLabel = new Selrefen.Controls.FastLabel();
			this.addressLabel = new Selrefen.Controls.FastLabel();
			this.server = new Selrefen.Controls.TextBoxSample();
			this.port = new System.Windows.Forms.TextBox();
			this.username = new System.Windows.Forms.TextBox();
			this.password = new System.Windows.Forms.TextBox();
			this.address = new Selrefen.Controls.TextBoxSample();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// serverLabel
			// 
			this.serverLabel.Location = new System.Drawing.Point( 8, 11 );
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size( 100, 17 );
			this.serverLabel.TabIndex = 0;
			this.serverLabel.Text = "Mail server:";
			// 
			// server
			// 
			this.server.Location = new System.Drawing.Point( 112, 8 );
			this.server.Name = "server";
			this.server.SampleText = "mail.example.com";
			this.server.Size = new System.Drawing.Size( 208, 21 );
			this.server.TabIndex = 1;
			this.server.Text = "";
			this.server.TextChanged += new System.EventHandler( this.field_TextChanged );
			// 
			// portLabel
			// 
			this.portLabel.Location = new System.Drawing.Point( 8, 39 );
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size( 100, 17 );
			this.portLabel.TabIndex = 2;
			this.portLabel.Text = "Port:";
			// 
			// port
			// 
			this.port.Location = new System.Drawing.Point( 112, 36 );
			this.port.MaxLength = 5;
			this.port.Name = "port";
			this.port.Size = new System.Drawing.Size( 56, 21 );
			this.port.TabIndex = 3;
			this.port.Text = "";
			this.port.TextChanged += new System.EventHandler( this.field_TextChanged );
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point( 8, 67 );
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size( 100, 17 );
			this.usernameLabel.TabIndex = 4;
			this.usernameLabel.Text = "User name:";
			// 
			// username
			// 
			this.username.Location = new System.Drawing.Point( 112, 64 );
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size( 208, 21 );
			this.username.TabIndex = 5;
			this.username.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point( 8, 95 );
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size( 100, 17 );
			this.passwordLabel.TabIndex = 6;
			this.passwordLabel.Text = "Password:";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point( 112, 92 );
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size( 208, 21 );
			this.password.TabIndex = 7;
			this.password.Text = "";
			// 
			// addressLabel
			// 
			this.addressLabel.Location = new System.Drawing.Point( 8, 123 );
			this.addressLabel.Name = "addressLabel";
			this.addressLabel.Size = new System.Drawing.Size( 100, 17 );
			this.addressLabel.TabIndex = 8;
			this.addressLabel.Text = "Send from:";
			// 
			// address
			// 
			this.address.Location = new System.Drawing.Point( 112, 120 );
			this.address.Name = "address";
			this.address.SampleText = "John.Doe@Sample.com";
			this.address.Size = new System.Drawing.Size( 208, 21 );
			this.address.TabIndex = 9;
			this.address.Text = "";
			this.address.TextChanged += new System.EventHandler( this.field_TextChanged );
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 85, 152 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 10;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 167, 152 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 11;
			this.cancel.Text = "Cancel";
			// 
			// EmailSettings
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 328, 183 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.address,
																	   this.addressLabel,
																	   this.password,
																	   this.passwordLabel,
																	   this.username,
																	   this.usernameLabel,
																	   this.port,
																	   this.portLabel,
																	   this.server,
																	   this.serverLabel,
																	   this.cancel,
																	   this.ok} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "generaloptions.html#emailserver" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Email Settings";
			this.ResumeLayout( false );
		}

		public static DialogResult Execute()
		{
			Preferences prefs = Preferences.PreferencesMain;
			using ( EmailSettings dialog = new EmailSettings() )
			{
				dialog.server.Text = prefs.EmailServer;
				dialog.port.Text = prefs.EmailPort.ToString();
				dialog.username.Text = prefs.EmailUsername;
				dialog.password.Text = prefs.EmailPassword;
				dialog.address.Text = prefs.EmailAddress;
				dialog.UpdateButtons();

				DialogResult result = dialog.ShowDialog();
				if ( result == DialogResult.OK )
				{
					prefs.EmailServer = dialog.server.Text.Trim();
					prefs.EmailPort = int.Parse( dialog.port.Text );
					prefs.EmailUsername = dialog.username.Text.Trim();
					prefs.EmailPassword = dialog.password.Text;
					prefs.EmailAddress = dialog.address.Text.Trim();
				}
				return result;
			}
		}

		private void field_TextChanged( object sender, System.EventArgs e )
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			int n;
			ok.Enabled =
				!Utils.IsEmpty( server.Text.Trim() ) &&
				int.TryParse( port.Text, out n ) && n > 0 && n < 65536 &&
				Selrefen.Mail.Mail.IsValidAddress( address.Text );
		}
	}
}
