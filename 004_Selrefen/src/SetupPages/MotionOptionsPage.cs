/*
 * Lets the user tune a camera's motion detection through five sliders, a live preview and a meter
 * of current motion. Most sliders hold table indexes, not raw values: the lookup arrays turn an
 * index into a label or a stored setting. OnPageLoad copies the camera's settings into the sliders
 * and subscribes to motion events for the preview. OnPageHide unsubscribes and then writes the
 * slider values back through SaveSettings. Motion readings and the trigger marker share one scale
 * of 20 meter units per sensitivity step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Controls.Wizards;
using Selrefen.Garrilin;
using Selrefen.Images;

namespace SetupPages
{
	/// <summary>
	/// Summary description for MotionOptionsPage.
	/// </summary>
	[CreationDate("10/30/2004"), Author(Authors.SSolrelor)]
	public class MotionOptionsPage : Page
	{
		private Selrefen.Controls.FastLabel fastLabel11;
		private Selrefen.Controls.FastLabel fastLabel10;
		private Selrefen.Controls.FastLabel fastLabel1;

		private Selrefen.Controls.GelSlider motion;
		private Selrefen.Controls.GelSlider leading;
		private Selrefen.Controls.GelSlider trailing;
		private Selrefen.Controls.GelBorderPanel gelBorderPanel1;
		private Selrefen.Controls.FastImageBox preview;
		private Selrefen.Controls.GelProgress currentMotion;

		/// <summary>
		/// Indexed directly by the motion slider value, so it needs one entry for each value from 0
		/// to 10.
		/// </summary>
		private static string[] MotionLevels = new string[] {
			"very sensitive", "very sensitive", "sensitive", "sensitive", "moderately sensitive",
			"moderately sensitive", "low sensitivity", "low sensitivity", "large motion only",
			"large motion only", "large motion only" };

		/// <summary>
		/// Indexed by the finalMotion slider, whose range of 0 to 2 matches these three entries.
		/// </summary>
		private static string[] ContinuingLevels = new string[] {
			"much more sensitive", "more sensitive", "same sensitivity" };
		
		/// <summary>
		/// The trailing slider stores an index into this table, and the table entry is the number
		/// of seconds saved.
		/// </summary>
		private static int[] TrailingSeconds = new int[] {
			1, 2, 3, 4, 5, 10, 15, 30, 60 };
		/// <summary>
		/// The minimumMotion slider, ranging from 0 to 6, indexes this table, where index 0 means
		/// no minimum.
		/// </summary>
		private static double[] MinimumSeconds = new double[] {
			0, 0.5, 1, 2, 3, 4, 5 };

		private Selrefen.Controls.FastLabel leadingValue;
		private Selrefen.Controls.FastLabel trailingValue;
		private Selrefen.Controls.FastLabel motionValue;
		private Selrefen.Controls.FastLabel fastLabel3;
		private Selrefen.Controls.FastLabel finalMotionValue;
		private Selrefen.Controls.GelSlider finalMotion;

		private Selrefen.Controls.HintManager tips;
		private Selrefen.Controls.FastPanel fastPanel1;
		private Selrefen.Controls.FastPanel fastPanel2;
		private Selrefen.Controls.FastPanel fastPanel3;
		private Selrefen.Controls.FastPanel fastPanel4;
		private Selrefen.Controls.FastPanel fastPanel5;
		private Selrefen.Controls.FastLabel minimumMotionValue;
		private Selrefen.Controls.FastLabel fastLabel4;
		private Selrefen.Controls.GelSlider minimumMotion;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public MotionOptionsPage()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			this.currentMotion.SecondaryColor = Color.FromArgb(64, Color.Crimson);

			this.Image = (Image)ImageManager.LoadImage("Camera-48");

			// This must run after InitializeComponent: it replaces the designer range of 1 to 9
			// with 0 to 8, so every slider value is a valid index into TrailingSeconds.
			trailing.Minimum = 0;
			trailing.Maximum = TrailingSeconds.Length - 1;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
			this.fastLabel11 = new Selrefen.Controls.FastLabel();
			this.fastLabel10 = new Selrefen.Controls.FastLabel();
			this.leading = new Selrefen.Controls.GelSlider();
			this.trailing = new Selrefen.Controls.GelSlider();
			this.motion = new Selrefen.Controls.GelSlider();
			this.fastLabel1 = new Selrefen.Controls.FastLabel();
			this.gelBorderPanel1 = new Selrefen.Controls.GelBorderPanel();
			this.currentMotion = new Selrefen.Controls.GelProgress();
			this.preview = new Selrefen.Controls.FastImageBox();
			this.leadingValue = new Selrefen.Controls.FastLabel();
			this.trailingValue = new Selrefen.Controls.FastLabel();
			this.motionValue = new Selrefen.Controls.FastLabel();
			this.finalMotionValue = new Selrefen.Controls.FastLabel();
			this.finalMotion = new Selrefen.Controls.GelSlider();
			this.fastLabel3 = new Selrefen.Controls.FastLabel();
			this.tips = new Selrefen.Controls.HintManager(this.components);
			this.minimumMotion = new Selrefen.Controls.GelSlider();
			this.fastPanel1 = new Selrefen.Controls.FastPanel();
			this.fastPanel2 = new Selrefen.Controls.FastPanel();
			this.fastPanel3 = new Selrefen.Controls.FastPanel();
			this.fastPanel4 = new Selrefen.Controls.FastPanel();
			this.fastPanel5 = new Selrefen.Controls.FastPanel();
			this.minimumMotionValue = new Selrefen.Controls.FastLabel();
			this.fastLabel4 = new Selrefen.Controls.FastLabel();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.gelBorderPanel1.SuspendLayout();
			this.fastPanel1.SuspendLayout();
			this.fastPanel2.SuspendLayout();
			this.fastPanel3.SuspendLayout();
			this.fastPanel4.SuspendLayout();
			this.fastPanel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// fastLabel11
			// 
			this.fastLabel11.AutoSize = true;
			this.fastLabel11.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel11.Location = new System.Drawing.Point(0, 0);
			this.fastLabel11.Name = "fastLabel11";
			this.fastLabel11.Size = new System.Drawing.Size(111, 17);
			this.fastLabel11.TabIndex = 0;
			this.fastLabel11.Text = "Time after last motion: ";
			this.fastLabel11.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// fastLabel10
			// 
			this.fastLabel10.AutoSize = true;
			this.fastLabel10.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel10.Location = new System.Drawing.Point(0, 0);
			this.fastLabel10.Name = "fastLabel10";
			this.fastLabel10.Size = new System.Drawing.Size(99, 17);
			this.fastLabel10.TabIndex = 0;
			this.fastLabel10.Text = "Time before motion: ";
			this.fastLabel10.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// leading
			// 
			this.leading.GelBackColor = System.Drawing.SystemColors.Control;
			this.leading.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.leading, "#timebefore");
			this.tips.SetHint(this.leading, "Click to change the amount of time to record before the first motion is trigger" +
				"ed");
			this.leading.Location = new System.Drawing.Point(8, 26);
			this.leading.Maximum = ((long)(5));
			this.leading.Minimum = ((long)(1));
			this.leading.Name = "leading";
			this.leading.SecondaryColor = System.Drawing.Color.Empty;
			this.leading.SecondaryValue = 1;
			this.leading.Size = new System.Drawing.Size(211, 17);
			this.leading.TabIndex = 1;
			this.leading.Value = ((long)(1));
			this.leading.ValueChanged += new System.EventHandler(this.leading_ValueChanged);
			// 
			// trailing
			// 
			this.trailing.GelBackColor = System.Drawing.SystemColors.Control;
			this.trailing.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.trailing, "#timeafter");
			this.tips.SetHint(this.trailing, "Click to change how long an event continues recording after the last motion was" +
				" detected");
			this.trailing.Location = new System.Drawing.Point(9, 146);
			this.trailing.Maximum = ((long)(9));
			this.trailing.Minimum = ((long)(1));
			this.trailing.Name = "trailing";
			this.trailing.SecondaryColor = System.Drawing.Color.Empty;
			this.trailing.SecondaryValue = 1;
			this.trailing.Size = new System.Drawing.Size(211, 17);
			this.trailing.TabIndex = 7;
			this.trailing.Value = ((long)(2));
			this.trailing.ValueChanged += new System.EventHandler(this.trailing_ValueChanged);
			// 
			// motion
			// 
			this.motion.GelBackColor = System.Drawing.SystemColors.Control;
			this.motion.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.motion, "#motiontrigger");
			this.tips.SetHint(this.motion, "Click to change the motion sensitivity that triggers an event");
			this.motion.Location = new System.Drawing.Point(8, 66);
			this.motion.Maximum = ((long)(10));
			this.motion.Minimum = ((long)(0));
			this.motion.Name = "motion";
			this.motion.SecondaryColor = System.Drawing.Color.Empty;
			this.motion.SecondaryValue = 0;
			this.motion.Size = new System.Drawing.Size(211, 17);
			this.motion.TabIndex = 3;
			this.motion.Value = ((long)(0));
			this.motion.ValueChanged += new System.EventHandler(this.motion_ValueChanged);
			// 
			// fastLabel1
			// 
			this.fastLabel1.AutoSize = true;
			this.fastLabel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel1.Location = new System.Drawing.Point(0, 0);
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size(74, 17);
			this.fastLabel1.TabIndex = 0;
			this.fastLabel1.Text = "Motion trigger: ";
			this.fastLabel1.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// gelBorderPanel1
			// 
			this.gelBorderPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.Deterministic;
			this.gelBorderPanel1.BaseColor = System.Drawing.Color.LightGreen;
			this.gelBorderPanel1.Controls.Add(this.currentMotion);
			this.gelBorderPanel1.Controls.Add(this.preview);
			this.gelBorderPanel1.DockPadding.Bottom = 35;
			this.gelBorderPanel1.DockPadding.Left = 18;
			this.gelBorderPanel1.DockPadding.Right = 18;
			this.gelBorderPanel1.DockPadding.Top = 18;
			this.gelBorderPanel1.Location = new System.Drawing.Point(231, 8);
			this.gelBorderPanel1.Name = "gelBorderPanel1";
			this.gelBorderPanel1.Size = new System.Drawing.Size(336, 299);
			this.gelBorderPanel1.TabIndex = 10;
			this.gelBorderPanel1.Text = "gelBorderPanel1";
			// 
			// currentMotion
			// 
			this.currentMotion.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.currentMotion.BackColor = System.Drawing.SystemColors.Control;
			this.currentMotion.GelBackColor = System.Drawing.Color.Beige;
			this.currentMotion.GelColor = System.Drawing.Color.LightGreen;
			this.tips.SetHint(this.currentMotion, "Current motion from the camera");
			this.currentMotion.Location = new System.Drawing.Point(8, 274);
			this.currentMotion.Maximum = ((long)(200));
			this.currentMotion.Name = "currentMotion";
			this.currentMotion.SecondaryColor = System.Drawing.Color.Silver;
			this.currentMotion.SecondaryValue = 50;
			this.currentMotion.ShowSecondary = true;
			this.currentMotion.Size = new System.Drawing.Size(320, 17);
			this.currentMotion.TabIndex = 0;
			// 
			// preview
			// 
			this.preview.AutoCenter = true;
			this.preview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.preview.Image = null;
			this.preview.ImageSize = new System.Drawing.Size(0, 0);
			this.preview.Location = new System.Drawing.Point(18, 18);
			this.preview.Name = "preview";
			this.preview.Size = new System.Drawing.Size(300, 246);
			// 
			// leadingValue
			// 
			this.leadingValue.AutoSize = true;
			this.leadingValue.Dock = System.Windows.Forms.DockStyle.Left;
			this.leadingValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.leadingValue.Location = new System.Drawing.Point(99, 0);
			this.leadingValue.Name = "leadingValue";
			this.leadingValue.Size = new System.Drawing.Size(50, 17);
			this.leadingValue.TabIndex = 1;
			this.leadingValue.Text = "1 second";
			this.leadingValue.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// trailingValue
			// 
			this.trailingValue.AutoSize = true;
			this.trailingValue.Dock = System.Windows.Forms.DockStyle.Left;
			this.trailingValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.trailingValue.Location = new System.Drawing.Point(111, 0);
			this.trailingValue.Name = "trailingValue";
			this.trailingValue.Size = new System.Drawing.Size(56, 17);
			this.trailingValue.TabIndex = 1;
			this.trailingValue.Text = "2 seconds";
			this.trailingValue.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// motionValue
			// 
			this.motionValue.AutoSize = true;
			this.motionValue.Dock = System.Windows.Forms.DockStyle.Left;
			this.motionValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.motionValue.Location = new System.Drawing.Point(74, 0);
			this.motionValue.Name = "motionValue";
			this.motionValue.Size = new System.Drawing.Size(80, 17);
			this.motionValue.TabIndex = 1;
			this.motionValue.Text = "very sensitive";
			this.motionValue.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// finalMotionValue
			// 
			this.finalMotionValue.AutoSize = true;
			this.finalMotionValue.Dock = System.Windows.Forms.DockStyle.Left;
			this.finalMotionValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.finalMotionValue.Location = new System.Drawing.Point(93, 0);
			this.finalMotionValue.Name = "finalMotionValue";
			this.finalMotionValue.Size = new System.Drawing.Size(84, 17);
			this.finalMotionValue.TabIndex = 1;
			this.finalMotionValue.Text = "more sensitive";
			this.finalMotionValue.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// finalMotion
			// 
			this.finalMotion.GelBackColor = System.Drawing.SystemColors.Control;
			this.finalMotion.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.finalMotion, "#continuingmotion");
			this.tips.SetHint(this.finalMotion, "Click to change the sensitivity of the motion detection after an event has sta" +
				"rted");
			this.finalMotion.Location = new System.Drawing.Point(8, 106);
			this.finalMotion.Maximum = ((long)(2));
			this.finalMotion.Minimum = ((long)(0));
			this.finalMotion.Name = "finalMotion";
			this.finalMotion.SecondaryColor = System.Drawing.Color.Empty;
			this.finalMotion.SecondaryValue = 0;
			this.finalMotion.Size = new System.Drawing.Size(211, 17);
			this.finalMotion.TabIndex = 5;
			this.finalMotion.Value = ((long)(1));
			this.finalMotion.ValueChanged += new System.EventHandler(this.finalMotion_ValueChanged);
			// 
			// fastLabel3
			// 
			this.fastLabel3.AutoSize = true;
			this.fastLabel3.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel3.Location = new System.Drawing.Point(0, 0);
			this.fastLabel3.Name = "fastLabel3";
			this.fastLabel3.Size = new System.Drawing.Size(93, 17);
			this.fastLabel3.TabIndex = 0;
			this.fastLabel3.Text = "Continuing motion: ";
			this.fastLabel3.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// minimumMotion
			// 
			this.minimumMotion.GelBackColor = System.Drawing.SystemColors.Control;
			this.minimumMotion.GelColor = System.Drawing.Color.CornflowerBlue;
			this.help.SetHelpUrl(this.minimumMotion, "#ignoreevent");
			this.tips.SetHint(this.minimumMotion, "Click to change which events should be ignored, based on the duration of the mo" +
				"tion");
			this.minimumMotion.Location = new System.Drawing.Point(9, 186);
			this.minimumMotion.Maximum = ((long)(6));
			this.minimumMotion.Minimum = ((long)(0));
			this.minimumMotion.Name = "minimumMotion";
			this.minimumMotion.SecondaryColor = System.Drawing.Color.Empty;
			this.minimumMotion.SecondaryValue = 0;
			this.minimumMotion.Size = new System.Drawing.Size(211, 17);
			this.minimumMotion.TabIndex = 9;
			this.minimumMotion.Value = ((long)(1));
			this.minimumMotion.ValueChanged += new System.EventHandler(this.minimumMotion_ValueChanged);
			// 
			// fastPanel1
			// 
			this.fastPanel1.Controls.Add(this.trailingValue);
			this.fastPanel1.Controls.Add(this.fastLabel11);
			this.help.SetHelpUrl(this.fastPanel1, "#timeafter");
			this.fastPanel1.Location = new System.Drawing.Point(8, 128);
			this.fastPanel1.Name = "fastPanel1";
			this.fastPanel1.Size = new System.Drawing.Size(211, 17);
			this.fastPanel1.TabIndex = 6;
			// 
			// fastPanel2
			// 
			this.fastPanel2.Controls.Add(this.finalMotionValue);
			this.fastPanel2.Controls.Add(this.fastLabel3);
			this.help.SetHelpUrl(this.fastPanel2, "#continuingmotion");
			this.fastPanel2.Location = new System.Drawing.Point(9, 88);
			this.fastPanel2.Name = "fastPanel2";
			this.fastPanel2.Size = new System.Drawing.Size(211, 17);
			this.fastPanel2.TabIndex = 4;
			// 
			// fastPanel3
			// 
			this.fastPanel3.Controls.Add(this.motionValue);
			this.fastPanel3.Controls.Add(this.fastLabel1);
			this.help.SetHelpUrl(this.fastPanel3, "#motiontrigger");
			this.fastPanel3.Location = new System.Drawing.Point(8, 48);
			this.fastPanel3.Name = "fastPanel3";
			this.fastPanel3.Size = new System.Drawing.Size(211, 17);
			this.fastPanel3.TabIndex = 2;
			// 
			// fastPanel4
			// 
			this.fastPanel4.Controls.Add(this.leadingValue);
			this.fastPanel4.Controls.Add(this.fastLabel10);
			this.help.SetHelpUrl(this.fastPanel4, "#timebefore");
			this.fastPanel4.Location = new System.Drawing.Point(8, 8);
			this.fastPanel4.Name = "fastPanel4";
			this.fastPanel4.Size = new System.Drawing.Size(211, 17);
			this.fastPanel4.TabIndex = 0;
			// 
			// fastPanel5
			// 
			this.fastPanel5.Controls.Add(this.minimumMotionValue);
			this.fastPanel5.Controls.Add(this.fastLabel4);
			this.help.SetHelpUrl(this.fastPanel5, "#ignoreevent");
			this.fastPanel5.Location = new System.Drawing.Point(8, 168);
			this.fastPanel5.Name = "fastPanel5";
			this.fastPanel5.Size = new System.Drawing.Size(211, 17);
			this.fastPanel5.TabIndex = 8;
			// 
			// minimumMotionValue
			// 
			this.minimumMotionValue.AutoSize = true;
			this.minimumMotionValue.Dock = System.Windows.Forms.DockStyle.Left;
			this.minimumMotionValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.minimumMotionValue.Location = new System.Drawing.Point(137, 0);
			this.minimumMotionValue.Name = "minimumMotionValue";
			this.minimumMotionValue.Size = new System.Drawing.Size(66, 17);
			this.minimumMotionValue.TabIndex = 1;
			this.minimumMotionValue.Text = "0.5 seconds";
			this.minimumMotionValue.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// fastLabel4
			// 
			this.fastLabel4.AutoSize = true;
			this.fastLabel4.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel4.Location = new System.Drawing.Point(0, 0);
			this.fastLabel4.Name = "fastLabel4";
			this.fastLabel4.Size = new System.Drawing.Size(137, 17);
			this.fastLabel4.TabIndex = 0;
			this.fastLabel4.Text = "Ignore motion shorter than: ";
			this.fastLabel4.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// MotionOptionsPage
			// 
			this.Controls.Add(this.fastPanel5);
			this.Controls.Add(this.minimumMotion);
			this.Controls.Add(this.fastPanel4);
			this.Controls.Add(this.fastPanel3);
			this.Controls.Add(this.fastPanel2);
			this.Controls.Add(this.fastPanel1);
			this.Controls.Add(this.finalMotion);
			this.Controls.Add(this.gelBorderPanel1);
			this.Controls.Add(this.motion);
			this.Controls.Add(this.trailing);
			this.Controls.Add(this.leading);
			this.Description = "These settings allow you to customize how motion is detected on your camera.";
			this.help.SetHelpUrl(this, "setupwizard_motiondetection.html");
			this.Name = "MotionOptionsPage";
			this.Title = "Motion Detection Settings";
			this.gelBorderPanel1.ResumeLayout(false);
			this.fastPanel1.ResumeLayout(false);
			this.fastPanel2.ResumeLayout(false);
			this.fastPanel3.ResumeLayout(false);
			this.fastPanel4.ResumeLayout(false);
			this.fastPanel5.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Event handling
		protected override void OnPageLoad()
		{
			base.OnPageLoad ();

			if(Wizard == null || Wizard.State == null) return;

			CameraSetupState state = Wizard.State as CameraSetupState;
			state.Manager.CameraMotion += new CameraMotionEventHandler(OnCameraMotion);
			state.Manager.AddPreviewBox(preview, state.Device, true);

			// Apply settings
			Selrefen.ObjectData.CameraInformation cam = state.Camera;
			leading.Value = cam.LeadingSeconds;

			// Picks the first table entry at or above the stored time, so 7 seconds maps to index
			// 5, which is 10 seconds. A stored time above 60 matches nothing and leaves the slider
			// where it was.
			for(int i = 0; i < TrailingSeconds.Length; i++)
				if(cam.TrailingSeconds <= TrailingSeconds[i])
				{
					trailing.Value = i;
					break;
				}

			motion.Value = cam.MotionSensitivity;
			finalMotion.Value = cam.ContinuingMotionSensitivity;

			// This places the trigger marker on the same 0 to 200 scale as the meter, so
			// sensitivity 10 gives 200.
			currentMotion.SecondaryValue = 20 * motion.Value;

			MinimumMotion = cam.MinimumMotionTime;
		}
		protected override void OnPageHide()
		{
			base.OnPageHide ();

			if(Wizard == null || Wizard.State == null) return;

			CameraSetupState state = Wizard.State as CameraSetupState;
			state.Manager.RemovePreviewBox(preview);
			// A new delegate for the same target and method compares equal, so this removes the
			// handler added in OnPageLoad.
			state.Manager.CameraMotion -= new CameraMotionEventHandler(OnCameraMotion);

			SaveSettings();
		}

		/// <summary>
		/// Only called from OnPageHide, after the wizard state has been checked for null.
		/// </summary>
		private void SaveSettings()
		{
			CameraSetupState state = Wizard.State as CameraSetupState;
			Selrefen.ObjectData.CameraInformation cam = state.Camera;

			cam.LeadingSeconds = (int)leading.Value;
			cam.TrailingSeconds = TrailingSeconds[trailing.Value];
			cam.MotionSensitivity = (int)motion.Value;
			cam.ContinuingMotionSensitivity = (int)finalMotion.Value;
			cam.MinimumMotionTime = MinimumMotion;

			state.Manager.UpdateCameraSettings(state.Device);
		}

		private void OnCameraMotion(object sender, CameraMotionEventArgs e)
		{
			CameraSetupState state = Wizard.State as CameraSetupState;
			// The manager raises this event for every camera, so readings from other devices are
			// ignored.
			if(e.Camera != state.Device) return;

			// A reading of 2.5 becomes 50 meter units, which can then be compared with the trigger
			// marker.
			currentMotion.Value = (long)Math.Round(e.Motion * 20);
		}

		private void motion_ValueChanged(object sender, EventArgs e)
		{
			currentMotion.SecondaryValue = 20 * motion.Value;
			motionValue.Text = MotionLevels[motion.Value];
		}

		private void leading_ValueChanged(object sender, EventArgs e)
		{
			leadingValue.Text = ControlUtils.DurationText(TimeSpan.FromSeconds(leading.Value));
		}
		private void trailing_ValueChanged(object sender, EventArgs e)
		{
			trailingValue.Text = ControlUtils.DurationText(TimeSpan.FromSeconds(TrailingSeconds[trailing.Value]));
		}

		private void finalMotion_ValueChanged(object sender, EventArgs e)
		{
			finalMotionValue.Text = ContinuingLevels[finalMotion.Value];
		}

		private double MinimumMotion
		{
			get { return MinimumSeconds[minimumMotion.Value]; }
			// Only an exact match with a table entry is found; any other value, such as 1.5,
			// selects index 0, which means no limit.
			set
			{
				int ind = 0;
				for(int i = 0; i < MinimumSeconds.Length; i++)
				{
					if(value == MinimumSeconds[i])
					{
						ind = i;
						break;
					}
				}
				minimumMotion.Value = ind;
			}
		}
		private void minimumMotion_ValueChanged(object sender, EventArgs e)
		{
			// Index 0 maps to 0 seconds and is shown as no limit; any other index passes its
			// seconds value to the plural formatter.
			minimumMotionValue.Text = minimumMotion.Value == 0 ? "No limit" :
				ControlUtils.PluralText("{0} second{1}", MinimumMotion);
		}
		#endregion
	}
}
