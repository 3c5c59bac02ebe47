/*
 * Wizard page that edits a camera's external-program launch settings: program path, parameters,
 * window style and whether to wait for the event video. OnPageLoad copies them from the wizard's
 * CameraSetupState into the controls, and OnPageHide copies them back. The program's icon is
 * looked up whenever the path changes and painted in a small panel.
 */
using System;
using System.Drawing;
using Selrefen.Interop;
using Selrefen.Controls.Wizards;
using Selrefen.Images;
using Selrefen.Common;
using Selrefen.Controls;

namespace SetupPages
{
    [Author(Authors.Quametor), CreationDate("1/17/2006")]
	public class RunProgramPage : Page
	{
    	private System.Windows.Forms.Label label1;
    	private System.Windows.Forms.TextBox program;
    	private System.Windows.Forms.Label label2;
    	private System.Windows.Forms.TextBox parameters;
    	private System.Windows.Forms.Label label3;
    	private System.Windows.Forms.ComboBox windowState;
    	private System.Windows.Forms.CheckBox waitForEvent;
    	private System.Windows.Forms.Button eventVideo;
    	private System.Windows.Forms.Button eventImage;
    	private System.Windows.Forms.OpenFileDialog browseForProgram;
    	private System.Windows.Forms.Button eventCamera;
        private System.Windows.Forms.Panel panel1;
        private HelpManager help;
    	private System.ComponentModel.IContainer components;
    	private System.Windows.Forms.Button browse;

        public RunProgramPage()
        {
            // Required to initialize variables
            InitializeComponent();
            this.Image = ImageManager.LoadImage("Camera-48");
        }

        /// <summary>
        /// Designer layout; OnPageLoad replaces the window-state strings added here with enum
        /// values.
        /// </summary>
        public void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.program = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.parameters = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.windowState = new System.Windows.Forms.ComboBox();
            this.browse = new System.Windows.Forms.Button();
            this.eventVideo = new System.Windows.Forms.Button();
            this.eventImage = new System.Windows.Forms.Button();
            this.waitForEvent = new System.Windows.Forms.CheckBox();
            this.browseForProgram = new System.Windows.Forms.OpenFileDialog();
            this.eventCamera = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.help.SetHelpUrl(this.label1, "#launchprogram");
            this.label1.Location = new System.Drawing.Point(8, 12);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Program to launch:";
            // 
            // program
            // 
            this.help.SetHelpUrl(this.program, "#launchprogram");
            this.program.Location = new System.Drawing.Point(151, 9);
            this.program.Name = "program";
            this.program.Size = new System.Drawing.Size(334, 21);
            this.program.TabIndex = 2;
            this.program.Text = "";
            this.program.TextChanged += new System.EventHandler(this.program_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.help.SetHelpUrl(this.label2, "#launchparameters");
            this.label2.Location = new System.Drawing.Point(8, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(111, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Program parameters:";
            // 
            // parameters
            // 
            this.help.SetHelpUrl(this.parameters, "#launchparameters");
            this.parameters.Location = new System.Drawing.Point(122, 40);
            this.parameters.Name = "parameters";
            this.parameters.Size = new System.Drawing.Size(363, 21);
            this.parameters.TabIndex = 5;
            this.parameters.Text = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.help.SetHelpUrl(this.label3, "#launchstate");
            this.label3.Location = new System.Drawing.Point(8, 100);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(134, 17);
            this.label3.TabIndex = 9;
            this.label3.Text = "Allow the program to run:";
            // 
            // windowState
            // 
            this.windowState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.help.SetHelpUrl(this.windowState, "#launchstate");
            this.windowState.Items.AddRange(new object[] {
                                                              "Normal",
                                                              "Minimized",
                                                              "Maximized",
                                                              "Hidden"});
            this.windowState.Location = new System.Drawing.Point(145, 97);
            this.windowState.Name = "windowState";
            this.windowState.Size = new System.Drawing.Size(208, 21);
            this.windowState.TabIndex = 10;
            // 
            // browse
            // 
            this.browse.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.browse, "#launchprogram");
            this.browse.Location = new System.Drawing.Point(492, 8);
            this.browse.Name = "browse";
            this.browse.TabIndex = 3;
            this.browse.Text = "Browse...";
            this.browse.Click += new System.EventHandler(this.browse_Click);
            // 
            // eventVideo
            // 
            this.eventVideo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.eventVideo, "#launchparameters");
            this.eventVideo.Location = new System.Drawing.Point(121, 65);
            this.eventVideo.Name = "eventVideo";
            this.eventVideo.Size = new System.Drawing.Size(96, 23);
            this.eventVideo.TabIndex = 6;
            this.eventVideo.Text = "Event Video File";
            this.eventVideo.Click += new System.EventHandler(this.eventVideo_Click);
            // 
            // eventImage
            // 
            this.eventImage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.eventImage, "#launchparameters");
            this.eventImage.Location = new System.Drawing.Point(220, 65);
            this.eventImage.Name = "eventImage";
            this.eventImage.Size = new System.Drawing.Size(96, 23);
            this.eventImage.TabIndex = 7;
            this.eventImage.Text = "Event Image File";
            this.eventImage.Click += new System.EventHandler(this.eventImage_Click);
            // 
            // waitForEvent
            // 
            this.waitForEvent.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.waitForEvent, "#launchtrigger");
            this.waitForEvent.Location = new System.Drawing.Point(8, 128);
            this.waitForEvent.Name = "waitForEvent";
            this.waitForEvent.Size = new System.Drawing.Size(388, 17);
            this.waitForEvent.TabIndex = 11;
            this.waitForEvent.Text = "Wait for the event video to finish recording before launching the program.";
            // 
            // browseForProgram
            // 
            this.browseForProgram.DefaultExt = "exe";
            this.browseForProgram.Filter = "Application Files (*.exe,*.bat)|*.exe;*.bat|All Files|*.*";
            this.browseForProgram.Title = "Browse for Program";
            // 
            // eventCamera
            // 
            this.eventCamera.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.eventCamera, "#launchparameters");
            this.eventCamera.Location = new System.Drawing.Point(319, 65);
            this.eventCamera.Name = "eventCamera";
            this.eventCamera.Size = new System.Drawing.Size(96, 23);
            this.eventCamera.TabIndex = 8;
            this.eventCamera.Text = "Camera Name";
            this.eventCamera.Click += new System.EventHandler(this.eventCamera_Click);
            // 
            // panel1
            // 
            this.help.SetHelpUrl(this.panel1, "#launchprogram");
            this.panel1.Location = new System.Drawing.Point(111, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(32, 32);
            this.panel1.TabIndex = 1;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // RunProgramPage
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.eventCamera);
            this.Controls.Add(this.waitForEvent);
            this.Controls.Add(this.eventImage);
            this.Controls.Add(this.eventVideo);
            this.Controls.Add(this.browse);
            this.Controls.Add(this.windowState);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.parameters);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.program);
            this.Controls.Add(this.label1);
            this.Description = "These settings control whether an external program should be launched when an event occurs for this camera.";
            this.help.SetHelpUrl(this, "setupwizard_launchexternal.html");
            this.Name = "RunProgramPage";
            this.Title = "Launch External Program";
            this.ResumeLayout(false);

        }

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null) components.Dispose();
				// The page owns the program icon, so it is released together with the components.
				if (_ExeIcon != null) _ExeIcon.Dispose();
			}
			base.Dispose( disposing );
		}

        protected override void OnPageLoad()
        {
            // The list holds ProcessWindowStyle values so OnPageHide can cast SelectedItem
            // straight back; the first value is selected in case no wizard state is found.
            windowState.Items.Clear();
            foreach (System.Diagnostics.ProcessWindowStyle state in Enum.GetValues(typeof(System.Diagnostics.ProcessWindowStyle)))
            {
                windowState.Items.Add(state);
            }
            windowState.SelectedIndex = 0;
         
            if (this.Wizard == null) return;
            CameraSetupState state2 = this.Wizard.State as CameraSetupState;
            if (state2 == null) return;

            this.program.Text = state2.Camera.LaunchProgramFile;
            this.parameters.Text = state2.Camera.LaunchProgramParameters;
            // IndexOf gives -1 when the stored style is not listed, which leaves nothing selected.
            this.windowState.SelectedIndex = this.windowState.Items.IndexOf(state2.Camera.LaunchProgramState);
            this.waitForEvent.Checked = state2.Camera.LaunchProgramAfterEvent;

            ReplaceIcon();
        }

        protected override void OnPageHide()
        {
            if (this.Wizard == null) return;
            CameraSetupState state2 = this.Wizard.State as CameraSetupState;
            if (state2 == null) return;

            // Falls back to the first style so the cast below never receives a null item.
            if (this.windowState.SelectedIndex < 0) this.windowState.SelectedIndex = 0;

            state2.Camera.LaunchProgramFile = this.program.Text;
            state2.Camera.LaunchProgramParameters = this.parameters.Text;
            state2.Camera.LaunchProgramState = (System.Diagnostics.ProcessWindowStyle)this.windowState.SelectedItem;
            state2.Camera.LaunchProgramAfterEvent = this.waitForEvent.Checked;
        }

    	private void browse_Click(object sender, System.EventArgs e)
    	{
    		if (this.browseForProgram.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
    		this.program.Text = browseForProgram.FileName;
    		ReplaceIcon();
    	}

        /// <summary>
        /// Looks up an icon only for an existing file and otherwise clears it. On a change it
        /// releases the old icon's handle and object and repaints the panel. Runs on every
        /// keystroke through program_TextChanged.
        /// </summary>
        private void ReplaceIcon()
        {
            Icon newIcon = null;
            if (System.IO.File.Exists(this.program.Text))
            {
                newIcon = InteropUtils.FindIcon(this.program.Text);
            }
            if (newIcon != _ExeIcon)
            {
                Icon oldIcon = _ExeIcon;
                _ExeIcon = newIcon;
                if (oldIcon != null)
                {
                    Win32.Api.DeleteObject(oldIcon.Handle);
                    oldIcon.Dispose();
                }
                this.panel1.Invalidate();
            }
        }

    	private void eventVideo_Click(object sender, System.EventArgs e)
    	{
    		// Each placeholder button replaces the selected parameter text with a quoted token, or
    		// inserts it at the caret.
    		this.parameters.SelectedText = "\"{EventVideo}\"";
    	}

    	private void eventImage_Click(object sender, System.EventArgs e)
    	{
    		this.parameters.SelectedText = "\"{EventImage}\"";
    	}

    	private void eventCamera_Click(object sender, System.EventArgs e)
    	{
    		this.parameters.SelectedText = "\"{CameraName}\"";
    	}


        private Icon _ExeIcon = null;
    	private void panel1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Nothing is drawn until ReplaceIcon has found an icon.
            if (this._ExeIcon == null) return;
            e.Graphics.DrawIcon(this._ExeIcon, this.panel1.ClientRectangle);
        }

    	private void program_TextChanged(object sender, System.EventArgs e)
    	{
    		ReplaceIcon();
    	}
	}
}
