/*
 * Edits one camera's web publishing settings as a wizard page that shares a CameraSetupState
 * object with the other wizard pages through Wizard.State. OnPageLoad copies the camera's stored
 * values into the controls, and OnPageHide writes the controls back to the camera. Each slider
 * holds an index into a fixed TimeSpan table, and the stored values are milliseconds. Every slider
 * change calls UpdateCaptions, which rewrites the bold captions beside the sliders.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Sounds;
using Selrefen.Controls;
using Selrefen.Controls.Wizards;
using Selrefen.Common;
using Selrefen.Images;

namespace SetupPages
{
	[Author(Authors.Colin), CreationDate("1/9/2006")]
	public class CameraWebPublishingPage : Page
	{
		private FastPanel fastPanel15;
		private GelSlider events;
		private FastPanel fastPanel2;
		private FastLabel fastLabel7;
		private GelSlider liveImageTime;
		private FastPanel fastPanel3;
		private FastLabel fastLabel8;
		private TextBox cameraFolderName;
		private FastLabel fastLabel3;
		private FastLabel eventsLabel;
		private FastLabel liveImageTimeLabel;
		private FastLabel snapshotTimeLabel;
		private FastLabel eventsPrefix;
		private CheckBox publishingEnabled;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The liveImageTime slider index selects an entry here. Index 9 is 10 seconds and index 11
		/// is 60 seconds.
		/// </summary>
		private System.TimeSpan[] LiveTimes = new System.TimeSpan[] { 
																	TimeSpan.FromSeconds(1),
																	TimeSpan.FromSeconds(2),
																	TimeSpan.FromSeconds(3),
																	TimeSpan.FromSeconds(4),
																	TimeSpan.FromSeconds(5),
																	TimeSpan.FromSeconds(6),
																	TimeSpan.FromSeconds(7),
																	TimeSpan.FromSeconds(8),
																	TimeSpan.FromSeconds(9),
																	TimeSpan.FromSeconds(10),
																	TimeSpan.FromSeconds(30),
																	TimeSpan.FromSeconds(60)
																};

		/// <summary>
		/// This array runs parallel to SnapshotTimes: the same index gives the caption and the
		/// duration, so both arrays must keep the same length and order. Each caption follows the
		/// text "Save a snapshot every ".
		/// </summary>
		private string[] SnapshotLabels = new string[] {
														   "10 seconds",
														   "30 seconds",
														   "minute",
														   "10 minutes",
														   "half hour",
														   "hour"
													   };
		private System.TimeSpan[] SnapshotTimes = new System.TimeSpan[] { 
																	TimeSpan.FromSeconds(10),
																	TimeSpan.FromSeconds(30),
																	TimeSpan.FromMinutes(1),
																	TimeSpan.FromMinutes(10),
																	TimeSpan.FromMinutes(30),
																	TimeSpan.FromHours(1)
																};
		private GelSlider snapshotTime;

		public CameraWebPublishingPage()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Set the image.
			this.Image = (Image) ImageManager.LoadImage("Camera-48");

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.publishingEnabled = new System.Windows.Forms.CheckBox();
			this.fastPanel15 = new Selrefen.Controls.FastPanel();
			this.eventsLabel = new Selrefen.Controls.FastLabel();
			this.eventsPrefix = new Selrefen.Controls.FastLabel();
			this.events = new Selrefen.Controls.GelSlider();
			this.fastPanel2 = new Selrefen.Controls.FastPanel();
			this.liveImageTimeLabel = new Selrefen.Controls.FastLabel();
			this.fastLabel7 = new Selrefen.Controls.FastLabel();
			this.liveImageTime = new Selrefen.Controls.GelSlider();
			this.fastPanel3 = new Selrefen.Controls.FastPanel();
			this.snapshotTimeLabel = new Selrefen.Controls.FastLabel();
			this.fastLabel8 = new Selrefen.Controls.FastLabel();
			this.snapshotTime = new Selrefen.Controls.GelSlider();
			this.cameraFolderName = new System.Windows.Forms.TextBox();
			this.fastLabel3 = new Selrefen.Controls.FastLabel();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.fastPanel15.SuspendLayout();
			this.fastPanel2.SuspendLayout();
			this.fastPanel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// publishingEnabled
			// 
			this.publishingEnabled.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.publishingEnabled, "#camerawebenable");
			this.publishingEnabled.Location = new System.Drawing.Point(8, 8);
			this.publishingEnabled.Name = "publishingEnabled";
			this.publishingEnabled.Size = new System.Drawing.Size(288, 24);
			this.publishingEnabled.TabIndex = 0;
			this.publishingEnabled.Text = "Enable web publishing for this camera";
			// 
			// fastPanel15
			// 
			this.fastPanel15.Controls.Add(this.eventsLabel);
			this.fastPanel15.Controls.Add(this.eventsPrefix);
			this.help.SetHelpUrl(this.fastPanel15, "#cameraeventupdate");
			this.fastPanel15.Location = new System.Drawing.Point(25, 81);
			this.fastPanel15.Name = "fastPanel15";
			this.fastPanel15.Size = new System.Drawing.Size(282, 17);
			this.fastPanel15.TabIndex = 3;
			// 
			// eventsLabel
			// 
			this.eventsLabel.AutoSize = true;
			this.eventsLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eventsLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.eventsLabel.Location = new System.Drawing.Point(64, 0);
			this.eventsLabel.Name = "eventsLabel";
			this.eventsLabel.Size = new System.Drawing.Size(218, 16);
			this.eventsLabel.TabIndex = 1;
			this.eventsLabel.Text = "25 events";
			this.eventsLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// eventsPrefix
			// 
			this.eventsPrefix.AutoSize = true;
			this.eventsPrefix.Dock = System.Windows.Forms.DockStyle.Left;
			this.eventsPrefix.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.eventsPrefix.Location = new System.Drawing.Point(0, 0);
			this.eventsPrefix.Name = "eventsPrefix";
			this.eventsPrefix.Size = new System.Drawing.Size(64, 17);
			this.eventsPrefix.TabIndex = 0;
			this.eventsPrefix.Text = "Publish up to ";
			this.eventsPrefix.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// events
			// 
			this.events.GelBackColor = System.Drawing.Color.Beige;
			this.events.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.events, "#cameraeventupdate");
			this.events.Location = new System.Drawing.Point(25, 103);
			this.events.Maximum = ((System.Int64)(25));
			this.events.Minimum = ((System.Int64)(0));
			this.events.Name = "events";
			this.events.SecondaryColor = System.Drawing.Color.LightGreen;
			this.events.SecondaryValue = 0;
			this.events.ShowSecondary = true;
			this.events.Size = new System.Drawing.Size(282, 17);
			this.events.TabIndex = 4;
			this.events.Value = ((System.Int64)(25));
			this.events.ValueChanged += new System.EventHandler(this.events_ValueChanged);
			// 
			// fastPanel2
			// 
			this.fastPanel2.Controls.Add(this.liveImageTimeLabel);
			this.fastPanel2.Controls.Add(this.fastLabel7);
			this.help.SetHelpUrl(this.fastPanel2, "#cameraliveupdate");
			this.fastPanel2.Location = new System.Drawing.Point(25, 34);
			this.fastPanel2.Name = "fastPanel2";
			this.fastPanel2.Size = new System.Drawing.Size(282, 17);
			this.fastPanel2.TabIndex = 1;
			// 
			// liveImageTimeLabel
			// 
			this.liveImageTimeLabel.AutoSize = true;
			this.liveImageTimeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.liveImageTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.liveImageTimeLabel.Location = new System.Drawing.Point(138, 0);
			this.liveImageTimeLabel.Name = "liveImageTimeLabel";
			this.liveImageTimeLabel.Size = new System.Drawing.Size(144, 16);
			this.liveImageTimeLabel.TabIndex = 1;
			this.liveImageTimeLabel.Text = "10 seconds";
			this.liveImageTimeLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// fastLabel7
			// 
			this.fastLabel7.AutoSize = true;
			this.fastLabel7.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fastLabel7.Location = new System.Drawing.Point(0, 0);
			this.fastLabel7.Name = "fastLabel7";
			this.fastLabel7.Size = new System.Drawing.Size(138, 17);
			this.fastLabel7.TabIndex = 0;
			this.fastLabel7.Text = "Update the live image every ";
			this.fastLabel7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// liveImageTime
			// 
			this.liveImageTime.GelBackColor = System.Drawing.Color.Beige;
			this.liveImageTime.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.liveImageTime, "#cameraliveupdate");
			this.liveImageTime.Location = new System.Drawing.Point(25, 56);
			this.liveImageTime.Maximum = ((System.Int64)(11));
			this.liveImageTime.Minimum = ((System.Int64)(0));
			this.liveImageTime.Name = "liveImageTime";
			this.liveImageTime.SecondaryColor = System.Drawing.Color.LightGreen;
			this.liveImageTime.SecondaryValue = 0;
			this.liveImageTime.Size = new System.Drawing.Size(282, 17);
			this.liveImageTime.TabIndex = 2;
			this.liveImageTime.Value = ((System.Int64)(9));
			this.liveImageTime.ValueChanged += new System.EventHandler(this.liveImageTime_ValueChanged);
			// 
			// fastPanel3
			// 
			this.fastPanel3.Controls.Add(this.snapshotTimeLabel);
			this.fastPanel3.Controls.Add(this.fastLabel8);
			this.help.SetHelpUrl(this.fastPanel3, "#camerasnapshot");
			this.fastPanel3.Location = new System.Drawing.Point(25, 128);
			this.fastPanel3.Name = "fastPanel3";
			this.fastPanel3.Size = new System.Drawing.Size(282, 17);
			this.fastPanel3.TabIndex = 5;
			// 
			// snapshotTimeLabel
			// 
			this.snapshotTimeLabel.AutoSize = true;
			this.snapshotTimeLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.snapshotTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.snapshotTimeLabel.Location = new System.Drawing.Point(114, 0);
			this.snapshotTimeLabel.Name = "snapshotTimeLabel";
			this.snapshotTimeLabel.Size = new System.Drawing.Size(168, 16);
			this.snapshotTimeLabel.TabIndex = 1;
			this.snapshotTimeLabel.Text = "minute";
			this.snapshotTimeLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// fastLabel8
			// 
			this.fastLabel8.AutoSize = true;
			this.fastLabel8.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel8.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fastLabel8.Location = new System.Drawing.Point(0, 0);
			this.fastLabel8.Name = "fastLabel8";
			this.fastLabel8.Size = new System.Drawing.Size(114, 17);
			this.fastLabel8.TabIndex = 0;
			this.fastLabel8.Text = "Save a snapshot every ";
			this.fastLabel8.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// snapshotTime
			// 
			this.snapshotTime.GelBackColor = System.Drawing.Color.Beige;
			this.snapshotTime.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.snapshotTime, "#camerasnapshot");
			this.snapshotTime.Location = new System.Drawing.Point(25, 150);
			this.snapshotTime.Maximum = ((System.Int64)(5));
			this.snapshotTime.Minimum = ((System.Int64)(0));
			this.snapshotTime.Name = "snapshotTime";
			this.snapshotTime.SecondaryColor = System.Drawing.Color.LightGreen;
			this.snapshotTime.SecondaryValue = 0;
			this.snapshotTime.ShowSecondary = true;
			this.snapshotTime.Size = new System.Drawing.Size(282, 17);
			this.snapshotTime.TabIndex = 6;
			this.snapshotTime.Value = ((System.Int64)(2));
			this.snapshotTime.ValueChanged += new System.EventHandler(this.snapshotTime_ValueChanged);
			// 
			// cameraFolderName
			// 
			this.help.SetHelpUrl(this.cameraFolderName, "#camerawebfolder");
			this.cameraFolderName.Location = new System.Drawing.Point(130, 180);
			this.cameraFolderName.MaxLength = 64;
			this.cameraFolderName.Name = "cameraFolderName";
			this.cameraFolderName.Size = new System.Drawing.Size(178, 21);
			this.cameraFolderName.TabIndex = 8;
			this.cameraFolderName.Text = "Camera1";
			this.cameraFolderName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cameraFolderName_KeyPress);
			// 
			// fastLabel3
			// 
			this.fastLabel3.AutoSize = true;
			this.fastLabel3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.help.SetHelpUrl(this.fastLabel3, "#camerawebfolder");
			this.fastLabel3.Location = new System.Drawing.Point(25, 181);
			this.fastLabel3.Name = "fastLabel3";
			this.fastLabel3.Size = new System.Drawing.Size(101, 17);
			this.fastLabel3.TabIndex = 7;
			this.fastLabel3.Text = "Publish to this folder:";
			// 
			// CameraWebPublishingPage
			// 
			this.Controls.Add(this.fastLabel3);
			this.Controls.Add(this.cameraFolderName);
			this.Controls.Add(this.fastPanel3);
			this.Controls.Add(this.snapshotTime);
			this.Controls.Add(this.fastPanel2);
			this.Controls.Add(this.liveImageTime);
			this.Controls.Add(this.fastPanel15);
			this.Controls.Add(this.events);
			this.Controls.Add(this.publishingEnabled);
			this.Description = "The following settings will affect how your camera appears on the web pages genera" +
				"ted by Garrilin.";
			this.DockPadding.All = 8;
			this.help.SetHelpUrl(this, "setupwizard_webpublishing.html");
			this.Name = "CameraWebPublishingPage";
			this.Title = "Camera Web Publishing";
			this.fastPanel15.ResumeLayout(false);
			this.fastPanel2.ResumeLayout(false);
			this.fastPanel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The slider maximums are taken from the table lengths, so any index chosen by the loops
		/// below stays inside its table.
		/// </summary>
		protected override void OnPageLoad()
		{
			CameraSetupState s = this.Wizard.State as CameraSetupState;

			this.snapshotTime.Maximum = SnapshotTimes.Length -1;
			this.liveImageTime.Maximum = LiveTimes.Length - 1;

			this.publishingEnabled.Checked = s.Camera.PublishingEnabled;
			this.cameraFolderName.Text = s.Camera.PublishingFolder;

			bool found = false;
			for(int i = 0; i < SnapshotTimes.Length; i++)
			{
				// A stored value only matches an exact table entry. For example, 60000 matches
				// TimeSpan.FromMinutes(1) at index 2, but 45000 matches nothing and falls to the
				// default below.
				found = (int) SnapshotTimes[i].TotalMilliseconds == s.Camera.DelayBetweenSnapshots;
				if(found)
				{
					this.snapshotTime.Value = i;
					break;
				}
			}

			// if it was not found, default
			if(!found)
			{
				// Index 2 is one minute.
				this.snapshotTime.Value = 2;
			}
			
			// for the live image time
			found = false;
			for(int i = 0; i < LiveTimes.Length; i++)
			{
				found = (int) LiveTimes[i].TotalMilliseconds == s.Camera.LiveImageRefreshTime;
				if(found)
				{
					this.liveImageTime.Value = i;
					break;
				}
			}

			// if it was not found, default
			if(!found)
			{
				// Index 9 is 10 seconds.
				this.liveImageTime.Value = 9;
			}

			// The designer limits this slider to the range 0 to 25.
			this.events.Value = s.Camera.EventPublishCount;

			base.OnPageLoad ();
		}

		/// <summary>
		/// Each slider index is turned back into milliseconds through its table. For example,
		/// liveImageTime at 10 gives 30 seconds, which is stored as 30000.
		/// </summary>
		protected override  void OnPageHide()
		{
			CameraSetupState s = this.Wizard.State as CameraSetupState;

			s.Camera.PublishingEnabled = this.publishingEnabled.Checked;
			s.Camera.PublishingFolder = this.cameraFolderName.Text;
			s.Camera.EventPublishCount = (int) this.events.Value;
			s.Camera.DelayBetweenSnapshots = (int) SnapshotTimes[this.snapshotTime.Value].TotalMilliseconds;
			s.Camera.LiveImageRefreshTime = (int) LiveTimes[this.liveImageTime.Value].TotalMilliseconds;
			
			base.OnPageHide ();
		}

		/// <summary>
		/// This method rebuilds all three captions from the current slider values. The first two
		/// pass a number to a format string with a {1} slot that follows the noun.
		/// </summary>
		private void UpdateCaptions()
		{
			this.liveImageTimeLabel.Text = 
				ControlUtils.PluralText("{0} second{1}", LiveTimes[this.liveImageTime.Value].TotalSeconds);


			// When the count is zero, the caption reads "Publish no events" instead of "Publish up
			// to 0 events".
			if(this.events.Value == 0)
			{
				this.eventsPrefix.Text = "Publish ";
				this.eventsLabel.Text = "no events";
			}
			else
			{
				this.eventsPrefix.Text = "Publish up to ";
				this.eventsLabel.Text = ControlUtils.PluralText("{0} event{1}", this.events.Value);
			}

			// For example, index 3 shows "10 minutes".
			this.snapshotTimeLabel.Text = SnapshotLabels[this.snapshotTime.Value];

		}

		private void liveImageTime_ValueChanged(object sender, System.EventArgs e)
		{
			UpdateCaptions();
		}

		private void events_ValueChanged(object sender, System.EventArgs e)
		{
			UpdateCaptions();
		}

		private void snapshotCount_ValueChanged(object sender, System.EventArgs e)
		{
			UpdateCaptions();
		}

		private void snapshotTime_ValueChanged(object sender, System.EventArgs e)
		{
			this.UpdateCaptions();
		}

		/// <summary>
		/// Only letters, digits and backspace (character 8) get through. Setting Handled drops any
		/// other key before it reaches the text box.
		/// </summary>
		private void cameraFolderName_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// if they press in a character that is not a letter or digit, discard it.
			if(!Char.IsLetterOrDigit(e.KeyChar) &&
				e.KeyChar != 8) // accept backspace
			{
				e.Handled = true;
			}
		}
	}
}
