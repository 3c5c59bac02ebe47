/*
 * A wizard page for drawing a motion mask over the camera view. A MaskEdit control fills the
 * camera panel. The toggle tool buttons set its edit mode, and its EditModeChanged event pushes
 * the mode back to the buttons. On load the mask is read through the wizard's CameraSetupState. On
 * hide it is saved to the device and pushed through the manager, and then the editor is reset.
 */
namespace SetupPages {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using Selrefen.Common;
	using Selrefen.Objects;
	using Selrefen.ObjectData;
	using Selrefen.Garrilin;
	using static Selrefen.Garrilin.Startup;
	using Selrefen.Controls;
	using Selrefen.Controls.Wizards;
	using Selrefen.Images;
	using Selrefen.Sounds;

	[ Author( Authors.Seldaren )]
	[ CreationDate( "10/29/2004" )]
	public class MaskOptionsPage : Page {
		private Selrefen.Controls.GelButton select;
		private Selrefen.Controls.GelButton ellipse;
		private Selrefen.Controls.GelButton rect;
		private Selrefen.Controls.GelButton delete;
		private System.Windows.Forms.Panel camera;
		private Selrefen.Controls.GelButton clear;
		private Selrefen.Controls.HintManager tips;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.select = new Selrefen.Controls.GelButton();
			this.ellipse = new Selrefen.Controls.GelButton();
			this.rect = new Selrefen.Controls.GelButton();
			this.delete = new Selrefen.Controls.GelButton();
			this.camera = new System.Windows.Forms.Panel();
			this.clear = new Selrefen.Controls.GelButton();
			this.tips = new Selrefen.Controls.HintManager(this.components);
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// select
			// 
			this.select.BaseColor = System.Drawing.Color.Linen;
			this.help.SetHelpUrl(this.select, "#maskselect");
			this.tips.SetHint(this.select, "Click to select a mask area or adjust a mask area\x27s size");
			this.select.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.select.Location = new System.Drawing.Point(12, 12);
			this.select.Margin = 8;
			this.select.Name = "select";
			this.select.Pushed = true;
			this.select.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.select.Size = new System.Drawing.Size(96, 40);
			this.select.TabIndex = 0;
			this.select.Text = "Select";
			this.select.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.select.ToggleButton = true;
			this.select.Click += new System.EventHandler(this.toolButtonClick);
			// 
			// ellipse
			// 
			this.ellipse.BaseColor = System.Drawing.Color.Linen;
			this.help.SetHelpUrl(this.ellipse, "#maskellipse");
			this.tips.SetHint(this.ellipse, "Click to mask an elliptical area");
			this.ellipse.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ellipse.Location = new System.Drawing.Point(12, 52);
			this.ellipse.Margin = 8;
			this.ellipse.Name = "ellipse";
			this.ellipse.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.ellipse.Size = new System.Drawing.Size(96, 40);
			this.ellipse.TabIndex = 1;
			this.ellipse.Text = "Ellipse";
			this.ellipse.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.ellipse.ToggleButton = true;
			this.ellipse.Click += new System.EventHandler(this.toolButtonClick);
			// 
			// rect
			// 
			this.rect.BaseColor = System.Drawing.Color.Linen;
			this.help.SetHelpUrl(this.rect, "#maskrect");
			this.tips.SetHint(this.rect, "Click to mask a rectangular area");
			this.rect.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.rect.Location = new System.Drawing.Point(12, 92);
			this.rect.Margin = 8;
			this.rect.Name = "rect";
			this.rect.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.rect.Size = new System.Drawing.Size(96, 40);
			this.rect.TabIndex = 2;
			this.rect.Text = "Rectangle";
			this.rect.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.rect.ToggleButton = true;
			this.rect.Click += new System.EventHandler(this.toolButtonClick);
			// 
			// delete
			// 
			this.delete.BaseColor = System.Drawing.Color.Linen;
			this.help.SetHelpUrl(this.delete, "#maskremove");
			this.tips.SetHint(this.delete, "Click to remove the selected mask area");
			this.delete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.delete.Location = new System.Drawing.Point(12, 132);
			this.delete.Margin = 8;
			this.delete.Name = "delete";
			this.delete.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.delete.Size = new System.Drawing.Size(96, 40);
			this.delete.TabIndex = 3;
			this.delete.Text = "Remove";
			this.delete.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.delete.Click += new System.EventHandler(this.delete_Click);
			// 
			// camera
			// 
			this.camera.Location = new System.Drawing.Point(120, 12);
			this.camera.Name = "camera";
			this.camera.Size = new System.Drawing.Size(352, 288);
			this.camera.TabIndex = 5;
			// 
			// clear
			// 
			this.clear.BaseColor = System.Drawing.Color.Linen;
			this.help.SetHelpUrl(this.clear, "#maskclear");
			this.tips.SetHint(this.clear, "Click to clear all masked areas");
			this.clear.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.clear.Location = new System.Drawing.Point(12, 172);
			this.clear.Margin = 8;
			this.clear.Name = "clear";
			this.clear.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.clear.Size = new System.Drawing.Size(96, 40);
			this.clear.TabIndex = 4;
			this.clear.Text = "Clear";
			this.clear.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.clear.Click += new System.EventHandler(this.clear_Click);
			// 
			// MaskOptionsPage
			// 
			this.Controls.Add(this.clear);
			this.Controls.Add(this.camera);
			this.Controls.Add(this.delete);
			this.Controls.Add(this.rect);
			this.Controls.Add(this.ellipse);
			this.Controls.Add(this.select);
			this.Description = "Draw a mask to cover parts of the camera view where you do not want events to be tri" +
				"ggered.";
			this.help.SetHelpUrl(this, "setupwizard_cameramask.html");
			this.Name = "MaskOptionsPage";
			this.Title = "Motion Mask Options";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The editor is created in the constructor and disposed by this page in Dispose.
		/// </summary>
		private MaskEdit _Edit;

		public MaskOptionsPage() {
			InitializeComponent();

			_Edit = new MaskEdit();
			_Edit.Dock = DockStyle.Fill;
			_Edit.AutoCenter = true;
			_Edit.Parent = camera;
			_Edit.EditModeChanged += new EventHandler( _Edit_EditModeChanged );

			ellipse.Image = ImageManager.LoadImage( "ToolCircle" );
			rect.Image = ImageManager.LoadImage( "ToolRect" );
			select.Image = ImageManager.LoadImage( "ToolArrow" );
			clear.Image = ImageManager.LoadImage( "ToolClear" );
			delete.Image = ImageManager.LoadImage( "ToolClear" );
			Image = ImageManager.LoadImage( "Camera-48" );
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if ( _Edit != null ) {
					// _Edit is not added to components, so it is disposed separately.
					_Edit.Dispose();
					_Edit = null;
				}
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void toolButtonClick(object sender, System.EventArgs e) {
			GelButton b = sender as GelButton;
			if ( b == null ) {
				return;
			}
			
			// Only the clicked tool stays pushed, and clicking a pushed tool keeps it pushed. The
			// mode is then read from whichever button is pushed.
			select.Pushed = (sender == select);
			ellipse.Pushed = (sender == ellipse);
			rect.Pushed = (sender == rect);
			
			if ( select.Pushed ) {
				_Edit.EditMode = MaskEditMode.Select;
			}
			else if ( ellipse.Pushed ) {
				_Edit.EditMode = MaskEditMode.DrawEllipse;
			}
			else if ( rect.Pushed ) {
				_Edit.EditMode = MaskEditMode.DrawRectangle;
			}
		}
		
		protected override void OnPageLoad() {
			// Wizard.State must be a CameraSetupState, since the result is used without a null
			// check.
			CameraSetupState state = Wizard.State as CameraSetupState;
			_Edit.LoadFrom( state.Manager, state.Device );

			base.OnPageLoad ();
		}
			
		protected override void OnPageHide() {
			CameraSetupState state = Wizard.State as CameraSetupState;
			// The mask is saved and the settings updated before Reset, so the edited mask is what
			// gets stored.
			_Edit.SaveTo( state.Device );
			state.Manager.UpdateCameraSettings( state.Device );

			base.OnPageHide ();
			
			_Edit.Reset();
		}

		private void _Edit_EditModeChanged(object sender, EventArgs e) {
			// Keeps the buttons in step when the editor changes mode itself. A mode other than
			// these three leaves no button pushed.
			select.Pushed = (_Edit.EditMode == MaskEditMode.Select);
			ellipse.Pushed = (_Edit.EditMode == MaskEditMode.DrawEllipse);
			rect.Pushed = (_Edit.EditMode == MaskEditMode.DrawRectangle);
		}

		private void delete_Click(object sender, System.EventArgs e) {
			_Edit.DeleteSelected();
		}

		private void clear_Click(object sender, System.EventArgs e) {
			_Edit.Clear();
		}
	}
}
