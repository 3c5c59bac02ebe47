/*
 * Provides the first page of the camera setup wizard, which shows the camera icon, a title, a
 * short description and an introduction that tells the user to click Next. The page's help topic
 * is registered through the help manager.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls.Wizards;
using Selrefen.ObjectData;

namespace SetupPages
{
	public class StartPage : Selrefen.Controls.Wizards.Page
	{
		private System.Windows.Forms.Label label1;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		public StartPage() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Replaces the designer's placeholder text with the full introduction, whose
			// paragraphs are separated by blank lines made from \r\n pairs.
			this.Image = Selrefen.Images.ImageManager.LoadImage("Camera-48");
			label1.Text = "" +
				"This wizard will help you set up your new camera for use with Garrilin.\r\n" +
				"\r\n" +
				"You may re-run this wizard at any future point if you want to change settings" +
				" established in the wizard.\r\n" +
				"\r\n" +
				"Click Next to begin.";
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		private void InitializeComponent() {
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
			this.label1.Text = "Click Next to begin.";
			// 
			// StartPage
			// 
			this.Controls.Add(this.label1);
			this.Description = "This wizard will help you set up your new camera for use with Garrilin.";
			this.DockPadding.All = 8;
			this.help.SetHelpUrl(this, "setupwizard.html");
			this.Name = "StartPage";
			this.Title = "Configure New Camera";
			this.ResumeLayout(false);

		}
	}
}
