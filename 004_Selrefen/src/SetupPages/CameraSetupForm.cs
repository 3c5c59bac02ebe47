/*
 * Runs the camera setup wizard: its pages, from start to finish, all share one CameraSetupState
 * built from the manager and the camera. The static ShowDialog is the entry point. It marks the
 * camera as the manager's active camera and shows the form modally. On OK it pushes the camera's
 * settings back through the manager, and IsShowing reports whether such a dialog is open. The
 * wizard's Cancel and Finish events clear its active page and set DialogResult, which closes the
 * modal form.
 */
namespace SetupPages{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Selrefen.Garrilin;
	using Selrefen.ObjectData;
	using Selrefen.Controls.Wizards;

	public class CameraSetupForm : Selrefen.Controls.FormBase{
		private Selrefen.Controls.Wizards.Wizard wizard1;
		private SetupPages.StartPage startPage1;
		private SetupPages.GeneralPropertiesPage generalPropertiesPage1;
		private SetupPages.MaskOptionsPage maskOptionsPage1;
		private SetupPages.MonitorSchedulePage monitorSchedulePage1;
		private SetupPages.MotionOptionsPage motionOptionsPage1;
		private SetupPages.TimestampOptionsPage timestampOptionsPage1;
		private SetupPages.CameraWebPublishingPage webPublishingPage1;
		private SetupPages.RunProgramPage runProgramPage1;
		private Selrefen.Controls.HelpManager help;
		private SetupPages.FinishPage finishPage1;
		private System.ComponentModel.IContainer components = null;

		public CameraSetupForm(CameraManager manager, CameraDevice camera) {
			InitializeComponent();
			// The pages get this shared state through wizard1.State, so InitializeComponent must
			// have added them before this assignment.
			CameraSetupState state=new CameraSetupState(manager, camera);
			wizard1.State=state;
			wizard1.CancelText = "&Close";
			this.Icon = Selrefen.Images.ImageManager.LoadIcon("Camera");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing){
			if(disposing && components != null){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.wizard1 = new Selrefen.Controls.Wizards.Wizard();
			this.startPage1 = new SetupPages.StartPage();
			this.generalPropertiesPage1 = new SetupPages.GeneralPropertiesPage();
			this.maskOptionsPage1 = new SetupPages.MaskOptionsPage();
			this.motionOptionsPage1 = new SetupPages.MotionOptionsPage();
			this.timestampOptionsPage1 = new SetupPages.TimestampOptionsPage();
			this.monitorSchedulePage1 = new SetupPages.MonitorSchedulePage();
			this.webPublishingPage1 = new SetupPages.CameraWebPublishingPage();
			this.runProgramPage1 = new SetupPages.RunProgramPage();
			this.finishPage1 = new SetupPages.FinishPage();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// wizard1
			// 
			this.wizard1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wizard1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.wizard1.Location = new System.Drawing.Point(0, 0);
			this.wizard1.Name = "wizard1";
			this.wizard1.Pages.Add(this.startPage1);
			this.wizard1.Pages.Add(this.generalPropertiesPage1);
			this.wizard1.Pages.Add(this.maskOptionsPage1);
			this.wizard1.Pages.Add(this.motionOptionsPage1);
			this.wizard1.Pages.Add(this.timestampOptionsPage1);
			this.wizard1.Pages.Add(this.monitorSchedulePage1);
			this.wizard1.Pages.Add(this.webPublishingPage1);
			this.wizard1.Pages.Add(this.runProgramPage1);
			this.wizard1.Pages.Add(this.finishPage1);
			this.wizard1.Size = new System.Drawing.Size(575, 431);
			this.wizard1.TabIndex = 0;
			this.wizard1.Help += new System.EventHandler(this.wizard1_Help);
			this.wizard1.Cancel += new System.EventHandler(this.wizard1_Cancel);
			this.wizard1.Finish += new System.EventHandler(this.wizard1_Finish);
			// 
			// startPage1
			// 
			this.startPage1.Name = "startPage1";
			this.startPage1.TabIndex = 0;
			// 
			// generalPropertiesPage1
			// 
			this.generalPropertiesPage1.Name = "generalPropertiesPage1";
			this.generalPropertiesPage1.TabIndex = 2;
			// 
			// maskOptionsPage1
			// 
			this.maskOptionsPage1.Name = "maskOptionsPage1";
			this.maskOptionsPage1.TabIndex = 4;
			// 
			// motionOptionsPage1
			// 
			this.motionOptionsPage1.Name = "motionOptionsPage1";
			this.motionOptionsPage1.TabIndex = 6;
			// 
			// timestampOptionsPage1
			// 
			this.timestampOptionsPage1.Name = "timestampOptionsPage1";
			this.timestampOptionsPage1.TabIndex = 6;
			// 
			// monitorSchedulePage1
			// 
			this.monitorSchedulePage1.Name = "monitorSchedulePage1";
			this.monitorSchedulePage1.TabIndex = 5;
			// 
			// webPublishingPage1
			// 
			this.webPublishingPage1.Name = "webPublishingPage1";
			this.webPublishingPage1.TabIndex = 7;
			// 
			// runProgramPage1
			// 
			this.runProgramPage1.Name = "runProgramPage1";
			this.runProgramPage1.TabIndex = 8;
			// 
			// finishPage1
			// 
			this.finishPage1.Name = "finishPage1";
			this.finishPage1.TabIndex = 8;
			// 
			// CameraSetupForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(575, 431);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.wizard1});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl(this, "setupwizard.html");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CameraSetupForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New Camera Setup";
			this.ResumeLayout(false);

		}
		#endregion




		static bool _Showing = false;

		private void wizard1_Cancel(object sender,System.EventArgs e)
		{
			// The active page is cleared first, and only then is DialogResult set, which ends the
			// modal ShowDialog loop.
			wizard1.ActivePage=null;
			DialogResult=DialogResult.Cancel;
		}

		private void wizard1_Finish(object sender,System.EventArgs e)
		{
			wizard1.ActivePage=null;
			// Finish returns OK, and OK is the only result for which ShowDialog calls
			// UpdateCameraSettings.
			DialogResult=DialogResult.OK;
		}


		public static bool IsShowing
		{
			get { return _Showing; }
		}

		public static DialogResult ShowDialog(Selrefen.Garrilin.CameraManager manager, CameraDevice camera)
		{
			// A null manager or camera returns Cancel without showing a form and without touching
			// IsShowing.
			if(camera == null || manager == null)
			{
				return DialogResult.Cancel;
			}
			_Showing = true;
			try
			{
				// The active camera is set before the form and its state are built, so everything
				// created there sees this camera as active.
				manager.ActiveCamera = camera;
				using(SetupPages.CameraSetupForm dialog = new SetupPages.CameraSetupForm(manager, camera))
				{
					DialogResult dr = dialog.ShowDialog();
					if(dr == DialogResult.OK)
					{
						// The manager is told about new settings only when the wizard finished;
						// Close and Cancel skip this call.
						manager.UpdateCameraSettings(camera);
					}
					return dr;
				}
			}
			finally
			{
				// The flag is reset in finally, so IsShowing returns to false even if the dialog
				// throws.
				_Showing = false;
			}
		}

		private void wizard1_Help(object sender, System.EventArgs e)
		{
			Selrefen.Controls.HelpManager.HelpClickRequested();
		}
	}   
}
