/*
 * The web publishing settings: whether the cameras are published, to a local (or network) folder or
 * to an FTP server (server, port, account and the folder on the server), the template whose pages
 * are published with the cameras and the title of those pages. Execute shows them from the
 * preferences and on OK stores them there and hands them to the web manager, which publishes anew
 * to the chosen place; an expired copy does not publish.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class WebPublishingSettings : Selrefen.Controls.FormBase
	{
		private System.Windows.Forms.CheckBox publish;
		private System.Windows.Forms.RadioButton localMode;
		private System.Windows.Forms.TextBox localPath;
		private System.Windows.Forms.Button browse;
		private System.Windows.Forms.RadioButton remoteMode;
		private Selrefen.Controls.FastLabel serverLabel;
		private System.Windows.Forms.TextBox server;
		private Selrefen.Controls.FastLabel portLabel;
		private System.Windows.Forms.TextBox port;
		private Selrefen.Controls.FastLabel usernameLabel;
		private System.Windows.Forms.TextBox username;
		private Selrefen.Controls.FastLabel passwordLabel;
		private System.Windows.Forms.TextBox password;
		private Selrefen.Controls.FastLabel rootLabel;
		private System.Windows.Forms.TextBox rootPath;
		private Selrefen.Controls.FastLabel templateLabel;
		private System.Windows.Forms.ComboBox template;
		private Selrefen.Controls.FastLabel titleLabel;
		private System.Windows.Forms.TextBox title;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public WebPublishingSettings()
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

		private static System.Windows.Forms.TextBox NewTextBox( string name, int x, int y, int width, int tabIndex )
		{
			System.Windows.Forms.TextBox box = new System.Windows.Forms.TextBox();
			box.Location = new System.Drawing.Point( x, y );
			box.Name = name;
			box.Size = new System.Drawing.Size( width, 21 );
			box.TabIndex = tabIndex;
			return box;
		}

		private static Selrefen.Controls.FastLabel NewLabel( string text, int x, int y, int width )
		{
			Selrefen.Controls.FastLabel label = new Selrefen.Controls.FastLabel();
			label.Location = new System.Drawing.Point( x, y );
			label.Size = new System.Drawing.Size( width, 17 );
			label.Text = text;
			return label;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.publish = new System.Windows.Forms.CheckBox();
			this.localMode = new System.Windows.Forms.RadioButton();
			this.browse = new System.Windows.Forms.Button();
			this.remoteMode = new System.Windows.Forms.RadioButton();
			this.template = new System.Windows.Forms.ComboBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.localPath = NewTextBox( "localPath", 28, 58, 280, 2 );
			this.server = NewTextBox( "server", 120, 110, 188, 5 );
			this.port = NewTextBox( "port", 350, 110, 42, 6 );
			this.username = NewTextBox( "username", 120, 136, 188, 7 );
			this.password = NewTextBox( "password", 120, 162, 188, 8 );
			this.rootPath = NewTextBox( "rootPath", 120, 188, 188, 9 );
			this.title = NewTextBox( "title", 120, 246, 188, 11 );
			this.serverLabel = NewLabel( "Server:", 28, 113, 90 );
			this.portLabel = NewLabel( "Port:", 314, 113, 34 );
			this.usernameLabel = NewLabel( "User name:", 28, 139, 90 );
			this.passwordLabel = NewLabel( "Password:", 28, 165, 90 );
			this.rootLabel = NewLabel( "Folder:", 28, 191, 90 );
			this.templateLabel = NewLabel( "Template:", 8, 223, 110 );
			this.titleLabel = NewLabel( "Page title:", 8, 249, 110 );
			this.SuspendLayout();
			// 
			// publish
			// 
			this.publish.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.publish.Location = new System.Drawing.Point( 8, 8 );
			this.publish.Name = "publish";
			this.publish.Size = new System.Drawing.Size( 384, 20 );
			this.publish.TabIndex = 0;
			this.publish.Text = "Publish my cameras to the web";
			// 
			// localMode
			// 
			this.localMode.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.localMode.Location = new System.Drawing.Point( 8, 36 );
			this.localMode.Name = "localMode";
			this.localMode.Size = new System.Drawing.Size( 384, 20 );
			this.localMode.TabIndex = 1;
			this.localMode.Text = "Publish to a folder on this computer or the network:";
			this.localMode.CheckedChanged += new System.EventHandler( this.field_Changed );
			// 
			// browse
			// 
			this.browse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.browse.Location = new System.Drawing.Point( 314, 57 );
			this.browse.Name = "browse";
			this.browse.Size = new System.Drawing.Size( 78, 23 );
			this.browse.TabIndex = 3;
			this.browse.Text = "Browse...";
			this.browse.Click += new System.EventHandler( this.browse_Click );
			// 
			// remoteMode
			// 
			this.remoteMode.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.remoteMode.Location = new System.Drawing.Point( 8, 88 );
			this.remoteMode.Name = "remoteMode";
			this.remoteMode.Size = new System.Drawing.Size( 384, 20 );
			this.remoteMode.TabIndex = 4;
			this.remoteMode.Text = "Publish to an FTP server:";
			this.remoteMode.CheckedChanged += new System.EventHandler( this.field_Changed );
			this.password.PasswordChar = '*';
			this.localPath.TextChanged += new System.EventHandler( this.field_Changed );
			this.server.TextChanged += new System.EventHandler( this.field_Changed );
			this.port.TextChanged += new System.EventHandler( this.field_Changed );
			this.username.TextChanged += new System.EventHandler( this.field_Changed );
			this.rootPath.TextChanged += new System.EventHandler( this.field_Changed );
			// 
			// template
			// 
			this.template.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.template.Location = new System.Drawing.Point( 120, 220 );
			this.template.Name = "template";
			this.template.Size = new System.Drawing.Size( 188, 21 );
			this.template.TabIndex = 10;
			// 
			// ok
			// 
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 232, 282 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 12;
			this.ok.Text = "OK";
			this.ok.Click += new System.EventHandler( this.ok_Click );
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 314, 282 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 13;
			this.cancel.Text = "Cancel";
			// 
			// WebPublishingSettings
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 400, 313 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.publish, this.localMode, this.localPath, this.browse,
																	   this.remoteMode, this.serverLabel, this.server, this.portLabel, this.port,
																	   this.usernameLabel, this.username, this.passwordLabel, this.password,
																	   this.rootLabel, this.rootPath, this.templateLabel, this.template,
																	   this.titleLabel, this.title, this.ok, this.cancel} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "generaloptions.html#webpublishing" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WebPublishingSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Web Publishing";
			this.ResumeLayout( false );
		}

		private int Port
		{
			get { return Utils.TryParse( port.Text.Trim(), 0 ); }
		}

		/// <summary>
		/// Enables the fields of the chosen place, and OK once that place is given in full.
		/// </summary>
		private void field_Changed( object sender, EventArgs e )
		{
			bool remote = remoteMode.Checked;
			localPath.Enabled = browse.Enabled = !remote;
			server.Enabled = port.Enabled = username.Enabled = password.Enabled = rootPath.Enabled = remote;
			if ( remote )
				ok.Enabled = !Utils.IsEmpty( server.Text.Trim() ) && Port > 0 && !Utils.IsEmpty( username.Text.Trim() ) && !Utils.IsEmpty( rootPath.Text.Trim() );
			else
				ok.Enabled = !Utils.IsEmpty( localPath.Text.Trim() );
		}

		private void browse_Click( object sender, EventArgs e )
		{
			using ( FolderBrowserDialog dlg = new FolderBrowserDialog() )
			{
				dlg.Description = "Select the folder where your cameras will be published.";
				dlg.SelectedPath = localPath.Text;
				if ( dlg.ShowDialog( this ) == DialogResult.OK )
					localPath.Text = dlg.SelectedPath;
			}
		}

		/// <summary>
		/// A local folder is created if it is missing; the dialog stays open when that fails.
		/// </summary>
		private void ok_Click( object sender, EventArgs e )
		{
			if ( localMode.Checked )
			{
				try
				{
					Directory.CreateDirectory( localPath.Text.Trim() );
				}
				catch ( Exception x )
				{
					MessageBox.Show( this, string.Format( "The folder cannot be created:\r\n{0}", x.Message ),
						"Web Publishing", MessageBoxButtons.OK, MessageBoxIcon.Stop );
					return;
				}
			}
			DialogResult = DialogResult.OK;
		}

		public static DialogResult Execute()
		{
			Preferences prefs = Preferences.PreferencesMain;
			WebManager manager = Startup.StartupMain.CameraManager.WebManager;
			bool expired = CameraManager.IsExpired;

			using ( WebPublishingSettings dialog = new WebPublishingSettings() )
			{
				dialog.publish.Enabled = !expired;
				dialog.publish.Checked = !expired && ( prefs.WebPublishingEnabled || !manager.IsSetupComplete() );
				dialog.localPath.Text = Utils.NotNull( prefs.LocalWebPath );
				dialog.server.Text = Utils.NotNull( prefs.FtpServer );
				dialog.port.Text = prefs.FtpPort.ToString();
				dialog.username.Text = Utils.NotNull( prefs.FtpUsername );
				dialog.password.Text = Utils.NotNull( prefs.FtpPassword );
				dialog.rootPath.Text = Utils.IsEmpty( prefs.FtpRootPath ) ? "/" : prefs.FtpRootPath;
				dialog.title.Text = Utils.NotNull( prefs.WebPageTitle );
				foreach ( WebTemplate t in WebTemplate.FindAll( true ) )
					dialog.template.Items.Add( t );
				dialog.template.SelectedItem = WebTemplate.Find( prefs.WebTemplate );
				if ( dialog.template.SelectedIndex < 0 )
					dialog.template.SelectedItem = WebTemplate.Find( null );
				if ( prefs.WebPublishingMode == WebPublishingMode.Remote )
					dialog.remoteMode.Checked = true;
				else
					dialog.localMode.Checked = true;
				dialog.field_Changed( null, EventArgs.Empty );

				DialogResult result = dialog.ShowDialog();
				if ( result != DialogResult.OK )
					return result;

				prefs.WebPublishingMode = dialog.remoteMode.Checked ? WebPublishingMode.Remote : WebPublishingMode.Local;
				prefs.LocalWebPath = dialog.localPath.Text.Trim();
				prefs.FtpServer = dialog.server.Text.Trim();
				prefs.FtpPort = dialog.Port;
				prefs.FtpUsername = dialog.username.Text.Trim();
				prefs.FtpPassword = dialog.password.Text;
				prefs.FtpRootPath = dialog.rootPath.Text.Trim();
				prefs.WebPageTitle = dialog.title.Text.Trim();
				WebTemplate chosen = (WebTemplate)dialog.template.SelectedItem;
				prefs.WebTemplate = chosen == null || chosen.IsEmpty ? null : chosen.Name;

				// Either change restarts the publishing, which then begins anew at the given place.
				if ( manager.WebTemplate != chosen )
					manager.WebTemplate = chosen;
				else
					manager.Restart();
				bool enabled = dialog.publish.Checked && !expired;
				manager.Enabled = enabled;
				prefs.WebPublishingEnabled = enabled;
				return result;
			}
		}
	}
}
