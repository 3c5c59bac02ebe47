/*
 * Collects a problem description and an optional contact address, then sends them as an
 * ErrorReport together with the licence key and an Ethernet MAC address. Whether a send is running
 * is tracked by _Report, which is non-null while one is in progress, and by _Done, which is set
 * after a successful send. The single action button starts, cancels or closes the dialog depending
 * on those two fields. Progress and completion events from the report update the bar and the
 * remaining-time text, which is estimated from _Timer.
 */
using System;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

using Microsoft.Win32;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Interop;

namespace ErrorReporting
{
	public class ReportingDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button action;
		private System.Windows.Forms.Label details;
		private System.Windows.Forms.ProgressBar progress;
		private System.Windows.Forms.TextBox emailAddress;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox sendFollowup;
		private TextBoxSample message;
		private System.Windows.Forms.Label label2;
		private Selrefen.Controls.HelpManager help;
		private System.Windows.Forms.Label descriptionRequired;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Holds the report that is currently being sent, and is null when no send is in progress.
		/// </summary>
		private ErrorReport          _Report;
		/// <summary>
		/// Restarted on each send; the progress handler uses its elapsed time to estimate how long
		/// the rest of the upload will take.
		/// </summary>
		private PerformanceTimer _Timer;
		private bool                  _Done;

		// ---

		public ReportingDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Pre-fills the contact address; its TextChanged handler then decides whether the
			// follow-up box is checked.
			_Timer = new PerformanceTimer();
			emailAddress.Text = GetEmail();

			HelpManager.HelpFile = "Garrilin.chm";
			Icon = new Icon(GetType(), "ErrorReporting.ico");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (_Report != null)
					CloseReport();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label2 = new System.Windows.Forms.Label();
			this.progress = new System.Windows.Forms.ProgressBar();
			this.action = new System.Windows.Forms.Button();
			this.details = new System.Windows.Forms.Label();
			this.emailAddress = new System.Windows.Forms.TextBox();
			this.message = new Selrefen.Controls.TextBoxSample();
			this.sendFollowup = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.descriptionRequired = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label2
			// 
			this.label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(436, 21);
			this.label2.TabIndex = 0;
			this.label2.Text = "Please enter a brief message or description of the problem:";
			// 
			// progress
			// 
			this.progress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progress.Location = new System.Drawing.Point(8, 239);
			this.progress.Name = "progress";
			this.progress.Size = new System.Drawing.Size(436, 19);
			this.progress.TabIndex = 4;
			this.progress.Visible = false;
			// 
			// action
			// 
			this.action.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.action.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.action.Location = new System.Drawing.Point(189, 286);
			this.action.Name = "action";
			this.action.TabIndex = 6;
			this.action.Text = "Start";
			this.action.Click += new System.EventHandler(this.action_Click);
			// 
			// details
			// 
			this.details.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.details.Location = new System.Drawing.Point(8, 258);
			this.details.Name = "details";
			this.details.Size = new System.Drawing.Size(436, 21);
			this.details.TabIndex = 5;
			this.details.Text = "Click Start to send the error report to the Garrilin team.";
			this.details.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// emailAddress
			// 
			this.emailAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.emailAddress.Enabled = false;
			this.emailAddress.Location = new System.Drawing.Point(216, 209);
			this.emailAddress.Name = "emailAddress";
			this.emailAddress.Size = new System.Drawing.Size(210, 21);
			this.emailAddress.TabIndex = 3;
			this.emailAddress.Text = "";
			this.emailAddress.TextChanged += new System.EventHandler(this.emailAddress_TextChanged);
			// 
			// message
			// 
			this.message.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.message.Location = new System.Drawing.Point(8, 27);
			this.message.MaxLength = 2048;
			this.message.Multiline = true;
			this.message.Name = "message";
			this.message.SampleText = "Enter a brief message here.";
			this.message.Size = new System.Drawing.Size(436, 135);
			this.message.TabIndex = 1;
			this.message.Text = "";
			this.message.TextChanged += new System.EventHandler(this.message_TextChanged);
			// 
			// sendFollowup
			// 
			this.sendFollowup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sendFollowup.Enabled = false;
			this.sendFollowup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.sendFollowup.Location = new System.Drawing.Point(8, 186);
			this.sendFollowup.Name = "sendFollowup";
			this.sendFollowup.Size = new System.Drawing.Size(436, 19);
			this.sendFollowup.TabIndex = 2;
			this.sendFollowup.Text = "I would like the Garrilin team to contact me regarding this problem.";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.AutoSize = true;
			this.label1.Enabled = false;
			this.label1.Location = new System.Drawing.Point(21, 212);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(190, 17);
			this.label1.TabIndex = 2;
			this.label1.Text = "Send follow-up email to this address:";
			// 
			// descriptionRequired
			// 
			this.descriptionRequired.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionRequired.Location = new System.Drawing.Point(8, 166);
			this.descriptionRequired.Name = "descriptionRequired";
			this.descriptionRequired.Size = new System.Drawing.Size(436, 18);
			this.descriptionRequired.TabIndex = 7;
			this.descriptionRequired.Text = "The Garrilin team will not be able to follow up on this report without a descript" +
				"ion.";
			// 
			// ReportingDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(452, 317);
			this.Controls.Add(this.descriptionRequired);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.message);
			this.Controls.Add(this.emailAddress);
			this.Controls.Add(this.sendFollowup);
			this.Controls.Add(this.details);
			this.Controls.Add(this.action);
			this.Controls.Add(this.progress);
			this.Controls.Add(this.label2);
			this.DockPadding.All = 8;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.help.SetHelpUrl(this, "Troubleshoot.html#ErrorReport");
			this.MaximizeBox = false;
			this.Name = "ReportingDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Garrilin Error Reporting";
			this.ResumeLayout(false);

		}
		#endregion

		// ---

		private void action_Click(object sender, System.EventArgs e)
		{
			// _Done takes priority, so after a successful send the button only closes the dialog.
			if (_Done) {
				Close();
			} else {
				if (_Report != null)
					CancelReport();
				else 
					SendReport();
			}
		}

		private void CancelReport()
		{
			action.Text = "Start";
			details.Text = "Click Start to send the error report to the Garrilin development team.";
			progress.Value = 0;
			progress.Visible = false;

			CloseReport();
		}

		private void CloseReport()
		{
			// Clears the field before tearing the report down, so a later click starts a new send
			// rather than cancelling this one. The handlers are removed before Cancel, so no
			// further progress or completion events reach this form, and any failure during
			// teardown is ignored.
			ErrorReport r = _Report;
			_Report = null;
			try {
				r.SendProgress -= new PostProgressEventHandler(OnSendProgress);
				r.SendComplete -= new ErrorReportEventHandler(OnSendComplete);
				r.Cancel();
				r.Dispose();
			} catch {}
		}

		private void SendReport()
		{
			_Timer.Start();

			action.Text = "Cancel";
			details.Text = "Preparing report...";
			progress.Value = 0;
			progress.Visible = true;
			// Repaints immediately so that the Cancel caption and the empty progress bar show
			// before the report is built and sent.
			Update();

			_Report = new ErrorReport();
			_Report.SendProgress += new PostProgressEventHandler(OnSendProgress);
			_Report.SendComplete += new ErrorReportEventHandler(OnSendComplete);
			// The address is sent only when the follow-up box is checked; otherwise null is
			// passed.
			_Report.Send(sendFollowup.Checked ? emailAddress.Text : null, message.Text, GetKey(), GetMac());		
		}

		private string GetEmail()
		{
			try {
				string userEmail = null;

				// First look in the registry for what the user supplied on the Garrilin registration portion
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Selrefen\\Garrilin\\1.0\\Registration", false)) {
					if (k != null)
						userEmail = (string)k.GetValue("Email Address");
				}

				// Uses the registered address if there is one; otherwise it returns the first mail
				// account found. With no accounts, or on any error, the result is null.
				if (!Utils.IsEmpty(userEmail))
					return userEmail;
				else {
					foreach (EmailAccountSettings settings in EmailAccountSettings.FindAll())
						return settings.EmailAddress;
				}
			} catch {}
			return null;
		}

		private string GetKey()
		{
			try {
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Selrefen\\Garrilin\\1.0\\Registration", false)) {
					if (k == null)
						return null;
					return (string)k.GetValue("License Key");
				}
			} catch {}
			return null;
		}

		private string GetMac()
		{
			try {
				ManagementObjectSearcher s;
				s = new ManagementObjectSearcher("select * from win32_networkadapter");
				foreach (ManagementObject o in s.Get()) {
					// Returns the MAC of the first adapter that has a connection ID, reports the
					// type "Ethernet 802.3" and has an address. Returns null if no adapter matches
					// or the query fails.
					if (o["NetConnectionID"] == null) continue;
					object o2 = o["AdapterType"];
					if (o2 == null || o2.ToString() != "Ethernet 802.3") continue;
					object o3 = o["MACAddress"];
					if (o3 != null)
						return o3.ToString();
				}				
			} catch {}
			return null;
		}

		private void OnSendProgress(object sender, PostProgressEventArgs e)
		{
			TimeSpan ttl = _Timer.Elapsed;
			// Example: 2500 of 10000 bytes sent after 4000 ms gives 25 percent and an estimate of
			// 4000 × 7500 / 2500 = 12000 ms, which is shown as 12 seconds.
			int percent = 100 * e.Position / e.Total;
			progress.Value = percent;
			if (e.Position > 0) {
				double eta = ttl.TotalMilliseconds * (e.Total - e.Position) / e.Position;
				details.Text = string.Format("{0} of {1} bytes sent; about {2} remaining", e.Position, e.Total, MsToString(eta));
			} else
				details.Text = string.Format("{0} of {1} bytes sent", e.Position, e.Total);
		}

		private string MsToString(double milliseconds)
		{
			TimeSpan span = TimeSpan.FromMilliseconds(milliseconds);
			// The thresholds are strict, so 90 s gives TotalMinutes 1.5 and rounds to 2 minutes,
			// exactly 60 s is shown as 60 seconds, and anything of 1 s or less is shown as "0
			// seconds".
			if (span.TotalHours > 1)
				return ControlUtils.PluralText("{0} hour{1}", Math.Round(span.TotalHours));
			if (span.TotalMinutes > 1)
				return ControlUtils.PluralText("{0} minute{1}", Math.Round(span.TotalMinutes));
			if (span.TotalSeconds > 1)
				return ControlUtils.PluralText("{0} second{1}", Math.Round(span.TotalSeconds));
			return "0 seconds";
		}

		private void OnSendComplete(object sender, ErrorReportEventArgs e)
		{
			if (e.Succeeded) {
				// Releases the finished report, then disables every input and sets _Done, so the
				// button can only close the dialog.
				CloseReport();

				_Done = true;
				progress.Value = 100;
				label2.Enabled = false;
				message.Enabled = false;
				descriptionRequired.Visible = false;
				sendFollowup.Enabled = false;
				label1.Enabled = false;
				emailAddress.Enabled = false;
				details.Text = "Successfully sent error report.";
				action.Text = "Close";				
			} else {
				MessageBox.Show("Report failed: " + e.Exception.Message, "Error Report Failed");

				// Resets the dialog to its Start state so the user can try again.
				CloseReport();
				action.Text = "Start";
				details.Text = "Click Start to send the error report to the Garrilin development team.";
				progress.Value = 0;
				progress.Visible = false;
			}		
		}

		private bool IsValidEmail
		{
			get {
				return !Utils.IsEmpty(emailAddress.Text);
			}
		}
		private bool IsValidDescription
		{
			get {
				string s = message.Text.Trim();
				// The description must be more than 10 characters after trimming; for example,
				// "help" fails.
				return s != null && s.Length > 10;
			}
		}

		private void emailAddress_TextChanged(object sender, System.EventArgs e)
		{
			// Checks the follow-up box automatically whenever both the address and the description
			// are valid, and unchecks it when either is not.
			sendFollowup.Checked = IsValidEmail && IsValidDescription;
		}

		private void message_TextChanged(object sender, System.EventArgs e)
		{
			bool b = IsValidDescription;
			sendFollowup.Enabled = b;
			label1.Enabled = b;
			emailAddress.Enabled = b;
			// Without a valid description, the follow-up box is unchecked and the warning is shown
			// again; with one, the warning is blanked.
			if (!b) {
				descriptionRequired.Text = "The Garrilin team will not be able to follow up on this report without a description.";
				sendFollowup.Checked = false;
			} else
				descriptionRequired.Text = "";
		}
	}
}
