/*
 * Asks for a Garrilin server's name and the user name and password to log in to it with, above the
 * reason the last login failed when there is one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Controls;

namespace Garrilin.Remote
{
	public class LoginForm : FormBase
	{
		private Label message;
		private Label hostLabel;
		private TextBox host;
		private Label userNameLabel;
		private TextBox userName;
		private Label passwordLabel;
		private TextBox password;
		private Button ok;
		private Button cancel;

		public LoginForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.message = new Label();
			this.hostLabel = new Label();
			this.host = new TextBox();
			this.userNameLabel = new Label();
			this.userName = new TextBox();
			this.passwordLabel = new Label();
			this.password = new TextBox();
			this.ok = new Button();
			this.cancel = new Button();
			this.SuspendLayout();
			this.message.SetBounds(8, 8, 304, 44);
			this.hostLabel.Text = "Garrilin server:";
			this.hostLabel.SetBounds(8, 62, 96, 20);
			this.host.SetBounds(104, 60, 208, 20);
			this.host.TabIndex = 0;
			this.userNameLabel.Text = "User name:";
			this.userNameLabel.SetBounds(8, 90, 96, 20);
			this.userName.SetBounds(104, 88, 208, 20);
			this.userName.TabIndex = 1;
			this.passwordLabel.Text = "Password:";
			this.passwordLabel.SetBounds(8, 118, 96, 20);
			this.password.SetBounds(104, 116, 208, 20);
			this.password.PasswordChar = '*';
			this.password.TabIndex = 2;
			this.ok.Text = "Connect";
			this.ok.DialogResult = DialogResult.OK;
			this.ok.SetBounds(156, 148, 75, 24);
			this.ok.TabIndex = 3;
			this.cancel.Text = "Cancel";
			this.cancel.DialogResult = DialogResult.Cancel;
			this.cancel.SetBounds(237, 148, 75, 24);
			this.cancel.TabIndex = 4;
			this.AcceptButton = this.ok;
			this.CancelButton = this.cancel;
			this.ClientSize = new Size(320, 180);
			this.Controls.AddRange(new Control[] { this.message, this.hostLabel, this.host, this.userNameLabel, this.userName, this.passwordLabel, this.password, this.ok, this.cancel });
			this.Font = new Font("Tahoma", 8.25F);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Connect to Garrilin";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the values given, with the message when it is not null. Returns false when cancelled;
		/// otherwise true, with the values entered and the password as typed.
		/// </summary>
		public static bool ShowDialog(string message, ref string host, ref string userName, ref string password)
		{
			using(LoginForm form = new LoginForm())
			{
				form.message.Text = message;
				form.host.Text = host;
				form.userName.Text = userName;
				form.password.Text = password;
				if(form.host.Text.Length > 0 && form.userName.Text.Length > 0)
					form.ActiveControl = form.password;

				if(form.ShowDialog() != DialogResult.OK)
					return false;

				host = form.host.Text.Trim();
				userName = form.userName.Text.Trim();
				password = form.password.Text;
				return true;
			}
		}
	}
}
