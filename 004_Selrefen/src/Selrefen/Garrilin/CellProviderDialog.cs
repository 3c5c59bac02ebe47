/*
 * Shows a fixed modal form for a carrier name and address format, then copies the trimmed values
 * into a given CellProvider or creates a new one. The static ShowDialog disables OK first, then
 * loads any existing values. Both TextChanged handlers call UpdateButtons, so OK tracks the
 * input's validity as the user types.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Selrefen.Controls;
using Selrefen.Common;

namespace Selrefen.Garrilin
{
	public class CellProviderDialog : Selrefen.Controls.FormBase
	{
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.FastLabel fastLabel1;
		private Selrefen.Controls.FastLabel fastLabel2;
		private Selrefen.Controls.TextBoxSample provider;
		private Selrefen.Controls.TextBoxSample email;
		private Selrefen.Controls.HintManager tips;
		private Selrefen.Controls.FastLabel fastLabel3;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public CellProviderDialog()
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
			this.provider = new Selrefen.Controls.TextBoxSample();
			this.fastLabel1 = new Selrefen.Controls.FastLabel();
			this.fastLabel2 = new Selrefen.Controls.FastLabel();
			this.email = new Selrefen.Controls.TextBoxSample();
			this.tips = new Selrefen.Controls.HintManager(this.components);
			this.fastLabel3 = new Selrefen.Controls.FastLabel();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// ok
			// 
			this.ok.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 85, 96 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 5;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 167, 96 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 6;
			this.cancel.Text = "Cancel";
			// 
			// provider
			// 
			this.provider.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tips.SetHint( this.provider, "Enter the name of the cell provider" );
			this.provider.Location = new System.Drawing.Point( 55, 8 );
			this.provider.Name = "provider";
			this.provider.SampleText = "My Cell Company";
			this.provider.Size = new System.Drawing.Size( 265, 21 );
			this.provider.TabIndex = 1;
			this.provider.Text = "";
			this.provider.TextChanged += new System.EventHandler( this.provider_TextChanged );
			// 
			// fastLabel1
			// 
			this.fastLabel1.AutoSize = true;
			this.fastLabel1.Location = new System.Drawing.Point( 8, 11 );
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size( 44, 17 );
			this.fastLabel1.TabIndex = 0;
			this.fastLabel1.Text = "Provider:";
			// 
			// fastLabel2
			// 
			this.fastLabel2.AutoSize = true;
			this.fastLabel2.Location = new System.Drawing.Point( 8, 39 );
			this.fastLabel2.Name = "fastLabel2";
			this.fastLabel2.Size = new System.Drawing.Size( 63, 17 );
			this.fastLabel2.TabIndex = 2;
			this.fastLabel2.Text = "Email format:";
			// 
			// email
			// 
			this.email.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tips.SetHint( this.email, "Enter the email format for this provider" );
			this.email.Location = new System.Drawing.Point( 75, 36 );
			this.email.Name = "email";
			this.email.SampleText = "{0}@mycellcompany.com";
			this.email.Size = new System.Drawing.Size( 245, 21 );
			this.email.TabIndex = 3;
			this.email.Text = "";
			this.email.TextChanged += new System.EventHandler( this.email_TextChanged );
			// 
			// fastLabel3
			// 
			this.fastLabel3.Location = new System.Drawing.Point( 22, 61 );
			this.fastLabel3.Multiline = true;
			this.fastLabel3.Name = "fastLabel3";
			this.fastLabel3.Size = new System.Drawing.Size( 298, 28 );
			this.fastLabel3.TabIndex = 4;
			this.fastLabel3.Text = "Enter the format for the email address that will receive event notifications. Use" +
				" the text \"{0}\" for the cell phone number.";
			this.fastLabel3.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// CellProviderDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 14 );
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 328, 127 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.fastLabel3,
																	   this.email,
																	   this.fastLabel2,
																	   this.fastLabel1,
																	   this.provider,
																	   this.cancel,
																	   this.ok} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "contacts.html#contactprofile" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CellProviderDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Cellular Provider";
			this.ResumeLayout( false );
		}

		public static bool ShowDialog( ref Selrefen.ObjectData.CellProvider provider )
		{
			using ( CellProviderDialog dialog = new CellProviderDialog() )
			{
				// An empty form never raises TextChanged, so without this OK would start enabled
				// with no input.
				dialog.ok.Enabled = false;

				if ( provider != null )
				{
					dialog.provider.Text = provider.Name;
					dialog.email.Text = provider.AddressFormat;
				}

				if ( dialog.ShowDialog() != DialogResult.OK )
					return false;

				// The entry is changed in place when one was passed. Otherwise a new one replaces
				// the null ref argument.
				if ( provider != null )
				{
					provider.AddressFormat = dialog.email.Text.Trim();
					provider.Name = dialog.provider.Text.Trim();
				}
				else
				{
					provider = new Selrefen.ObjectData.CellProvider( dialog.provider.Text.Trim(), 
						dialog.email.Text.Trim() );
				}
			}

			return true;
		}

		private void provider_TextChanged(object sender, System.EventArgs e)
		{
			UpdateButtons();
		}

		private void email_TextChanged(object sender, System.EventArgs e)
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			// For example, name "Acme" with format "{0}@acme.com" enables OK, while a blank name
			// or the format "acme.com" disables it.
			ok.Enabled = 
				provider.Text.Trim() != "" &&
				email.Text.Trim() != "" &&
				Selrefen.Common.Utils.Contains( email.Text, "{0}", false );
		}
	}
}
