/*
 * Lets the user turn the camera timestamp on or off, choose one of four corners for it, and choose
 * whether fractions of seconds are shown, while a live preview runs. OnPageLoad registers the
 * preview with the camera manager and copies the camera's saved settings into the controls. Each
 * control's handler then keeps the checkbox and the four toggle buttons consistent and calls
 * Commit, which writes the choices back to the camera at once. OnPageHide removes the preview and
 * saves the final values. The _Loading and _Updating flags stop the handlers from reacting to
 * changes the code itself makes.
 */
namespace SetupPages
{
	using System;

	using System.Drawing;


	using System.ComponentModel;

	using System.Windows.Forms;



	using Selrefen;

	using Selrefen.ObjectData;

	using Selrefen.Controls;

	using Selrefen.Controls.Wizards;

	using Selrefen.Common;



	using Selrefen.Images;

	using Selrefen.Sounds;




	[Author(Authors.Jason_Welvilix)]

	[CreationDate("10/30/2004")]

	public class TimestampOptionsPage : Page {

		private Selrefen.Controls.GelBorderPanel gelBorderPanel1;

		private Selrefen.Controls.FastImageBox preview;

		private Selrefen.Controls.HintManager tips;

		private System.Windows.Forms.CheckBox liveTimestamp;

		private Selrefen.Controls.GelButton topLeft;

		private Selrefen.Controls.GelButton topRight;

		private Selrefen.Controls.GelButton bottomLeft;

		private Selrefen.Controls.GelButton bottomRight;

		private System.Windows.Forms.CheckBox fractions;

		private Selrefen.Controls.HelpManager help;



		/// <summary>

		/// Required designer variable.

		/// </summary>

		private System.ComponentModel.IContainer components = null;



		/// <summary>
		/// True only while OnPageLoad fills the controls, so that any Commit those assignments
		/// trigger does not write back to the camera.
		/// </summary>
		private bool _Loading;

		/// <summary>
		/// Set through CanUpdate by the first handler to run and cleared by Commit, so handlers
		/// raised by that handler's own control changes return early.
		/// </summary>
		private bool _Updating;



		public TimestampOptionsPage() {

			// Required for Windows Form Designer support

			//

			InitializeComponent();



			// Misc Stuffs

			//

			this.Image = ImageManager.LoadImage("Camera-48");



		}



		/// <summary>

		/// Clean up any resources being used.

		/// </summary>

		protected override void Dispose( bool disposing ) {

			if( disposing ) {

				if(components != null) {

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

		private void InitializeComponent() {

			this.components = new System.ComponentModel.Container();

			this.gelBorderPanel1 = new Selrefen.Controls.GelBorderPanel();

			this.preview = new Selrefen.Controls.FastImageBox();

			this.tips = new Selrefen.Controls.HintManager(this.components);

			this.liveTimestamp = new System.Windows.Forms.CheckBox();

			this.topLeft = new Selrefen.Controls.GelButton();

			this.topRight = new Selrefen.Controls.GelButton();

			this.bottomLeft = new Selrefen.Controls.GelButton();

			this.bottomRight = new Selrefen.Controls.GelButton();

			this.fractions = new System.Windows.Forms.CheckBox();

			this.help = new Selrefen.Controls.HelpManager(this.components);

			this.gelBorderPanel1.SuspendLayout();

			this.SuspendLayout();

			// 

			// gelBorderPanel1

			// 

			this.gelBorderPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.GelPanel;

			this.gelBorderPanel1.BaseColor = System.Drawing.Color.LightGreen;

			this.gelBorderPanel1.Controls.Add(this.preview);

			this.gelBorderPanel1.DockPadding.Bottom = 18;

			this.gelBorderPanel1.DockPadding.Left = 18;

			this.gelBorderPanel1.DockPadding.Right = 18;

			this.gelBorderPanel1.DockPadding.Top = 18;

			this.gelBorderPanel1.Location = new System.Drawing.Point(210, 8);

			this.gelBorderPanel1.Name = "gelBorderPanel1";

			this.gelBorderPanel1.Size = new System.Drawing.Size(357, 299);

			this.gelBorderPanel1.TabIndex = 6;

			this.gelBorderPanel1.Text = "gelBorderPanel1";

			// 

			// preview

			// 

			this.preview.AutoCenter = true;

			this.preview.Dock = System.Windows.Forms.DockStyle.Fill;

			this.preview.Image = null;

			this.preview.ImageSize = new System.Drawing.Size(0, 0);

			this.preview.Location = new System.Drawing.Point(18, 18);

			this.preview.Name = "preview";

			this.preview.Size = new System.Drawing.Size(321, 263);

			// 

			// liveTimestamp

			// 

			this.liveTimestamp.FlatStyle = System.Windows.Forms.FlatStyle.System;

			this.liveTimestamp.Location = new System.Drawing.Point(8, 8);

			this.liveTimestamp.Name = "liveTimestamp";

			this.liveTimestamp.Size = new System.Drawing.Size(162, 19);

			this.liveTimestamp.TabIndex = 0;

			this.liveTimestamp.Text = "Display the current time";

			this.liveTimestamp.CheckedChanged += new System.EventHandler(this.liveTimestamp_CheckedChanged);

			// 

			// topLeft

			// 

			this.topLeft.BaseColor = System.Drawing.Color.Beige;

			this.topLeft.Location = new System.Drawing.Point(23, 31);

			this.topLeft.Name = "topLeft";

			this.topLeft.PushedColor = System.Drawing.Color.CornflowerBlue;

			this.topLeft.Size = new System.Drawing.Size(87, 23);

			this.topLeft.TabIndex = 1;

			this.topLeft.Text = "Top Left";

			this.topLeft.ToggleButton = true;

			this.topLeft.Click += new System.EventHandler(this.topLeft_Click);

			// 

			// topRight

			// 

			this.topRight.BaseColor = System.Drawing.Color.Beige;

			this.topRight.Location = new System.Drawing.Point(113, 31);

			this.topRight.Name = "topRight";

			this.topRight.PushedColor = System.Drawing.Color.CornflowerBlue;

			this.topRight.Size = new System.Drawing.Size(87, 23);

			this.topRight.TabIndex = 2;

			this.topRight.Text = "Top Right";

			this.topRight.ToggleButton = true;

			this.topRight.Click += new System.EventHandler(this.topRight_Click);

			// 

			// bottomLeft

			// 

			this.bottomLeft.BaseColor = System.Drawing.Color.Beige;

			this.bottomLeft.Location = new System.Drawing.Point(23, 57);

			this.bottomLeft.Name = "bottomLeft";

			this.bottomLeft.PushedColor = System.Drawing.Color.CornflowerBlue;

			this.bottomLeft.Size = new System.Drawing.Size(87, 23);

			this.bottomLeft.TabIndex = 3;

			this.bottomLeft.Text = "Bottom Left";

			this.bottomLeft.ToggleButton = true;

			this.bottomLeft.Click += new System.EventHandler(this.bottomLeft_Click);

			// 

			// bottomRight

			// 

			this.bottomRight.BaseColor = System.Drawing.Color.Beige;

			this.bottomRight.Location = new System.Drawing.Point(113, 57);

			this.bottomRight.Name = "bottomRight";

			this.bottomRight.PushedColor = System.Drawing.Color.CornflowerBlue;

			this.bottomRight.Size = new System.Drawing.Size(87, 23);

			this.bottomRight.TabIndex = 4;

			this.bottomRight.Text = "Bottom Right";

			this.bottomRight.ToggleButton = true;

			this.bottomRight.Click += new System.EventHandler(this.bottomRight_Click);

			// 

			// fractions

			// 

			this.fractions.FlatStyle = System.Windows.Forms.FlatStyle.System;

			this.fractions.Location = new System.Drawing.Point(23, 84);

			this.fractions.Name = "fractions";

			this.fractions.Size = new System.Drawing.Size(162, 19);

			this.fractions.TabIndex = 5;

			this.fractions.Text = "Include fractions of seconds";

			this.fractions.CheckedChanged += new System.EventHandler(this.fractions_CheckedChanged);

			// 

			// TimestampOptionsPage

			// 

			this.Controls.Add(this.fractions);

			this.Controls.Add(this.bottomRight);

			this.Controls.Add(this.bottomLeft);

			this.Controls.Add(this.topRight);

			this.Controls.Add(this.topLeft);

			this.Controls.Add(this.liveTimestamp);

			this.Controls.Add(this.gelBorderPanel1);

			this.Description = "These settings customize how the current time is displayed in live views and events" +

				" for your camera.";

			this.help.SetHelpUrl(this, "setupwizard_timestamp.html");

			this.Name = "TimestampOptionsPage";

			this.Title = "Timestamp Display Settings";

			this.gelBorderPanel1.ResumeLayout(false);

			this.ResumeLayout(false);



		}

		#endregion



		protected override void OnPageLoad() {

			base.OnPageLoad ();



			// Without wizard state there is nothing to load, and the preview box is not
			// registered.
			if(this.Wizard == null || this.Wizard.State == null) return;



			this._Loading = true;

			try {

				CameraSetupState state = this.Wizard.State as CameraSetupState;

				state.Manager.AddPreviewBox(this.preview, state.Device, true);



				CameraInformation info = state.Camera;



				this.fractions.Checked = 

					(info.TimestampFormat == CameraInformation.TimestampFormatFraction);



				// Each case sets liveTimestamp.Checked before the buttons. That assignment can run
				// liveTimestamp_CheckedChanged, which pushes topLeft, so the Pushed assignments
				// that follow restore the saved corner. For example, a saved TopRight may briefly
				// push topLeft, and the case then pushes topRight and clears topLeft.
				switch(info.TimestampDisplay) {

					case TimestampDisplay.None:

						this.liveTimestamp.Checked = false;

						

						this.topLeft.Pushed = this.topRight.Pushed =

							this.bottomLeft.Pushed = this.bottomRight.Pushed = false;

						break;



					case TimestampDisplay.TopLeft:

						this.liveTimestamp.Checked = true;



						this.topLeft.Pushed = true;

						this.topRight.Pushed = this.bottomLeft.Pushed = this.bottomRight.Pushed = false;

						break;



					case TimestampDisplay.TopRight:

						this.liveTimestamp.Checked = true;



						this.topRight.Pushed = true;

						this.topLeft.Pushed = this.bottomLeft.Pushed = this.bottomRight.Pushed = false;

						break;



					case TimestampDisplay.BottomLeft:

						this.liveTimestamp.Checked = true;



						this.bottomLeft.Pushed = true;

						this.topLeft.Pushed = this.topRight.Pushed = this.bottomRight.Pushed = false;

						break;



					case TimestampDisplay.BottomRight:

						this.liveTimestamp.Checked = true;



						this.bottomRight.Pushed = true;

						this.topLeft.Pushed = this.topRight.Pushed = this.bottomLeft.Pushed = false;

						break;

				}



			} finally {

				// Cleared in finally so a failed load does not leave Commit unable to save later
				// changes.
				this._Loading = false;

			}

		}



		protected override void OnPageHide() {

			base.OnPageHide ();



			if(this.Wizard == null || this.Wizard.State == null) return;



			CameraSetupState state = this.Wizard.State as CameraSetupState;

			// Pairs with the AddPreviewBox call in OnPageLoad, so the preview stops when the page
			// is hidden.
			state.Manager.RemovePreviewBox(this.preview);



			CameraInformation info = state.Camera;



			info.IncludeSecondsFraction = this.fractions.Checked;

			info.TimestampDisplay = CurrentTimestampDisplay;

		}



		/// <summary>
		/// Buttons are tested in a fixed order. A checked box with no corner pushed yields None, so
		/// the camera gets either one corner or no timestamp.
		/// </summary>
		private TimestampDisplay CurrentTimestampDisplay {

			get {

				if(!this.liveTimestamp.Checked)	

					return TimestampDisplay.None;

				if(this.topLeft.Pushed)			

					return TimestampDisplay.TopLeft;

				if(this.topRight.Pushed)		

					return TimestampDisplay.TopRight;

				if(this.bottomLeft.Pushed)		

					return TimestampDisplay.BottomLeft;

				if(this.bottomRight.Pushed)		

					return TimestampDisplay.BottomRight;



				return TimestampDisplay.None;

			}

		}



		/// <summary>
		/// The getter has a side effect: the first read returns true and sets _Updating, and later
		/// reads return false until Commit clears the flag. Every caller that gets true must reach
		/// Commit, which the handlers do in finally.
		/// </summary>
		private bool CanUpdate {

			get {

				if(this._Updating) return false;

			

				this._Updating = true;

				return true;

			}

		}



		private void Commit() {

			// The guard is cleared before the _Loading check, so it is released even during a
			// load.
			this._Updating = false;



			if(this._Loading) return;



			CameraSetupState state = this.Wizard.State as CameraSetupState;

			state.Camera.IncludeSecondsFraction = this.fractions.Checked;

			state.Camera.TimestampDisplay = this.CurrentTimestampDisplay;

		}



		#region Events

		private void liveTimestamp_CheckedChanged(object sender, System.EventArgs e) {

			if(!this.CanUpdate) return;

			try {

				// Checking the box with no corner chosen picks top left. Handlers this raises
				// return at CanUpdate, because _Updating is still set.
				if(this.liveTimestamp.Checked) {

					// Default to top left

					//

					this.topLeft.PerformClick();

				}

				else {

					this.topLeft.Pushed = this.topRight.Pushed =

						this.bottomLeft.Pushed = this.bottomRight.Pushed = false;

				}



			} finally {

				this.Commit();

			}

		}



		private void topLeft_Click(object sender, System.EventArgs e) {

			if(!this.CanUpdate) return;

			try {

				// The clicked button's pushed state drives the checkbox. The CheckedChanged this
				// raises returns early, so it does not push topLeft over the clicked corner.
				this.liveTimestamp.Checked = this.topLeft.Pushed;



				this.topRight.Pushed = this.bottomLeft.Pushed = this.bottomRight.Pushed = false;

			

			} finally {

				this.Commit();



			}

		}



		private void topRight_Click(object sender, System.EventArgs e) {

			if(!this.CanUpdate) return;

			try {

				this.liveTimestamp.Checked = this.topRight.Pushed;



				this.topLeft.Pushed = this.bottomLeft.Pushed = this.bottomRight.Pushed = false;



			} finally {

				this.Commit();



			}

		}



		private void bottomLeft_Click(object sender, System.EventArgs e) {

			if(!this.CanUpdate) return;

			try {

				this.liveTimestamp.Checked = this.bottomLeft.Pushed;



				this.topLeft.Pushed = this.topRight.Pushed = this.bottomRight.Pushed = false;



			} finally {

				this.Commit();



			}

		}



		private void bottomRight_Click(object sender, System.EventArgs e) {

			if(!this.CanUpdate) return;

			try {

				this.liveTimestamp.Checked = this.bottomRight.Pushed;



				this.topLeft.Pushed = this.topRight.Pushed = this.bottomLeft.Pushed = false;



			} finally {

				this.Commit();



			}

		}



		private void fractions_CheckedChanged(object sender, System.EventArgs e) {

			// This handler has no CanUpdate check. It saves both settings directly, or only resets
			// the guard while loading.
			this.Commit();

		}

		#endregion

	}

}
