/*
 * Edits the subject and message that a notification schedule sends by email or to a cell phone in
 * place of the standard text; a box left empty keeps the standard text. The values are written back
 * only on OK.
 */
using System;
using System.Windows.Forms;

using Selrefen.Controls;

namespace Selrefen.Garrilin
{
	public class CustomEmailText : Selrefen.Controls.FormBase
	{
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.FastLabel subjectLabel;
		private Selrefen.Controls.FastLabel bodyLabel;
		private Selrefen.Controls.TextBoxSample subject;
		private Selrefen.Controls.TextBoxSample body;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public CustomEmailText()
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
			this.subjectLabel = new Selrefen.Controls.FastLabel();
			this.bodyLabel = new Selrefen.Controls.FastLabel();
			this.subject = new Selrefen.Controls.TextBoxSample();
			this.body = new Selrefen.Controls.TextBoxSample();
			this.help = new Selrefen.Controls.HelpManager( this.components );
			this.SuspendLayout();
			// 
			// subjectLabel
			// 
			this.subjectLabel.Location = new System.Drawing.Point( 8, 11 );
			this.subjectLabel.Name = "subjectLabel";
			this.subjectLabel.Size = new System.Drawing.Size( 56, 17 );
			this.subjectLabel.TabIndex = 0;
			this.subjectLabel.Text = "Subject:";
			// 
			// subject
			// 
			this.subject.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.subject.Location = new System.Drawing.Point( 68, 8 );
			this.subject.Name = "subject";
			this.subject.SampleText = "The standard subject";
			this.subject.Size = new System.Drawing.Size( 292, 21 );
			this.subject.TabIndex = 1;
			this.subject.Text = "";
			// 
			// bodyLabel
			// 
			this.bodyLabel.Location = new System.Drawing.Point( 8, 39 );
			this.bodyLabel.Name = "bodyLabel";
			this.bodyLabel.Size = new System.Drawing.Size( 56, 17 );
			this.bodyLabel.TabIndex = 2;
			this.bodyLabel.Text = "Message:";
			// 
			// body
			// 
			this.body.AcceptsReturn = true;
			this.body.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
				| System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.body.Location = new System.Drawing.Point( 68, 36 );
			this.body.Multiline = true;
			this.body.Name = "body";
			this.body.SampleText = "The standard message: the camera and the time of the event";
			this.body.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.body.Size = new System.Drawing.Size( 292, 120 );
			this.body.TabIndex = 3;
			this.body.Text = "";
			// 
			// ok
			// 
			this.ok.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point( 106, 164 );
			this.ok.Name = "ok";
			this.ok.TabIndex = 4;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point( 188, 164 );
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 5;
			this.cancel.Text = "Cancel";
			// 
			// CustomEmailText
			// 
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 368, 195 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
																	   this.body,
																	   this.bodyLabel,
																	   this.subject,
																	   this.subjectLabel,
																	   this.cancel,
																	   this.ok} );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl( this, "nschedules.html#messagedetail" );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomEmailText";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout( false );
		}

		/// <param name="kind">"Email" or "Cell", the kind of message the text is for</param>
		public static DialogResult ShowDialog( string kind, ref string subject, ref string body )
		{
			using ( CustomEmailText dialog = new CustomEmailText() )
			{
				dialog.Text = string.Format( "Custom {0} Text", kind );
				dialog.subject.Text = subject;
				dialog.body.Text = body;

				DialogResult result = dialog.ShowDialog();
				if ( result == DialogResult.OK )
				{
					subject = dialog.subject.Text.Trim();
					body = dialog.body.Text.Trim();
				}
				return result;
			}
		}
	}
}
