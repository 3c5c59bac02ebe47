/*
 * A small dialog that asks for one line of text. An optional validator sees the text as it is
 * typed: while it cancels, OK stays disabled and its hint tells the user why. The text is handed
 * back only when the user confirms with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class InputForm : FormBase
	{
		private System.Windows.Forms.Label prompt;
		private System.Windows.Forms.TextBox input;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HintManager hints;
		private System.ComponentModel.IContainer components;

		private TextChangingEventHandler _Validate;

		private InputForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.prompt = new System.Windows.Forms.Label();
			this.input = new System.Windows.Forms.TextBox();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.hints = new Selrefen.Controls.HintManager(this.components);
			this.SuspendLayout();
			// 
			// prompt
			// 
			this.prompt.Location = new System.Drawing.Point(8, 8);
			this.prompt.Name = "prompt";
			this.prompt.Size = new System.Drawing.Size(284, 16);
			this.prompt.TabIndex = 0;
			// 
			// input
			// 
			this.input.Location = new System.Drawing.Point(8, 28);
			this.input.Name = "input";
			this.input.Size = new System.Drawing.Size(284, 21);
			this.input.TabIndex = 1;
			this.input.TextChanged += new System.EventHandler(this.input_TextChanged);
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(136, 60);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(75, 23);
			this.ok.TabIndex = 2;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(217, 60);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.TabIndex = 3;
			this.cancel.Text = "Cancel";
			// 
			// InputForm
			// 
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(300, 91);
			this.Controls.Add(this.prompt);
			this.Controls.Add(this.input);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.cancel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		public static bool ShowDialog( string title, string prompt, ref string text )
		{
			return ShowDialog( title, prompt, false, ref text, null );
		}

		public static bool ShowDialog( string title, string prompt, bool password, ref string text, TextChangingEventHandler validate )
		{
			using (InputForm form = new InputForm())
			{
				form.Text = title;
				form.prompt.Text = prompt;
				if (password)
					form.input.PasswordChar = '*';
				form._Validate = validate;
				form.input.Text = text;
				form.ValidateInput();

				if (form.ShowDialog() != DialogResult.OK)
					return false;

				text = form.input.Text;
				return true;
			}
		}

		private void input_TextChanged( object sender, EventArgs e )
		{
			ValidateInput();
		}

		private void ValidateInput()
		{
			if (_Validate == null)
				return;
			TextChangingEventArgs e = new TextChangingEventArgs( input.Text, null );
			_Validate( this, e );
			ok.Enabled = !e.Cancel;
			hints.SetHint( input, e.HintMessage );
		}
	}
}
