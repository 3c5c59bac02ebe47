/*
 * The second page of the camera setup wizard: the camera's name and the settings no other page
 * writes, the video size the device captures at, the warm-up time before motion is watched and
 * the noise threshold below which a pixel's change is not counted as motion. OnPageLoad copies them
 * from the camera and its device, OnPageHide writes them back; a changed video size reaches the
 * device when the manager is told of the new settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls.Wizards;
using Selrefen.Images;
using Selrefen.ObjectData;

namespace SetupPages
{
	public class GeneralPropertiesPage : Page
	{
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox cameraName;
		private System.Windows.Forms.Label sizeLabel;
		private System.Windows.Forms.ComboBox videoSize;
		private System.Windows.Forms.Label warmUpLabel;
		private System.Windows.Forms.NumericUpDown warmUp;
		private System.Windows.Forms.Label noiseLabel;
		private System.Windows.Forms.NumericUpDown noise;

		public GeneralPropertiesPage()
		{
			InitializeComponent();
			this.Image = ImageManager.LoadImage("Camera-48");
		}

		private void InitializeComponent()
		{
			this.nameLabel = new System.Windows.Forms.Label();
			this.cameraName = new System.Windows.Forms.TextBox();
			this.sizeLabel = new System.Windows.Forms.Label();
			this.videoSize = new System.Windows.Forms.ComboBox();
			this.warmUpLabel = new System.Windows.Forms.Label();
			this.warmUp = new System.Windows.Forms.NumericUpDown();
			this.noiseLabel = new System.Windows.Forms.Label();
			this.noise = new System.Windows.Forms.NumericUpDown();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(8, 15);
			this.nameLabel.Size = new System.Drawing.Size(150, 16);
			this.nameLabel.Text = "Camera name:";
			// 
			// cameraName
			// 
			this.cameraName.Location = new System.Drawing.Point(160, 12);
			this.cameraName.Name = "cameraName";
			this.cameraName.Size = new System.Drawing.Size(240, 21);
			this.cameraName.TabIndex = 0;
			// 
			// sizeLabel
			// 
			this.sizeLabel.Location = new System.Drawing.Point(8, 47);
			this.sizeLabel.Size = new System.Drawing.Size(150, 16);
			this.sizeLabel.Text = "Video size:";
			// 
			// videoSize
			// 
			this.videoSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.videoSize.Location = new System.Drawing.Point(160, 44);
			this.videoSize.Name = "videoSize";
			this.videoSize.Size = new System.Drawing.Size(120, 21);
			this.videoSize.TabIndex = 1;
			// 
			// warmUpLabel
			// 
			this.warmUpLabel.Location = new System.Drawing.Point(8, 79);
			this.warmUpLabel.Size = new System.Drawing.Size(150, 16);
			this.warmUpLabel.Text = "Warm-up time (seconds):";
			// 
			// warmUp
			// 
			this.warmUp.Location = new System.Drawing.Point(160, 76);
			this.warmUp.Maximum = new decimal(new int[] {120, 0, 0, 0});
			this.warmUp.Name = "warmUp";
			this.warmUp.Size = new System.Drawing.Size(60, 21);
			this.warmUp.TabIndex = 2;
			// 
			// noiseLabel
			// 
			this.noiseLabel.Location = new System.Drawing.Point(8, 111);
			this.noiseLabel.Size = new System.Drawing.Size(150, 16);
			this.noiseLabel.Text = "Noise threshold:";
			// 
			// noise
			// 
			this.noise.Location = new System.Drawing.Point(160, 108);
			this.noise.Maximum = new decimal(new int[] {255, 0, 0, 0});
			this.noise.Name = "noise";
			this.noise.Size = new System.Drawing.Size(60, 21);
			this.noise.TabIndex = 3;
			// 
			// GeneralPropertiesPage
			// 
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.cameraName);
			this.Controls.Add(this.sizeLabel);
			this.Controls.Add(this.videoSize);
			this.Controls.Add(this.warmUpLabel);
			this.Controls.Add(this.warmUp);
			this.Controls.Add(this.noiseLabel);
			this.Controls.Add(this.noise);
			this.Description = "Name the camera and choose the size of its video.";
			this.Name = "GeneralPropertiesPage";
			this.Title = "General Camera Settings";
			this.ResumeLayout(false);
		}

		protected override void OnPageLoad()
		{
			base.OnPageLoad();

			if(Wizard == null || Wizard.State == null) return;

			CameraSetupState state = Wizard.State as CameraSetupState;
			cameraName.Text = state.Camera.Name;
			warmUp.Value = Math.Max(warmUp.Minimum, Math.Min(warmUp.Maximum, state.Camera.WarmUpSeconds));
			noise.Value = Math.Max(noise.Minimum, Math.Min(noise.Maximum, state.Camera.NoiseThreshold));

			videoSize.Items.Clear();
			foreach(Size size in state.Device.Formats)
			{
				int index = videoSize.Items.Add(string.Format("{0} x {1}", size.Width, size.Height));
				if(size.Width == state.Device.CaptureWidth && size.Height == state.Device.CaptureHeight)
					videoSize.SelectedIndex = index;
			}
		}

		protected override void OnPageHide()
		{
			base.OnPageHide();

			if(Wizard == null || Wizard.State == null) return;

			CameraSetupState state = Wizard.State as CameraSetupState;
			if(!Utils.IsEmpty(cameraName.Text) && CameraInformation.Find(cameraName.Text) == null)
				state.Camera.Name = cameraName.Text;
			state.Camera.WarmUpSeconds = (int)warmUp.Value;
			state.Camera.NoiseThreshold = (int)noise.Value;

			if(videoSize.SelectedIndex >= 0)
			{
				int index = 0;
				foreach(Size size in state.Device.Formats)
				{
					if(index++ != videoSize.SelectedIndex)
						continue;
					state.Device.CaptureWidth = size.Width;
					state.Device.CaptureHeight = size.Height;
				}
			}
		}
	}
}
