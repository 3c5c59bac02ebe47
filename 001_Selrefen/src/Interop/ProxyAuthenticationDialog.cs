/*
 * Asks for the user name and password that the internet proxy wants, and checks at start that an internet
 * address can be reached through the proxy settings.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Selrefen.Interop
{
	public class ProxyAuthenticationDialog : Form
	{
		const int Timeout = 10000; /// Milliseconds the connection check waits for an answer.

		TextBox _Username = new TextBox();
		TextBox _Password = new TextBox();

		private ProxyAuthenticationDialog(Uri proxy)
		{
			Text = "Proxy Authentication";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(320, 132);

			Label prompt = new Label();
			prompt.Text = string.Format("The proxy server {0} needs a user name and password:", proxy.Authority);
			prompt.SetBounds(8, 8, 304, 30);
			Label username = new Label();
			username.Text = "User name:";
			username.SetBounds(8, 44, 80, 20);
			_Username.SetBounds(96, 42, 216, 20);
			Label password = new Label();
			password.Text = "Password:";
			password.SetBounds(8, 72, 80, 20);
			_Password.SetBounds(96, 70, 216, 20);
			_Password.PasswordChar = '*';
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(156, 100, 75, 24);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(237, 100, 75, 24);
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { prompt, username, _Username, password, _Password, ok, cancel });
		}

		/// <summary>
		/// Connects to the url through the proxy settings. When the proxy wants a login, asks the user for it
		/// and tries again; sets ProxySettings.ProxySettingsInvalid when the proxy cannot be reached or the user
		/// gives no login it takes. Other failures (no connection at all) leave the settings valid.
		/// </summary>
		public static void AttemptConnectionAndAuthenticate(string url)
		{
			Uri address = new Uri(url);
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			bool viaProxy = proxy != null && !proxy.IsBypassed(address);
			ProxySettings.ProxySettingsInvalid = false;
			while (true)
			{
				try
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
					request.Timeout = Timeout;
					request.GetResponse().Close();
					return;
				}
				catch (WebException e)
				{
					HttpWebResponse response = e.Response as HttpWebResponse;
					if (response != null)
						response.Close();
					if (viaProxy && response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
					{
						using (ProxyAuthenticationDialog dialog = new ProxyAuthenticationDialog(proxy.GetProxy(address)))
						{
							if (dialog.ShowDialog() == DialogResult.OK)
							{
								proxy.Credentials = new NetworkCredential(dialog._Username.Text, dialog._Password.Text);
								continue;
							}
						}
						ProxySettings.ProxySettingsInvalid = true;
					}
					else if (e.Status == WebExceptionStatus.ProxyNameResolutionFailure || (viaProxy && e.Status == WebExceptionStatus.ConnectFailure))
						ProxySettings.ProxySettingsInvalid = true;
					return;
				}
			}
		}
	}
}
