/*
 * Builds the closing page of a camera setup wizard, where a label filling the padded page shows
 * the completion message. The page's image, title, description and help link are set on the base
 * wizard page, and the constructor must run InitializeComponent first because it creates the label
 * that the constructor then rewrites.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;

namespace SetupPages
{
	[CreationDate("10/30/2004")]
	[Author(Authors.MelviTec)]
	public class FinishPage : Selrefen.Controls.Wizards.Page
	{
		private System.Windows.Forms.Label label1;
		private Selrefen.Controls.HelpManager help;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FinishPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			base.Image = (Image)Selrefen.Images.ImageManager.LoadImage("Camera-48");
			// Replaces the one-paragraph text set in InitializeComponent so the Finish instruction
			// sits in its own paragraph.
			this.label1.Text = "Congratulations! Your new camera is set up and ready to be used with Garrilin.\r\n\r\n" +
				"Click Finish to complete the wizard.";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose call, not during
			// finalization.
			if( disposing )
			{
				if (components != null) 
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
			this.label1 = new System.Windows.Forms.Label();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(559, 299);
			this.label1.TabIndex = 0;
			this.label1.Text = "Congratulations! Your new camera is set up and ready to be used with Garrilin. Cl" +
				"ick Finish to complete the wizard.";
			this.Controls.Add(this.label1);
			this.Description = @"The setup for your new camera is now complete. Click Finish to exit this wizard.";
			this.DockPadding.All = 8;
			this.help.SetHelpUrl(this, "setupwizard_complete.html");
			this.Name = "FinishPage";
			this.Title = "Camera Setup Complete";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
