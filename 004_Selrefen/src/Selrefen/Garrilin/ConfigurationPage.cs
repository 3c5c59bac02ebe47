/*
 * Camera, event storage, recording, stealth mode and color settings tab that works mostly through
 * the shared Startup.StartupMain objects (CameraManager, Preferences, Colors). The constructor and
 * Dispose pair the CameraConnection subscription and the preview-box removal for the page's
 * lifetime. Showing fills the controls from Preferences while _Loading is set, then subscribes to
 * motion, active-camera, manual-recording, disk-usage and live-view events. Hiding removes those
 * subscriptions and writes back the values that are saved only on leaving: video quality and
 * start-on-login. Most other handlers push one control change straight into a preference or a
 * manager call.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.ObjectData;

using DriveType = Selrefen.Common.DriveType;

namespace Selrefen.Garrilin
{
    [Author(Authors.EliH)]
    [CreationDate("10/29/2004")]
    public class ConfigurationPage : Selrefen.Controls.GelTab
    {
        private Selrefen.Controls.GelButton setupCamera;
        private Selrefen.Controls.FastImageBox previewBox;
        private Selrefen.Controls.GelBorderPanel gelBorderPanel1;
        private Selrefen.Controls.FastLabel fastLabel2;
        private Selrefen.Controls.FastPanel fastPanel1;
        private Selrefen.Controls.FastPanel fastPanel4;
        private Selrefen.Controls.FastPanel fastPanel5;
        private Selrefen.Controls.FastPanel fastPanel7;
        private Selrefen.Garrilin.CameraSelector cameraSelector1;
        private Selrefen.Controls.GelProgress motion;
        private Selrefen.Controls.GelSlider diskUsage;
        private Selrefen.Controls.FastLabel limitText;
        private Selrefen.Controls.FastLabel fastLabel11;
        private Selrefen.Controls.FastLabel currentUsage;
        private Selrefen.Controls.FastLabel fastLabel9;
        private System.Windows.Forms.TextBox hotkey;
        private System.Windows.Forms.PictureBox pictureBox4;
        private Selrefen.Controls.GelButton showMask;
        private Selrefen.Controls.FastLabel fastLabel10;
        private Selrefen.Controls.GelSlider quality;
        private Selrefen.Controls.FastLabel qualityText;
        private Selrefen.Controls.GelSlider framerate;
        private Selrefen.Controls.FastLabel framerateText;
        private Selrefen.Controls.FastLabel fastLabel13;
        private Selrefen.Controls.GelButton applyFramerate;
        private Selrefen.Controls.GelButton options;
        private System.Windows.Forms.TextBox oldDays;
        private System.Windows.Forms.CheckBox autoDeleteEvents;
        private Selrefen.Controls.GelButton deleteNow;
        private Selrefen.Controls.FastLabel daysFollow2;
        private Selrefen.Controls.FastPanel fastPanel11;
        private Selrefen.Controls.SoundSelector soundSelector1;
        private Selrefen.Controls.FastLabel fastLabel12;
        private Selrefen.Controls.GelButton removeCamera;
        private Selrefen.Controls.GelButton addCamera;
        private System.Windows.Forms.PictureBox pictureBox2;
        private Selrefen.Controls.FastLabel fastLabel14;
        private Selrefen.Controls.HelpManager help;
        private Selrefen.Controls.FastPanel fastPanel3;
        private Selrefen.Controls.FastPanel fastPanel14;
        private Selrefen.Controls.FastPanel fastPanel15;
        private Selrefen.Controls.FastPanel fastPanel16;
        private Selrefen.Controls.FastLabel fastLabel4;
        private Selrefen.Controls.GelButton externalView;
        private Selrefen.Controls.HintManager hints;
        private System.Windows.Forms.CheckBox startupOnLogin;
        private Selrefen.Controls.FastPanel cameraOptionsPanel;
        private Selrefen.Controls.FastPanel fastPanel18;
        private Selrefen.Controls.GelButton activateStealth;
        private Selrefen.Controls.GelButton stealthPassword;
        private Selrefen.Controls.GelButton ftpSettings;
        private Selrefen.Controls.GradientHeader schedulesHeader;
        private Selrefen.Controls.GradientHeader gradientHeader1;
        private Selrefen.Controls.GradientHeader gradientHeader4;
        private Selrefen.Controls.GradientHeader gradientHeader3;
        private Selrefen.Controls.FastPanel fastPanel2;
        private Selrefen.Controls.GelButton email;
        private Selrefen.Controls.GelButton record;
        private System.Windows.Forms.CheckBox useCleanSlate;
        private Selrefen.Controls.ColorComboBox slateColor;
        private Selrefen.Controls.FastPanel fastPanel6;
        private Selrefen.Controls.FastLabel fastLabel3;
        private Selrefen.Controls.GelButton changeEventStorage;
        private Selrefen.Controls.FastLabel storagePath;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// True only inside Showing's try block. The autoDeleteEvents, soundSelector1,
        /// useCleanSlate and slateColor handlers check it and skip writing settings while controls
        /// are being filled; the other change handlers do not check it.
        /// </summary>
        private bool _Loading;

        /// <summary>
        /// Indexed by quality.Value minus quality.Minimum, so slider values 1..3 map to entries
        /// 0..2.
        /// </summary>
        private string[] QualityStrings = new string[]
            {
                "Good quality, smaller size",
                "Better quality, larger size",
                "Best quality, largest size"
            };

        public ConfigurationPage()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Shows the manager's no-camera image until a preview is attached. The
            // CameraConnection handler added next stays for the page's whole life and is removed
            // in Dispose, not in Hiding.
            previewBox.Image = Startup.StartupMain.CameraManager.NoCamera;
            Startup.StartupMain.CameraManager.CameraConnection +=new CameraEventHandler(OnCameraConnection);
            
            
            // Keeps the designer's crimson but with alpha 64, so the sensitivity mark on the
            // motion meter is drawn translucent.
            motion.SecondaryColor = Color.FromArgb(64, motion.SecondaryColor);
            this.Image = ImageManager.LoadImage("Camera-48");
            pictureBox2.Image = ImageManager.LoadImage("Win-18");
            
            // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
            // Colors brighter than 0.85 are dropped, and so are colors with zero saturation other
            // than black. For example, White (brightness 1.0) and Gray (saturation 0) are removed,
            // while Black stays.
            for(int c=slateColor.Items.Count - 1; c>=0; c--)
            {
				Color testcolor = slateColor[c];
               
                // Prevent high brightness colors
                if (testcolor.GetBrightness() > 0.85)
                    slateColor.Items.RemoveAt(c);
                else if (testcolor.GetSaturation() == 0)
                    if (testcolor != Color.Black)
                        slateColor.Items.RemoveAt(c);
            }
            
        }
       

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // A new delegate for the same target and method compares equal, so this removes
                // the handler added in the constructor.
                Startup.StartupMain.CameraManager.CameraConnection -= new CameraEventHandler(OnCameraConnection);
                Startup.StartupMain.CameraManager.RemovePreviewBox(previewBox);
                if (components != null) 
                {
                    components.Dispose();
                    components = null;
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
            this.setupCamera = new Selrefen.Controls.GelButton();
            this.previewBox = new Selrefen.Controls.FastImageBox();
            this.gelBorderPanel1 = new Selrefen.Controls.GelBorderPanel();
            this.motion = new Selrefen.Controls.GelProgress();
            this.autoDeleteEvents = new System.Windows.Forms.CheckBox();
            this.fastLabel2 = new Selrefen.Controls.FastLabel();
            this.fastPanel1 = new Selrefen.Controls.FastPanel();
            this.cameraOptionsPanel = new Selrefen.Controls.FastPanel();
            this.cameraSelector1 = new Selrefen.Garrilin.CameraSelector();
            this.options = new Selrefen.Controls.GelButton();
            this.externalView = new Selrefen.Controls.GelButton();
            this.showMask = new Selrefen.Controls.GelButton();
            this.fastLabel12 = new Selrefen.Controls.FastLabel();
            this.soundSelector1 = new Selrefen.Controls.SoundSelector();
            this.record = new Selrefen.Controls.GelButton();
            this.schedulesHeader = new Selrefen.Controls.GradientHeader();
            this.addCamera = new Selrefen.Controls.GelButton();
            this.removeCamera = new Selrefen.Controls.GelButton();
            this.fastPanel18 = new Selrefen.Controls.FastPanel();
            this.activateStealth = new Selrefen.Controls.GelButton();
            this.stealthPassword = new Selrefen.Controls.GelButton();
            this.gradientHeader1 = new Selrefen.Controls.GradientHeader();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.fastPanel4 = new Selrefen.Controls.FastPanel();
            this.fastPanel5 = new Selrefen.Controls.FastPanel();
            this.fastPanel2 = new Selrefen.Controls.FastPanel();
            this.slateColor = new Selrefen.Controls.ColorComboBox();
            this.useCleanSlate = new System.Windows.Forms.CheckBox();
            this.ftpSettings = new Selrefen.Controls.GelButton();
            this.email = new Selrefen.Controls.GelButton();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.startupOnLogin = new System.Windows.Forms.CheckBox();
            this.hotkey = new System.Windows.Forms.TextBox();
            this.fastLabel14 = new Selrefen.Controls.FastLabel();
            this.gradientHeader3 = new Selrefen.Controls.GradientHeader();
            this.fastPanel7 = new Selrefen.Controls.FastPanel();
            this.changeEventStorage = new Selrefen.Controls.GelButton();
            this.fastPanel6 = new Selrefen.Controls.FastPanel();
            this.storagePath = new Selrefen.Controls.FastLabel();
            this.fastLabel3 = new Selrefen.Controls.FastLabel();
            this.fastPanel14 = new Selrefen.Controls.FastPanel();
            this.framerateText = new Selrefen.Controls.FastLabel();
            this.fastLabel13 = new Selrefen.Controls.FastLabel();
            this.fastPanel3 = new Selrefen.Controls.FastPanel();
            this.qualityText = new Selrefen.Controls.FastLabel();
            this.fastLabel10 = new Selrefen.Controls.FastLabel();
            this.applyFramerate = new Selrefen.Controls.GelButton();
            this.framerate = new Selrefen.Controls.GelSlider();
            this.quality = new Selrefen.Controls.GelSlider();
            this.fastPanel16 = new Selrefen.Controls.FastPanel();
            this.currentUsage = new Selrefen.Controls.FastLabel();
            this.fastLabel11 = new Selrefen.Controls.FastLabel();
            this.fastPanel15 = new Selrefen.Controls.FastPanel();
            this.limitText = new Selrefen.Controls.FastLabel();
            this.fastLabel9 = new Selrefen.Controls.FastLabel();
            this.diskUsage = new Selrefen.Controls.GelSlider();
            this.fastPanel11 = new Selrefen.Controls.FastPanel();
            this.daysFollow2 = new Selrefen.Controls.FastLabel();
            this.oldDays = new System.Windows.Forms.TextBox();
            this.deleteNow = new Selrefen.Controls.GelButton();
            this.gradientHeader4 = new Selrefen.Controls.GradientHeader();
            this.fastLabel4 = new Selrefen.Controls.FastLabel();
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.hints = new Selrefen.Controls.HintManager(this.components);
            this.gelBorderPanel1.SuspendLayout();
            this.fastPanel1.SuspendLayout();
            this.cameraOptionsPanel.SuspendLayout();
            this.schedulesHeader.SuspendLayout();
            this.fastPanel18.SuspendLayout();
            this.fastPanel5.SuspendLayout();
            this.fastPanel2.SuspendLayout();
            this.fastPanel7.SuspendLayout();
            this.fastPanel6.SuspendLayout();
            this.fastPanel14.SuspendLayout();
            this.fastPanel3.SuspendLayout();
            this.fastPanel16.SuspendLayout();
            this.fastPanel15.SuspendLayout();
            this.fastPanel11.SuspendLayout();
            this.SuspendLayout();
            // 
            // setupCamera
            // 
            this.setupCamera.Enabled = false;
            this.help.SetHelpUrl(this.setupCamera, "#camerasetup");
            this.hints.SetHint(this.setupCamera, "Click to change the camera settings");
            this.setupCamera.Location = new System.Drawing.Point(0, 387);
            this.setupCamera.Name = "setupCamera";
            this.setupCamera.Size = new System.Drawing.Size(52, 23);
            this.setupCamera.TabIndex = 2;
            this.setupCamera.Text = "Setup";
            this.setupCamera.Click += new System.EventHandler(this.setupCamera_Click);
            // 
            // previewBox
            // 
            this.previewBox.AutoCenter = true;
            this.previewBox.BackColor = System.Drawing.Color.Beige;
            this.previewBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.help.SetHelpUrl(this.previewBox, "#liveview");
            this.hints.SetHint(this.previewBox, "Double-click for external live view");
            this.previewBox.Image = null;
            this.previewBox.ImageSize = new System.Drawing.Size(0, 0);
            this.previewBox.Location = new System.Drawing.Point(16, 16);
            this.previewBox.Name = "previewBox";
            this.previewBox.Size = new System.Drawing.Size(352, 287);
            this.previewBox.DoubleClick += new System.EventHandler(this.previewBox_DoubleClick);
            // 
            // gelBorderPanel1
            // 
            this.gelBorderPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.Hybrid;
            this.gelBorderPanel1.BaseColor = System.Drawing.Color.Beige;
            this.gelBorderPanel1.BorderWidth = 16;
            this.gelBorderPanel1.Controls.Add(this.motion);
            this.gelBorderPanel1.Controls.Add(this.previewBox);
            this.gelBorderPanel1.DockPadding.Bottom = 37;
            this.gelBorderPanel1.DockPadding.Left = 16;
            this.gelBorderPanel1.DockPadding.Right = 16;
            this.gelBorderPanel1.DockPadding.Top = 16;
            this.help.SetHelpUrl(this.gelBorderPanel1, "liveview.html");
            this.gelBorderPanel1.Location = new System.Drawing.Point(0, 0);
            this.gelBorderPanel1.Name = "gelBorderPanel1";
            this.gelBorderPanel1.Size = new System.Drawing.Size(384, 340);
            this.gelBorderPanel1.TabIndex = 0;
            this.gelBorderPanel1.Text = "gelBorderPanel1";
            // 
            // motion
            // 
            this.motion.BackColor = System.Drawing.SystemColors.Control;
            this.motion.GelBackColor = System.Drawing.Color.Beige;
            this.motion.GelColor = System.Drawing.Color.LightGreen;
            this.help.SetHelpUrl(this.motion, "#motionmeter");
            this.hints.SetHint(this.motion, "Indicates current motion level of the selected camera");
            this.motion.Location = new System.Drawing.Point(16, 307);
            this.motion.Name = "motion";
            this.motion.SecondaryColor = System.Drawing.Color.Crimson;
            this.motion.ShowSecondary = true;
            this.motion.Size = new System.Drawing.Size(352, 17);
            this.motion.TabIndex = 0;
            this.motion.TabStop = false;
            // 
            // autoDeleteEvents
            // 
            this.autoDeleteEvents.Dock = System.Windows.Forms.DockStyle.Left;
            this.autoDeleteEvents.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hints.SetHint(this.autoDeleteEvents, "Check this box to automatically delete uncategorized events");
            this.autoDeleteEvents.Location = new System.Drawing.Point(0, 0);
            this.autoDeleteEvents.Name = "autoDeleteEvents";
            this.autoDeleteEvents.Size = new System.Drawing.Size(211, 21);
            this.autoDeleteEvents.TabIndex = 0;
            this.autoDeleteEvents.Text = "Auto-delete uncategorized events after";
            this.autoDeleteEvents.CheckedChanged += new System.EventHandler(this.autoDeleteEvents_CheckedChanged);
            // 
            // fastLabel2
            // 
            this.fastLabel2.AutoSize = true;
            this.help.SetHelpUrl(this.fastLabel2, "#hotkey");
            this.fastLabel2.Location = new System.Drawing.Point(0, 7);
            this.fastLabel2.Name = "fastLabel2";
            this.fastLabel2.Size = new System.Drawing.Size(169, 16);
            this.fastLabel2.TabIndex = 0;
            this.fastLabel2.Text = "Activate Garrilin with this hotkey:";
            // 
            // fastPanel1
            // 
            this.fastPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel1.Controls.Add(this.cameraOptionsPanel);
            this.fastPanel1.Controls.Add(this.schedulesHeader);
            this.fastPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastPanel1.FirstColor = System.Drawing.Color.Empty;
            this.fastPanel1.Location = new System.Drawing.Point(0, 0);
            this.fastPanel1.Name = "fastPanel1";
            this.fastPanel1.SecondColor = System.Drawing.Color.Empty;
            this.fastPanel1.Size = new System.Drawing.Size(389, 606);
            this.fastPanel1.TabIndex = 0;
            this.fastPanel1.UseBackColor = true;
            // 
            // cameraOptionsPanel
            // 
            this.cameraOptionsPanel.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.cameraOptionsPanel.Controls.Add(this.gelBorderPanel1);
            this.cameraOptionsPanel.Controls.Add(this.cameraSelector1);
            this.cameraOptionsPanel.Controls.Add(this.setupCamera);
            this.cameraOptionsPanel.Controls.Add(this.options);
            this.cameraOptionsPanel.Controls.Add(this.externalView);
            this.cameraOptionsPanel.Controls.Add(this.showMask);
            this.cameraOptionsPanel.Controls.Add(this.fastLabel12);
            this.cameraOptionsPanel.Controls.Add(this.soundSelector1);
            this.cameraOptionsPanel.Controls.Add(this.record);
            this.cameraOptionsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.cameraOptionsPanel, "cameraoptions.html");
            this.cameraOptionsPanel.Location = new System.Drawing.Point(0, 32);
            this.cameraOptionsPanel.Name = "cameraOptionsPanel";
            this.cameraOptionsPanel.Size = new System.Drawing.Size(389, 490);
            this.cameraOptionsPanel.TabIndex = 1;
            this.cameraOptionsPanel.UseBackColor = true;
            // 
            // cameraSelector1
            // 
            this.cameraSelector1.BackColor = System.Drawing.Color.Khaki;
            this.cameraSelector1.BaseColor = System.Drawing.Color.Beige;
            this.cameraSelector1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this.cameraSelector1, "liveview.html#cameraselector");
            this.hints.SetHint(this.cameraSelector1, "Click the arrows to switch the live camera view");
            this.cameraSelector1.Location = new System.Drawing.Point(0, 340);
            this.cameraSelector1.Name = "cameraSelector1";
            this.cameraSelector1.Selected = null;
            this.cameraSelector1.SelectedDevice = null;
            this.cameraSelector1.SelectedIndex = -1;
            this.cameraSelector1.Size = new System.Drawing.Size(384, 40);
            this.cameraSelector1.TabIndex = 1;
            this.cameraSelector1.Text = "No camera detected.";
            this.cameraSelector1.SelectedChanged += new System.EventHandler(this.cameraSelector1_SelectedChanged);
            // 
            // options
            // 
            this.options.Enabled = false;
            this.help.SetHelpUrl(this.options, "#cameraoptions");
            this.hints.SetHint(this.options, "Click to change the camera input options");
            this.options.Location = new System.Drawing.Point(55, 387);
            this.options.Name = "options";
            this.options.Size = new System.Drawing.Size(57, 23);
            this.options.TabIndex = 3;
            this.options.Text = "Options";
            this.options.Click += new System.EventHandler(this.options_Click);
            // 
            // externalView
            // 
            this.externalView.BaseColor = System.Drawing.Color.Beige;
            this.help.SetHelpUrl(this.externalView, "#externalview");
            this.hints.SetHint(this.externalView, "Click to toggle the external live view of the camera");
            this.externalView.Location = new System.Drawing.Point(217, 387);
            this.externalView.Name = "externalView";
            this.externalView.PushedColor = System.Drawing.Color.CornflowerBlue;
            this.externalView.Size = new System.Drawing.Size(88, 23);
            this.externalView.TabIndex = 5;
            this.externalView.Text = "External View";
            this.externalView.ToggleButton = true;
            this.externalView.Click += new System.EventHandler(this.externalView_Click);
            // 
            // showMask
            // 
            this.showMask.BaseColor = System.Drawing.Color.Beige;
            this.showMask.Enabled = false;
            this.help.SetHelpUrl(this.showMask, "#showmask");
            this.hints.SetHint(this.showMask, "Click to toggle the camera mask overlay");
            this.showMask.Location = new System.Drawing.Point(308, 387);
            this.showMask.Name = "showMask";
            this.showMask.PushedColor = System.Drawing.Color.CornflowerBlue;
            this.showMask.Size = new System.Drawing.Size(75, 23);
            this.showMask.TabIndex = 6;
            this.showMask.Text = "Show Mask";
            this.showMask.ToggleButton = true;
            this.showMask.Click += new System.EventHandler(this.showMask_Click);
            // 
            // fastLabel12
            // 
            this.fastLabel12.AutoSize = true;
            this.help.SetHelpUrl(this.fastLabel12, "#soundalerts");
            this.fastLabel12.Location = new System.Drawing.Point(0, 417);
            this.fastLabel12.Name = "fastLabel12";
            this.fastLabel12.Size = new System.Drawing.Size(202, 16);
            this.fastLabel12.TabIndex = 7;
            this.fastLabel12.Text = "Play this sound for events on this camera:";
            // 
            // soundSelector1
            // 
            this.soundSelector1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this.soundSelector1, "#soundalerts");
            this.soundSelector1.Location = new System.Drawing.Point(0, 435);
            this.soundSelector1.Name = "soundSelector1";
            this.soundSelector1.Size = new System.Drawing.Size(229, 48);
            this.soundSelector1.TabIndex = 8;
            this.soundSelector1.SelectedChanged += new System.EventHandler(this.soundSelector1_SelectedChanged);
            this.soundSelector1.SoundAdded += new Selrefen.Controls.SoundItemEventHandler(this.soundSelector1_SoundAdded);
            this.soundSelector1.SoundRemoved += new Selrefen.Controls.SoundItemEventHandler(this.soundSelector1_SoundRemoved);
            // 
            // record
            // 
            this.record.BaseColor = System.Drawing.Color.Beige;
            this.help.SetHelpUrl(this.record, "#manualrecord");
            this.record.Location = new System.Drawing.Point(115, 387);
            this.record.Name = "record";
            this.record.PushedColor = System.Drawing.Color.CornflowerBlue;
            this.record.Size = new System.Drawing.Size(99, 23);
            this.record.TabIndex = 4;
            this.record.Text = "Record Now";
            this.record.ToggleButton = true;
            this.record.Click += new System.EventHandler(this.record_Click);
            // 
            // schedulesHeader
            // 
            this.schedulesHeader.Angle = 60;
            this.schedulesHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.schedulesHeader.Borders = Selrefen.Controls.BorderSide.Right;
            this.schedulesHeader.Controls.Add(this.addCamera);
            this.schedulesHeader.Controls.Add(this.removeCamera);
            this.schedulesHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.schedulesHeader.FirstColor = System.Drawing.Color.White;
            this.help.SetHelpUrl(this.schedulesHeader, "cameraoptions.html");
            this.schedulesHeader.Location = new System.Drawing.Point(0, 0);
            this.schedulesHeader.Name = "schedulesHeader";
            this.schedulesHeader.SecondColor = System.Drawing.Color.Khaki;
            this.schedulesHeader.Size = new System.Drawing.Size(389, 32);
            this.schedulesHeader.TabIndex = 0;
            this.schedulesHeader.Text = "Camera Options";
            // 
            // addCamera
            // 
            this.help.SetHelpUrl(this.addCamera, "#addcamera");
            this.hints.SetHint(this.addCamera, "Click to add a camera to Garrilin");
            this.addCamera.Location = new System.Drawing.Point(271, 5);
            this.addCamera.Name = "addCamera";
            this.addCamera.Size = new System.Drawing.Size(50, 23);
            this.addCamera.TabIndex = 0;
            this.addCamera.Text = "Add";
            this.addCamera.Click += new System.EventHandler(this.addCamera_Click);
            // 
            // removeCamera
            // 
            this.removeCamera.Enabled = false;
            this.help.SetHelpUrl(this.removeCamera, "#removecamera");
            this.hints.SetHint(this.removeCamera, "Remove the selected camera from Garrilin");
            this.removeCamera.Location = new System.Drawing.Point(324, 5);
            this.removeCamera.Name = "removeCamera";
            this.removeCamera.Size = new System.Drawing.Size(60, 23);
            this.removeCamera.TabIndex = 1;
            this.removeCamera.Text = "Remove";
            this.removeCamera.Click += new System.EventHandler(this.removeCamera_Click);
            // 
            // fastPanel18
            // 
            this.fastPanel18.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel18.Controls.Add(this.activateStealth);
            this.fastPanel18.Controls.Add(this.stealthPassword);
            this.fastPanel18.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.fastPanel18, "stealthoptions.html");
            this.fastPanel18.Location = new System.Drawing.Point(0, 268);
            this.fastPanel18.Name = "fastPanel18";
            this.fastPanel18.Size = new System.Drawing.Size(441, 39);
            this.fastPanel18.TabIndex = 3;
            this.fastPanel18.UseBackColor = true;
            // 
            // activateStealth
            // 
            this.activateStealth.Enabled = false;
            this.help.SetHelpUrl(this.activateStealth, "#activate");
            this.hints.SetHint(this.activateStealth, "Click to turn on stealth mode");
            this.activateStealth.Location = new System.Drawing.Point(99, 7);
            this.activateStealth.Name = "activateStealth";
            this.activateStealth.Size = new System.Drawing.Size(58, 23);
            this.activateStealth.TabIndex = 1;
            this.activateStealth.Text = "Activate";
            this.activateStealth.Click += new System.EventHandler(this.activateStealth_Click);
            // 
            // stealthPassword
            // 
            this.help.SetHelpUrl(this.stealthPassword, "#password");
            this.hints.SetHint(this.stealthPassword, "Click to change the stealth mode password");
            this.stealthPassword.Location = new System.Drawing.Point(0, 7);
            this.stealthPassword.Name = "stealthPassword";
            this.stealthPassword.Size = new System.Drawing.Size(96, 23);
            this.stealthPassword.TabIndex = 0;
            this.stealthPassword.Text = "Set Password";
            this.stealthPassword.Click += new System.EventHandler(this.stealthPassword_Click);
            // 
            // gradientHeader1
            // 
            this.gradientHeader1.Angle = 60;
            this.gradientHeader1.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.gradientHeader1.Borders = Selrefen.Controls.BorderSide.Right;
            this.gradientHeader1.Dock = System.Windows.Forms.DockStyle.Top;
            this.gradientHeader1.FirstColor = System.Drawing.Color.White;
            this.help.SetHelpUrl(this.gradientHeader1, "stealthoptions.html");
            this.gradientHeader1.Location = new System.Drawing.Point(0, 236);
            this.gradientHeader1.Name = "gradientHeader1";
            this.gradientHeader1.SecondColor = System.Drawing.Color.Khaki;
            this.gradientHeader1.Size = new System.Drawing.Size(441, 32);
            this.gradientHeader1.TabIndex = 2;
            this.gradientHeader1.Text = "Stealth Mode";
            // 
            // pictureBox4
            // 
            this.pictureBox4.Location = new System.Drawing.Point(0, 0);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.TabIndex = 0;
            this.pictureBox4.TabStop = false;
            // 
            // fastPanel4
            // 
            this.fastPanel4.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastPanel4.Location = new System.Drawing.Point(389, 0);
            this.fastPanel4.Name = "fastPanel4";
            this.fastPanel4.Size = new System.Drawing.Size(3, 606);
            this.fastPanel4.TabIndex = 2;
            this.fastPanel4.UseBackColor = true;
            // 
            // fastPanel5
            // 
            this.fastPanel5.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel5.Controls.Add(this.fastPanel2);
            this.fastPanel5.Controls.Add(this.gradientHeader3);
            this.fastPanel5.Controls.Add(this.fastPanel18);
            this.fastPanel5.Controls.Add(this.gradientHeader1);
            this.fastPanel5.Controls.Add(this.fastPanel7);
            this.fastPanel5.Controls.Add(this.gradientHeader4);
            this.fastPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fastPanel5.FirstColor = System.Drawing.Color.Empty;
            this.fastPanel5.Location = new System.Drawing.Point(392, 0);
            this.fastPanel5.Name = "fastPanel5";
            this.fastPanel5.SecondColor = System.Drawing.Color.Empty;
            this.fastPanel5.Size = new System.Drawing.Size(441, 606);
            this.fastPanel5.TabIndex = 1;
            this.fastPanel5.UseBackColor = true;
            // 
            // fastPanel2
            // 
            this.fastPanel2.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel2.Controls.Add(this.slateColor);
            this.fastPanel2.Controls.Add(this.useCleanSlate);
            this.fastPanel2.Controls.Add(this.ftpSettings);
            this.fastPanel2.Controls.Add(this.email);
            this.fastPanel2.Controls.Add(this.pictureBox2);
            this.fastPanel2.Controls.Add(this.startupOnLogin);
            this.fastPanel2.Controls.Add(this.fastLabel2);
            this.fastPanel2.Controls.Add(this.hotkey);
            this.fastPanel2.Controls.Add(this.fastLabel14);
            this.fastPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.fastPanel2, "generaloptions.html");
            this.fastPanel2.Location = new System.Drawing.Point(0, 340);
            this.fastPanel2.Name = "fastPanel2";
            this.fastPanel2.Size = new System.Drawing.Size(441, 133);
            this.fastPanel2.TabIndex = 5;
            this.fastPanel2.UseBackColor = true;
            // 
            // slateColor
            // 
            this.help.SetHelpUrl(this.slateColor, "#colorscheme");
            this.slateColor.Location = new System.Drawing.Point(184, 90);
            this.slateColor.MaxDropDownItems = 16;
            this.slateColor.Name = "slateColor";
            this.slateColor.SelectedColor = System.Drawing.Color.Black;
            this.slateColor.Size = new System.Drawing.Size(192, 22);
            this.slateColor.TabIndex = 8;
            this.slateColor.SelectedIndexChanged += new System.EventHandler(this.slateColor_SelectedIndexChanged);
            // 
            // useCleanSlate
            // 
            this.useCleanSlate.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.useCleanSlate, "#colorscheme");
            this.hints.SetHint(this.useCleanSlate, "Check this box to use the Clean Slate color scheme");
            this.useCleanSlate.Location = new System.Drawing.Point(0, 91);
            this.useCleanSlate.Name = "useCleanSlate";
            this.useCleanSlate.Size = new System.Drawing.Size(181, 19);
            this.useCleanSlate.TabIndex = 7;
            this.useCleanSlate.Text = "Use the Clean Slate color scheme";
            this.useCleanSlate.CheckedChanged += new System.EventHandler(this.useCleanSlate_CheckedChanged);
            // 
            // ftpSettings
            // 
            this.help.SetHelpUrl(this.ftpSettings, "#webpublishing");
            this.hints.SetHint(this.ftpSettings, "Click to set up how Garrilin will publish your cameras to the web");
            this.ftpSettings.Location = new System.Drawing.Point(0, 59);
            this.ftpSettings.Name = "ftpSettings";
            this.ftpSettings.Size = new System.Drawing.Size(96, 23);
            this.ftpSettings.TabIndex = 5;
            this.ftpSettings.Text = "Web Publishing";
            this.ftpSettings.Click += new System.EventHandler(this.ftpSettings_Click);
            // 
            // email
            // 
            this.help.SetHelpUrl(this.email, "#emailsettings");
            this.hints.SetHint(this.email, "Click to configure how Garrilin will send you email");
            this.email.Location = new System.Drawing.Point(99, 59);
            this.email.Name = "email";
            this.email.Size = new System.Drawing.Size(96, 23);
            this.email.TabIndex = 6;
            this.email.Text = "Email Settings";
            this.email.Click += new System.EventHandler(this.email_Click);
            // 
            // pictureBox2
            // 
            this.help.SetHelpUrl(this.pictureBox2, "#hotkey");
            this.pictureBox2.Location = new System.Drawing.Point(173, 6);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(18, 18);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 10;
            this.pictureBox2.TabStop = false;
            // 
            // startupOnLogin
            // 
            this.startupOnLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.help.SetHelpUrl(this.startupOnLogin, "#startup");
            this.hints.SetHint(this.startupOnLogin, "Check this box to start Garrilin automatically each time you log in to Windows");
            this.startupOnLogin.Location = new System.Drawing.Point(0, 33);
            this.startupOnLogin.Name = "startupOnLogin";
            this.startupOnLogin.Size = new System.Drawing.Size(217, 19);
            this.startupOnLogin.TabIndex = 4;
            this.startupOnLogin.Text = "Start Garrilin when I log in to Windows";
            // 
            // hotkey
            // 
            this.help.SetHelpUrl(this.hotkey, "#hotkey");
            this.hints.SetHint(this.hotkey, "Type a letter or number here for activating Garrilin");
            this.hotkey.Location = new System.Drawing.Point(209, 7);
            this.hotkey.Name = "hotkey";
            this.hotkey.Size = new System.Drawing.Size(20, 21);
            this.hotkey.TabIndex = 3;
            this.hotkey.Text = "Y";
            this.hotkey.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.hotkey.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hotkey_MouseDown);
            this.hotkey.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.hotkey_KeyPress);
            this.hotkey.Enter += new System.EventHandler(this.hotkey_Enter);
            // 
            // fastLabel14
            // 
            this.fastLabel14.AutoSize = true;
            this.help.SetHelpUrl(this.fastLabel14, "#hotkey");
            this.fastLabel14.Location = new System.Drawing.Point(196, 7);
            this.fastLabel14.Name = "fastLabel14";
            this.fastLabel14.Size = new System.Drawing.Size(8, 16);
            this.fastLabel14.TabIndex = 2;
            this.fastLabel14.Text = "+";
            // 
            // gradientHeader3
            //
            this.gradientHeader3.Angle = 60;
            this.gradientHeader3.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.gradientHeader3.Dock = System.Windows.Forms.DockStyle.Top;
            this.gradientHeader3.FirstColor = System.Drawing.Color.White;
            this.help.SetHelpUrl(this.gradientHeader3, "generaloptions.html");
            this.gradientHeader3.Location = new System.Drawing.Point(0, 307);
            this.gradientHeader3.Name = "gradientHeader3";
            this.gradientHeader3.SecondColor = System.Drawing.Color.Khaki;
            this.gradientHeader3.Size = new System.Drawing.Size(441, 33);
            this.gradientHeader3.TabIndex = 4;
            this.gradientHeader3.Text = "General Settings";
            // 
            // fastPanel7
            // 
            this.fastPanel7.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel7.Controls.Add(this.changeEventStorage);
            this.fastPanel7.Controls.Add(this.fastPanel6);
            this.fastPanel7.Controls.Add(this.fastPanel14);
            this.fastPanel7.Controls.Add(this.fastPanel3);
            this.fastPanel7.Controls.Add(this.applyFramerate);
            this.fastPanel7.Controls.Add(this.framerate);
            this.fastPanel7.Controls.Add(this.quality);
            this.fastPanel7.Controls.Add(this.fastPanel16);
            this.fastPanel7.Controls.Add(this.fastPanel15);
            this.fastPanel7.Controls.Add(this.diskUsage);
            this.fastPanel7.Controls.Add(this.fastPanel11);
            this.fastPanel7.Controls.Add(this.deleteNow);
            this.fastPanel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.fastPanel7, "eventsettings.html");
            this.fastPanel7.Location = new System.Drawing.Point(0, 32);
            this.fastPanel7.Name = "fastPanel7";
            this.fastPanel7.Size = new System.Drawing.Size(441, 204);
            this.fastPanel7.TabIndex = 1;
            this.fastPanel7.UseBackColor = true;
            // 
            // changeEventStorage
            // 
            this.changeEventStorage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.help.SetHelpUrl(this.changeEventStorage, "#storagelocation");
            this.hints.SetHint(this.changeEventStorage, "Click to change the folder where events are stored");
            this.changeEventStorage.Location = new System.Drawing.Point(337, 177);
            this.changeEventStorage.Name = "changeEventStorage";
            this.changeEventStorage.Size = new System.Drawing.Size(96, 23);
            this.changeEventStorage.TabIndex = 11;
            this.changeEventStorage.Text = "Change...";
            this.changeEventStorage.Click += new System.EventHandler(this.changeEventStorage_Click);
            // 
            // fastPanel6
            // 
            this.fastPanel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fastPanel6.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel6.Controls.Add(this.storagePath);
            this.fastPanel6.Controls.Add(this.fastLabel3);
            this.help.SetHelpUrl(this.fastPanel6, "#storagelocation");
            this.fastPanel6.Location = new System.Drawing.Point(0, 180);
            this.fastPanel6.Name = "fastPanel6";
            this.fastPanel6.Size = new System.Drawing.Size(330, 17);
            this.fastPanel6.TabIndex = 10;
            this.fastPanel6.UseBackColor = true;
            // 
            // storagePath
            // 
            this.storagePath.Cursor = System.Windows.Forms.Cursors.Hand;
            this.storagePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.storagePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.storagePath.ForeColor = System.Drawing.Color.Blue;
            this.storagePath.Location = new System.Drawing.Point(115, 0);
            this.storagePath.Name = "storagePath";
            this.storagePath.Size = new System.Drawing.Size(215, 17);
            this.storagePath.TabIndex = 1;
            this.storagePath.Text = "C:\\Documents and Settings\\All Users\\Application Data\\Garrilin\\Events";
            this.storagePath.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.storagePath.Trimming = System.Drawing.StringTrimming.EllipsisPath;
            this.storagePath.Click += new System.EventHandler(this.storagePath_Click);
            // 
            // fastLabel3
            // 
            this.fastLabel3.AutoSize = true;
            this.fastLabel3.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel3.Location = new System.Drawing.Point(0, 0);
            this.fastLabel3.Name = "fastLabel3";
            this.fastLabel3.Size = new System.Drawing.Size(115, 17);
            this.fastLabel3.TabIndex = 0;
            this.fastLabel3.Text = "Event storage location: ";
            this.fastLabel3.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // fastPanel14
            // 
            this.fastPanel14.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel14.Controls.Add(this.framerateText);
            this.fastPanel14.Controls.Add(this.fastLabel13);
            this.help.SetHelpUrl(this.fastPanel14, "#framequantity");
            this.fastPanel14.Location = new System.Drawing.Point(0, 45);
            this.fastPanel14.Name = "fastPanel14";
            this.fastPanel14.Size = new System.Drawing.Size(282, 17);
            this.fastPanel14.TabIndex = 2;
            this.fastPanel14.UseBackColor = true;
            // 
            // framerateText
            // 
            this.framerateText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.framerateText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.framerateText.Location = new System.Drawing.Point(89, 0);
            this.framerateText.Name = "framerateText";
            this.framerateText.Size = new System.Drawing.Size(193, 17);
            this.framerateText.TabIndex = 1;
            this.framerateText.Text = "30 frames/sec";
            this.framerateText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // fastLabel13
            // 
            this.fastLabel13.AutoSize = true;
            this.fastLabel13.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel13.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.fastLabel13.Location = new System.Drawing.Point(0, 0);
            this.fastLabel13.Name = "fastLabel13";
            this.fastLabel13.Size = new System.Drawing.Size(89, 17);
            this.fastLabel13.TabIndex = 0;
            this.fastLabel13.Text = "Limit recording to: ";
            this.fastLabel13.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // fastPanel3
            // 
            this.fastPanel3.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel3.Controls.Add(this.qualityText);
            this.fastPanel3.Controls.Add(this.fastLabel10);
            this.help.SetHelpUrl(this.fastPanel3, "#videoquality");
            this.fastPanel3.Location = new System.Drawing.Point(0, 4);
            this.fastPanel3.Name = "fastPanel3";
            this.fastPanel3.Size = new System.Drawing.Size(282, 17);
            this.fastPanel3.TabIndex = 0;
            this.fastPanel3.UseBackColor = true;
            // 
            // qualityText
            // 
            this.qualityText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.qualityText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.qualityText.Location = new System.Drawing.Point(68, 0);
            this.qualityText.Name = "qualityText";
            this.qualityText.Size = new System.Drawing.Size(214, 17);
            this.qualityText.TabIndex = 1;
            this.qualityText.Text = "Decent quality";
            this.qualityText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // fastLabel10
            // 
            this.fastLabel10.AutoSize = true;
            this.fastLabel10.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel10.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.fastLabel10.Location = new System.Drawing.Point(0, 0);
            this.fastLabel10.Name = "fastLabel10";
            this.fastLabel10.Size = new System.Drawing.Size(68, 17);
            this.fastLabel10.TabIndex = 0;
            this.fastLabel10.Text = "Video quality: ";
            this.fastLabel10.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // applyFramerate
            // 
            this.applyFramerate.Enabled = false;
            this.help.SetHelpUrl(this.applyFramerate, "#framequantity");
            this.hints.SetHint(this.applyFramerate, "Click to apply the new recording framerate");
            this.applyFramerate.Location = new System.Drawing.Point(286, 63);
            this.applyFramerate.Name = "applyFramerate";
            this.applyFramerate.Size = new System.Drawing.Size(55, 23);
            this.applyFramerate.TabIndex = 4;
            this.applyFramerate.Text = "Apply";
            this.applyFramerate.Click += new System.EventHandler(this.applyFramerate_Click);
            // 
            // framerate
            // 
            this.framerate.GelBackColor = System.Drawing.Color.Beige;
            this.framerate.GelColor = System.Drawing.Color.CornflowerBlue;
            this.help.SetHelpUrl(this.framerate, "#framequantity");
            this.hints.SetHint(this.framerate, "Click to alter the maximum recording framerate");
            this.framerate.Location = new System.Drawing.Point(0, 66);
            this.framerate.Maximum = ((long)(30));
            this.framerate.Minimum = ((long)(5));
            this.framerate.Name = "framerate";
            this.framerate.SecondaryColor = System.Drawing.Color.Empty;
            this.framerate.SecondaryValue = 30;
            this.framerate.Size = new System.Drawing.Size(282, 17);
            this.framerate.TabIndex = 3;
            this.framerate.Value = ((long)(30));
            this.framerate.ValueChanged += new System.EventHandler(this.framerate_ValueChanged);
            // 
            // quality
            // 
            this.quality.GelBackColor = System.Drawing.Color.Beige;
            this.quality.GelColor = System.Drawing.Color.CornflowerBlue;
            this.help.SetHelpUrl(this.quality, "#videoquality");
            this.hints.SetHint(this.quality, "Click to select a video quality setting");
            this.quality.Location = new System.Drawing.Point(0, 25);
            this.quality.Maximum = ((long)(3));
            this.quality.Minimum = ((long)(1));
            this.quality.Name = "quality";
            this.quality.SecondaryColor = System.Drawing.Color.Empty;
            this.quality.SecondaryValue = 1;
            this.quality.Size = new System.Drawing.Size(282, 17);
            this.quality.TabIndex = 1;
            this.quality.Value = ((long)(2));
            this.quality.ValueChanged += new System.EventHandler(this.quality_ValueChanged);
            // 
            // fastPanel16
            // 
            this.fastPanel16.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel16.Controls.Add(this.currentUsage);
            this.fastPanel16.Controls.Add(this.fastLabel11);
            this.help.SetHelpUrl(this.fastPanel16, "#diskwarn");
            this.fastPanel16.Location = new System.Drawing.Point(0, 127);
            this.fastPanel16.Name = "fastPanel16";
            this.fastPanel16.Size = new System.Drawing.Size(282, 17);
            this.fastPanel16.TabIndex = 7;
            this.fastPanel16.UseBackColor = true;
            // 
            // currentUsage
            // 
            this.currentUsage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.currentUsage.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.currentUsage.Location = new System.Drawing.Point(97, 0);
            this.currentUsage.Name = "currentUsage";
            this.currentUsage.Size = new System.Drawing.Size(185, 17);
            this.currentUsage.TabIndex = 1;
            this.currentUsage.Text = "None";
            this.currentUsage.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // fastLabel11
            // 
            this.fastLabel11.AutoSize = true;
            this.fastLabel11.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel11.Location = new System.Drawing.Point(0, 0);
            this.fastLabel11.Name = "fastLabel11";
            this.fastLabel11.Size = new System.Drawing.Size(97, 17);
            this.fastLabel11.TabIndex = 0;
            this.fastLabel11.Text = "Current disk usage: ";
            this.fastLabel11.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // fastPanel15
            // 
            this.fastPanel15.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel15.Controls.Add(this.limitText);
            this.fastPanel15.Controls.Add(this.fastLabel9);
            this.help.SetHelpUrl(this.fastPanel15, "#diskwarn");
            this.fastPanel15.Location = new System.Drawing.Point(0, 85);
            this.fastPanel15.Name = "fastPanel15";
            this.fastPanel15.Size = new System.Drawing.Size(282, 17);
            this.fastPanel15.TabIndex = 5;
            this.fastPanel15.UseBackColor = true;
            // 
            // limitText
            // 
            this.limitText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.limitText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.limitText.Location = new System.Drawing.Point(156, 0);
            this.limitText.Name = "limitText";
            this.limitText.Size = new System.Drawing.Size(126, 17);
            this.limitText.TabIndex = 1;
            this.limitText.Text = "Unlimited";
            this.limitText.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // fastLabel9
            // 
            this.fastLabel9.AutoSize = true;
            this.fastLabel9.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel9.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.fastLabel9.Location = new System.Drawing.Point(0, 0);
            this.fastLabel9.Name = "fastLabel9";
            this.fastLabel9.Size = new System.Drawing.Size(156, 17);
            this.fastLabel9.TabIndex = 0;
            this.fastLabel9.Text = "Warn when disk usage reaches: ";
            this.fastLabel9.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // diskUsage
            // 
            this.diskUsage.GelBackColor = System.Drawing.Color.Beige;
            this.diskUsage.GelColor = System.Drawing.Color.CornflowerBlue;
            this.help.SetHelpUrl(this.diskUsage, "#diskwarn");
            this.hints.SetHint(this.diskUsage, "Click to select a remider limit for Garrilin disk usage");
            this.diskUsage.Location = new System.Drawing.Point(0, 107);
            this.diskUsage.Maximum = ((long)(10));
            this.diskUsage.Minimum = ((long)(0));
            this.diskUsage.Name = "diskUsage";
            this.diskUsage.SecondaryColor = System.Drawing.Color.LightGreen;
            this.diskUsage.SecondaryValue = 0;
            this.diskUsage.ShowSecondary = true;
            this.diskUsage.Size = new System.Drawing.Size(282, 17);
            this.diskUsage.TabIndex = 6;
            this.diskUsage.Value = ((long)(10));
            this.diskUsage.ValueChanged += new System.EventHandler(this.diskUsage_ValueChanged);
            // 
            // fastPanel11
            // 
            this.fastPanel11.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.fastPanel11.Controls.Add(this.daysFollow2);
            this.fastPanel11.Controls.Add(this.oldDays);
            this.fastPanel11.Controls.Add(this.autoDeleteEvents);
            this.help.SetHelpUrl(this.fastPanel11, "#autodelete");
            this.fastPanel11.Location = new System.Drawing.Point(0, 150);
            this.fastPanel11.Name = "fastPanel11";
            this.fastPanel11.Size = new System.Drawing.Size(278, 21);
            this.fastPanel11.TabIndex = 8;
            this.fastPanel11.UseBackColor = true;
            // 
            // daysFollow2
            // 
            this.daysFollow2.Dock = System.Windows.Forms.DockStyle.Left;
            this.daysFollow2.Location = new System.Drawing.Point(239, 0);
            this.daysFollow2.Name = "daysFollow2";
            this.daysFollow2.Size = new System.Drawing.Size(27, 21);
            this.daysFollow2.TabIndex = 2;
            this.daysFollow2.Text = "days";
            this.daysFollow2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // oldDays
            // 
            this.oldDays.Dock = System.Windows.Forms.DockStyle.Left;
            this.hints.SetHint(this.oldDays, "Enter the minimum number of days to retain uncategorized events");
            this.oldDays.Location = new System.Drawing.Point(211, 0);
            this.oldDays.MaxLength = 3;
            this.oldDays.Name = "oldDays";
            this.oldDays.Size = new System.Drawing.Size(28, 21);
            this.oldDays.TabIndex = 1;
            this.oldDays.Text = "30";
            this.oldDays.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numbers_KeyPress);
            this.oldDays.TextChanged += new System.EventHandler(this.oldDays_TextChanged);
            // 
            // deleteNow
            // 
            this.help.SetHelpUrl(this.deleteNow, "#autodelete");
            this.hints.SetHint(this.deleteNow, "Click to permanently delete any uncategorized events");
            this.deleteNow.Location = new System.Drawing.Point(286, 149);
            this.deleteNow.Name = "deleteNow";
            this.deleteNow.Size = new System.Drawing.Size(96, 23);
            this.deleteNow.TabIndex = 9;
            this.deleteNow.Text = "Delete Now";
            this.deleteNow.Click += new System.EventHandler(this.deleteNow_Click);
            // 
            // gradientHeader4
            // 
            this.gradientHeader4.Angle = 60;
            this.gradientHeader4.BackgroundMode = Selrefen.Controls.BackgroundMode.Solid;
            this.gradientHeader4.Borders = Selrefen.Controls.BorderSide.Right;
            this.gradientHeader4.Dock = System.Windows.Forms.DockStyle.Top;
            this.gradientHeader4.FirstColor = System.Drawing.Color.White;
            this.help.SetHelpUrl(this.gradientHeader4, "eventsettings.html");
            this.gradientHeader4.Location = new System.Drawing.Point(0, 0);
            this.gradientHeader4.Name = "gradientHeader4";
            this.gradientHeader4.SecondColor = System.Drawing.Color.Khaki;
            this.gradientHeader4.Size = new System.Drawing.Size(441, 32);
            this.gradientHeader4.TabIndex = 0;
            this.gradientHeader4.Text = "Event Settings";
            // 
            // fastLabel4
            // 
            this.help.SetHelpUrl(this.fastLabel4, "#emailserver");
            this.fastLabel4.Location = new System.Drawing.Point(0, 0);
            this.fastLabel4.Name = "fastLabel4";
            this.fastLabel4.Size = new System.Drawing.Size(100, 100);
            this.fastLabel4.TabIndex = 0;
            // 
            // ConfigurationPage
            // 
            this.BackColor = System.Drawing.Color.Khaki;
            this.Controls.Add(this.fastPanel5);
            this.Controls.Add(this.fastPanel4);
            this.Controls.Add(this.fastPanel1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.help.SetHelpUrl(this, "setupoverview.html");
            this.Name = "ConfigurationPage";
            this.Size = new System.Drawing.Size(833, 606);
            this.Text = "Setup";
            this.gelBorderPanel1.ResumeLayout(false);
            this.fastPanel1.ResumeLayout(false);
            this.cameraOptionsPanel.ResumeLayout(false);
            this.schedulesHeader.ResumeLayout(false);
            this.fastPanel18.ResumeLayout(false);
            this.fastPanel5.ResumeLayout(false);
            this.fastPanel2.ResumeLayout(false);
            this.fastPanel7.ResumeLayout(false);
            this.fastPanel6.ResumeLayout(false);
            this.fastPanel14.ResumeLayout(false);
            this.fastPanel3.ResumeLayout(false);
            this.fastPanel16.ResumeLayout(false);
            this.fastPanel15.ResumeLayout(false);
            this.fastPanel11.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        protected override void OnBackColorChanged(EventArgs e)
        {
            // Skips the update when the headers have not been created yet. Afterwards it makes
            // every header's gradient end in the page's back color, so ApplyColorSettings recolors
            // the headers too.
            if (this.schedulesHeader != null)
            {
                this.schedulesHeader.SecondColor = this.BackColor;
                this.gradientHeader1.SecondColor = this.BackColor;
                this.gradientHeader3.SecondColor = this.BackColor;
                this.gradientHeader4.SecondColor = this.BackColor;
            }
            

            base.OnBackColorChanged(e);
        }

        private void setupCamera_Click(object sender, System.EventArgs e)
        {
            SetupCamera(cameraSelector1.SelectedDevice);
        }

        private void SetupCamera(CameraDevice camera)
        {
            CameraManager manager = Startup.StartupMain.CameraManager;

            // Afterwards the selector's current entry is refreshed and repainted, because the
            // manager's setup may have changed what it shows.
            manager.SetupCamera(camera);

            cameraSelector1.UpdateSelected();
            cameraSelector1.Invalidate();
        }

        protected override void Showing()
        {
            // Suppress event change notifications while initializing controls
            _Loading = true;
            try
            {
                CameraManager manager = Startup.StartupMain.CameraManager;

                manager.CameraMotion += new CameraMotionEventHandler(OnCameraMotion);
                manager.ActiveCameraChanged += new EventHandler(OnActiveCameraChanged);
                manager.ManualRecordingChanged += new EventHandler(OnManualRecordingChanged);

                Preferences prefs = Startup.StartupMain.Preferences;


                // A negative total means the usage is not known yet. The handler is then called
                // once directly, so the label shows the current state (possibly "Calculating..."),
                // and is subscribed for later results.
                if (DataManager.TotalDiskUsage < 0)
                    DataManager.Active.CalculateDiskUsage();

                DataManager_TotalDiskUsageChanged(null, EventArgs.Empty);
                manager.TotalDiskUsageChanged +=new EventHandler(DataManager_TotalDiskUsageChanged);

                startupOnLogin.Checked = Preferences.StartGarrilinOnLogin;

                // Load notification sound files
                soundSelector1.Items.Clear();
                foreach (string custom in prefs.CustomSounds)
                {
                    soundSelector1.Items.Add(Path.GetFileNameWithoutExtension(custom), soundSelector1.DefaultSoundImage, custom);
                }

                hotkey.Text = new string(prefs.HotKeyChar, 1);

                // Maps the stored quality onto the three-step slider: 70 gives 1, 90 gives 2's
                // neighbour 3, and anything else gives 2. Hiding maps 2 back to 75, so a stored
                // value such as 80 shows as 2 and is saved as 75 when the page is hidden.
                if (prefs.VideoQuality == 70)
                    quality.Value = 1;
                else if (prefs.VideoQuality == 90)
                    quality.Value = 3;
                else
                    quality.Value = 2;

                // Called directly so the quality label is filled even when Value did not change.
                quality_ValueChanged(quality, EventArgs.Empty);

                autoDeleteEvents.Checked = prefs.AutoDeleteEvents;

                // Force an update if it's unchanged, so the text gets updated.
                if (oldDays.Text == prefs.AutoDeleteDays.ToString())
                    oldDays_TextChanged(oldDays, EventArgs.Empty);
                else
                    oldDays.Text = prefs.AutoDeleteDays.ToString();

                framerate.Value = prefs.FramesPerSecond;
                
                externalView.Enabled = Startup.StartupMain.CanShowLiveView;
                
                // Diskusage
                int i;
                // Looks for an exact match of the stored limit in DiskUsageSettings. If nothing
                // matches, the slider and its label keep their previous values.
                for(i=0; i < DiskUsageSettings.Length; i++)
                {
                    if (prefs.DiskUsageLimit == DiskUsageSettings[i])
                    {
                        diskUsage.Value = i;
                        limitText.Text = this.DiskUsageLimitText(diskUsage.Value);
                        break;
                    }
                }
                
                this.UpdateStealthOptions();
                

                // Populate first, so the active camera can be found among the items. If selecting
                // it leaves nothing selected, the selection handler is run by hand to disable the
                // camera buttons and clear the sound.
                cameraSelector1.Populate();
                cameraSelector1.SelectedDevice = manager.ActiveCamera;

                // In case there was a problem changing the selection
                if (cameraSelector1.SelectedDevice == null)
                    this.cameraSelector1_SelectedChanged(null, EventArgs.Empty);

                soundSelector1.Enabled = cameraSelector1.Items.Count > 0;

                // The mask overlay follows the toggle's last state. Hiding always turns it off.
                manager.ShowPreviewMask = showMask.Pushed;

                // Registers the preview box for frames while the page shows; Hiding and Dispose
                // remove it.
                manager.AddPreviewBox(previewBox);

                externalView.Pushed = Startup.StartupMain.LiveViewShowing;
                Startup.StartupMain.LiveViewShowingChanged +=new EventHandler(OnLiveViewShowingChanged);

                slateColor.SelectedColor = Startup.StartupMain.Colors.AccentColor;
                useCleanSlate.Checked = Startup.StartupMain.Colors.IsTwoColorScheme;

                storagePath.Text = prefs.EventBasePath;
                storagePath.ForeColor = Color.Blue;
                hints.SetHint(storagePath, prefs.EventBasePath);
            }
            finally
            {
                // Cleared in finally so that a failure while loading cannot leave the change
                // handlers muted for good.
                _Loading = false;
            }

            base.Showing ();
        }

        protected override void Hiding()
        {
            CameraManager manager = Startup.StartupMain.CameraManager;

            manager.CameraMotion -= new CameraMotionEventHandler(OnCameraMotion);
            manager.ActiveCameraChanged -= new EventHandler(OnActiveCameraChanged);
            manager.ManualRecordingChanged -= new EventHandler(OnManualRecordingChanged);
            Startup.StartupMain.LiveViewShowingChanged -= new EventHandler(OnLiveViewShowingChanged);

            // Converts the slider back to a quality value: 1 gives 70, 3 gives 90, and anything
            // else gives 75.
            int quality;
            if (this.quality.Value==1)
                quality = 70;
            else if (this.quality.Value==3)
                quality = 90;
            else
                quality = 75;

            // Only a real change is stored, followed by ProfileChanged, so hiding the page without
            // touching the slider does not disturb the cameras.
            if (quality != Startup.StartupMain.Preferences.VideoQuality)
            {
                Startup.StartupMain.Preferences.VideoQuality = quality;
                manager.ProfileChanged();
            }

            manager.ShowPreviewMask = false;

            manager.RemovePreviewBox(previewBox);

            manager.TotalDiskUsageChanged -=new EventHandler(DataManager_TotalDiskUsageChanged);

            Preferences.StartGarrilinOnLogin = startupOnLogin.Checked;

            base.Hiding ();
        }

        private void options_Click(object sender, System.EventArgs e)
        {
            // Anchors the options popup at the screen position of the preview box's top-right
            // corner.
            Point position = previewBox.PointToScreen(new Point(previewBox.Width, 0));

            Startup.StartupMain.CameraManager.ShowCameraOptions(position.X, position.Y, Startup.StartupMain.CameraManager.ActiveCamera, false);
        }

        private void UpdateRecordingState(CameraDevice device)
        {
            // Recording is offered only for a connected device, and only while
            // CameraManager.IsExpired is false. The button's pushed state and caption mirror the
            // manager's manual-recording state. Otherwise the button is disabled and reset.
            if (device != null && device.IsConnected)
            {
                record.Enabled = !CameraManager.IsExpired;
                record.Pushed = Startup.StartupMain.CameraManager.IsManualRecording(device);

                if (record.Pushed)
                    record.Text = "Stop Recording";
                else
                    record.Text = "Record Now";
            }
            else
            {
                record.Enabled = false;
                record.Pushed = false;
                record.Text = "Record Now";
            }
        }

        private void cameraSelector1_SelectedChanged(object sender, EventArgs e)
        {
            CameraDevice device = cameraSelector1.SelectedDevice;

            UpdateRecordingState(device);

            // All per-camera controls are enabled together exactly when a device is selected.
            bool enabled = device!=null;
            soundSelector1.Enabled = enabled;
            this.setupCamera.Enabled = enabled;
            this.showMask.Enabled = enabled;
            this.options.Enabled = enabled;
            removeCamera.Enabled = enabled;

            // The selection here drives the manager's active camera. OnActiveCameraChanged drives
            // it the other way.
            Startup.StartupMain.CameraManager.ActiveCamera = device;

            // Select appropriate notification sound, if any
            if (device!=null)
                soundSelector1.Select(device.Camera.SoundFile);
            else
                soundSelector1.Select("");
        }

        private void OnCameraConnection(object sender, CameraEventArgs e)
        {
            // Connection changes that arrive while the page is hidden are ignored. Showing
            // repopulates the selector anyway.
            if (!Visible) return;

            cameraSelector1.Populate();
            bool enabled = cameraSelector1.Items.Count>0;
            soundSelector1.Enabled = enabled;
            removeCamera.Enabled = enabled;
            this.setupCamera.Enabled = enabled;
            this.options.Enabled = enabled;
            this.showMask.Enabled = enabled;
            // The mask toggle is released when no cameras remain, and the motion meter is zeroed.
            showMask.Pushed = showMask.Pushed && enabled;

            if (!enabled)
            {
                motion.SecondaryValue = 0;
                motion.Value = 0;
                soundSelector1.Select(null);
            }

            // A newly connected camera becomes the selection. After a disconnect, the selection
            // falls back to whatever the manager now reports as active.
            if (e.IsConnected)
                cameraSelector1.SelectedDevice = e.Camera;
            else
                cameraSelector1.SelectedDevice = Startup.StartupMain.CameraManager.ActiveCamera;
        }

        private void OnCameraMotion(object sender, CameraMotionEventArgs e)
        {
            // Only the selected camera's motion is shown. Both values are scaled by ten; for
            // example, a sensitivity of 5 puts the mark at 50, and a motion of 3.7 becomes
            // Math.Round(37.0) = 37.
            if (e.Camera != cameraSelector1.SelectedDevice) return;

            motion.SecondaryValue = e.Camera.Camera.MotionSensitivity * 10;
            motion.Value = (int)Math.Round(e.Motion * 10);
        }

        #region Hard disk usage slider
        /// <summary>
        /// Disk-usage warning steps in bytes, one per position of the 0..10 slider (11 entries).
        /// 10L &lt;&lt; 20 is 10 MiB (10,485,760 bytes) and 1L &lt;&lt; 30 is 1 GiB. The final -1
        /// stands for no limit and is shown as "Unlimited".
        /// </summary>
        private static long[] DiskUsageSettings = new long[]
            {
                10L << 20, 50L << 20, 100L << 20, 250L << 20, 500L << 20, 750L << 20,
                1L << 30, 10L << 30, 25L << 30, 50L << 30, -1
            };

        private long DiskUsageLimit(long sliderValue)
        {
            // The slider value is used directly as the index, so it must stay within 0..10.
            return DiskUsageSettings[sliderValue];
        }

        private string DiskUsageLimitText(long sliderValue)
        {
            long amount = DiskUsageLimit(sliderValue);

            if (amount<0)
                return "Unlimited";
            else
                return ControlUtils.SizeText(amount);
        }

        private void diskUsage_ValueChanged(object sender, EventArgs e)
        {
            limitText.Text = DiskUsageLimitText(diskUsage.Value);

            // Writes the preference on every change, including changes made by Showing.
            Startup.StartupMain.Preferences.DiskUsageLimit = DiskUsageLimit(diskUsage.Value);
        }
        #endregion


        private void hotkey_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Block all entered letters
            e.Handled = true;

            if (Startup.StartupMain.Preferences.AssignHotKey(e.KeyChar))
            {
                hotkey.Text = new string(Startup.StartupMain.Preferences.HotKeyChar, 1);
                hotkey.SelectAll();
            }
        }

        private void showMask_Click(object sender, System.EventArgs e)
        {
            Startup.StartupMain.CameraManager.ShowPreviewMask = showMask.Pushed;
        }

        private void quality_ValueChanged(object sender, System.EventArgs e)
        {
            // For example, Value 3 with Minimum 1 gives index 2, "Best quality, largest size".
            qualityText.Text = QualityStrings[quality.Value - quality.Minimum];
        }

        private void framerate_ValueChanged(object sender, System.EventArgs e)
        {
            framerateText.Text = ControlUtils.PluralText("{0} frame{1}/sec", framerate.Value);
            // Apply is offered only while the slider differs from the saved frame rate, which is
            // within the slider's 5..30 range.
            applyFramerate.Enabled = framerate.Value != Startup.StartupMain.Preferences.FramesPerSecond;
        }

        private void applyFramerate_Click(object sender, System.EventArgs e)
        {
            // The selection is captured before Restart and set again afterwards, so the same
            // camera stays selected across the restart.
            CameraDevice device = cameraSelector1.SelectedDevice;

            applyFramerate.Enabled = false;
            Startup.StartupMain.Preferences.FramesPerSecond = (int)framerate.Value;
            Startup.StartupMain.CameraManager.Restart();

            cameraSelector1.SelectedDevice = device;
        }

        private void streamOptions_Click(object sender, System.EventArgs e)
        {
            Startup.StartupMain.CameraManager.ShowCameraOptions
                (200, 0, Startup.StartupMain.CameraManager.ActiveCamera, true);
        }

        // Limits to number input only.
        private void numbers_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Character 8 is backspace, which is let through so that digits can be erased.
            if (e.KeyChar==8) return;
            if (!char.IsNumber(e.KeyChar)) e.Handled = true;
        }

        private void oldDays_TextChanged(object sender, System.EventArgs e)
        {
            int days;
            try
            {
                // Empty text counts as 0 days. Input is limited to digits and MaxLength is 3, so
                // typed values fall within 0..999. Text that still fails to parse is ignored, and
                // the preference keeps its last value.
                days = Utils.IsEmpty(oldDays.Text) ? 0 : int.Parse(oldDays.Text);
            }
            catch (FormatException)
            {
                return;
            }

            Startup.StartupMain.Preferences.AutoDeleteDays = days;

            // For example, "1" shows "day", and "0" or "30" shows "days".
            daysFollow2.Text = (days==1 ? "day" : "days");
        }

        private void autoDeleteEvents_CheckedChanged(object sender, System.EventArgs e)
        {
            if (_Loading) return;
            Startup.StartupMain.Preferences.AutoDeleteEvents = autoDeleteEvents.Checked;
        }

        private void deleteNow_Click(object sender, System.EventArgs e)
        {
            DeleteOldEventsDialog.Execute();
        }

        private void DataManager_TotalDiskUsageChanged(object sender, EventArgs e)
        {
            long totalDiskUsage = DataManager.TotalDiskUsage;

            // A negative total means the calculation has not finished yet, so the green usage mark
            // is parked at 0.
            if (totalDiskUsage < 0)
            {
                currentUsage.Text = "??? (Calculating...)";
                diskUsage.SecondaryValue = 0;
                return;
            }

            currentUsage.Text = ControlUtils.SizeText(totalDiskUsage);

            // Places the usage mark between the two steps around the total. For example, 30 MiB is
            // first below 50 MiB at i = 1, giving 0 + (30 - 10) / (50 - 10) = 0.5. Anything below
            // 10 MiB gives 0. The -1 entry is never above a non-negative total, so 50 GiB or more
            // falls through to the last position, 10.
            for (int i=0; i < DiskUsageSettings.Length; i++)
                if (totalDiskUsage < DiskUsageSettings[i])
                {
                    // First, no previous, so 0
                    if (i == 0)
                    {
                        diskUsage.SecondaryValue = 0;
                        return;
                    }

                    diskUsage.SecondaryValue = i - 1 +
                        ((double)(totalDiskUsage - DiskUsageSettings[i - 1]) / (DiskUsageSettings[i] - DiskUsageSettings[i - 1]));

                    return;
                }

            diskUsage.SecondaryValue = DiskUsageSettings.Length - 1;
        }


        private void soundSelector1_SelectedChanged(object sender, EventArgs e)
        {
            if (_Loading) return;
            if (cameraSelector1.SelectedDevice == null) return;

            // Stores the chosen sound file in the selected camera's own settings.
            cameraSelector1.SelectedDevice.Camera.SoundFile = soundSelector1.Selected.FileName;
        }

        private void soundSelector1_SoundAdded(object sender, SoundItemEventArgs e)
        {
            // Keeps the custom sound list that Showing reloads in step with the selector.
            Startup.StartupMain.Preferences.CustomSounds.Add(e.Item.FileName);
        }

        private void soundSelector1_SoundRemoved(object sender, SoundItemEventArgs e)
        {
            Startup.StartupMain.Preferences.CustomSounds.Remove(e.Item.FileName);
        }


        private void removeCamera_Click(object sender, System.EventArgs e)
        {
            CameraDevice camera = cameraSelector1.SelectedDevice;

            if (camera == null) return;

            // Monitoring is switched off for the camera before the manager shuts it down.
            camera.CanMonitor = false;

            Startup.StartupMain.CameraManager.ShutdownCamera(camera);
        }


        private void addCamera_Click(object sender, System.EventArgs e)
        {
            bool isWeb;

            if (AddCameraDialog.ShowDialog(out isWeb) != DialogResult.OK)
                return;

            // The dialog's out flag chooses between adding a web camera and rescanning for local
            // cameras.
            if (isWeb)
                Startup.StartupMain.CameraManager.AddWebCamera();
            else
                Startup.StartupMain.CameraManager.DiscoverCameras(true);
        }


        private void hotkey_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Selecting the whole box lets the next key press replace the single visible
            // character.
            hotkey.SelectAll();
        }

        private void hotkey_Enter(object sender, System.EventArgs e)
        {
            hotkey.SelectAll();
        }

        private void externalView_Click(object sender, System.EventArgs e)
        {
            // This and OnLiveViewShowingChanged keep the toggle and the live view in step in both
            // directions.
            Startup.StartupMain.LiveViewShowing = externalView.Pushed;
        }

        private void OnLiveViewShowingChanged(object sender, EventArgs e)
        {
            externalView.Pushed = Startup.StartupMain.LiveViewShowing;
        }

        private void previewBox_DoubleClick(object sender, System.EventArgs e)
        {
            Startup.StartupMain.ShowLiveView();
        }


        private void OnActiveCameraChanged(object sender, EventArgs e)
        {
            cameraSelector1.SelectedDevice = Startup.StartupMain.CameraManager.ActiveCamera;
        }

        private void activateStealth_Click(object sender, System.EventArgs e)
        {
            Startup.StartupMain.EnterStealthMode();
        }

        private void stealthPassword_Click(object sender, System.EventArgs e)
        {
            Preferences prefs = Startup.StartupMain.Preferences;

            // Current values are passed by ref so the dialog can edit them. They are stored, sent
            // and applied only when the dialog returns OK.
            string password = prefs.StealthPassword, email = prefs.StealthEmail;

            if (ChangeStealthPasswordDialog.ChangeStealthPassword(ref password, ref email)!=DialogResult.OK)
                return;

            prefs.StealthPassword = password;
            prefs.StealthEmail = email;

            Startup.StartupMain.NotifyManager.SendStealthModePassword();

            UpdateStealthOptions();
        }

        private void UpdateStealthOptions()
        {
            // Stealth mode can be activated only once a non-empty password has been set.
            activateStealth.Enabled = !Utils.IsEmpty(Startup.StartupMain.Preferences.StealthPassword);
        }

        private void ftpSettings_Click(object sender, System.EventArgs e)
        {
            WebPublishingSettings.Execute();
        }

        private void email_Click(object sender, System.EventArgs e)
        {
            // Email settings are followed by a refresh of the stealth button's state.
            if (EmailSettings.Execute()==DialogResult.OK)
                this.UpdateStealthOptions();
        }

        private void record_Click(object sender, System.EventArgs e)
        {
            CameraDevice camera = cameraSelector1.SelectedDevice;

            if (camera==null || !camera.IsConnected) return;

            // Pushed is read as the state this click asks for: pushed starts manual recording and
            // released stops it.
            if (record.Pushed)
            {
                Startup.StartupMain.CameraManager.ManualStartRecording(camera);
                record.Text = "Stop Recording";
            }
            else
            {
                record.Text = "Record Now";
                Startup.StartupMain.CameraManager.ManualStopRecording(camera);
            }
        }

        public override void ApplyColorSettings(ColorSettings settings)
        {
            this.ForeColor = settings.NormalTextColor;
            // Setting BackColor also runs OnBackColorChanged, which recolors the section headers.
            this.BackColor = settings.ConfigurationPageColor;
        }

        private void useCleanSlate_CheckedChanged(object sender, System.EventArgs e)
        {
            if (_Loading) return;

            // Checked switches to the two-color scheme built from GreyColor1 and the chosen color.
            // Unchecked returns to the multi-color scheme.
            if (useCleanSlate.Checked)
                Startup.StartupMain.Colors.TwoColorScheme(ColorSettings.GreyColor1, slateColor.SelectedColor);
            else
                Startup.StartupMain.Colors.MultiColorScheme();
        }

        private void slateColor_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_Loading) return;

            // Picking a color implies the Clean Slate scheme. If the box was unchecked, its
            // CheckedChanged handler applies the scheme as well, before the explicit call below.
            useCleanSlate.Checked = true;
            Startup.StartupMain.Colors.TwoColorScheme(ColorSettings.GreyColor1, slateColor.SelectedColor);
        }

        private void changeEventStorage_Click(object sender, System.EventArgs e)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                // Starts the folder browser at the current storage path, with a trailing backslash
                // added.
                dlg.SelectedPath = storagePath.Text + @"\";
                dlg.Description = "Select the path where Garrilin events will be stored.\r\nExisting events will be moved to the new location.";

                string newBasePath;
                bool goodPath;
                CameraManager cameraManager;

                // Repeats until an acceptable path is chosen or the user cancels. Choosing the
                // current path again (compared without case) or cancelling leaves without changing
                // anything.
                for(;;)
                {
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return;

                    newBasePath = dlg.SelectedPath;

                    if (string.Compare(newBasePath, storagePath.Text, true) == 0)
                        return;

                    // If the selected path already holds an \Events folder
                    if (Directory.Exists(Path.Combine(newBasePath, "Events")))
                    {
                        MessageBox.Show("The folder \"Events\" must not exist in the storage path. " +
                            "Please remove this folder or select another path.",
                            "Invalid folder selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    else
                    {
                        goodPath = false;
                        switch (Utils.GetDriveType(newBasePath))
                        {
                            case DriveType.Fixed:
                                goodPath = true;
                                break;
                            case DriveType.Network:
                                // The CameraManager takes care of checking this prior
                                // to actually switching paths.
                                goodPath = true;
                                break;
                            case DriveType.Removable:
                                MessageBox.Show("Removable media cannot be used for event storage.\r\n" +
                                    "Please select a path on a local disk or network drive.",
                                    "Invalid folder selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                break;
                            case DriveType.CD:
                                MessageBox.Show("CD/DVD drives cannot be used for event storage.\r\n" +
                                    "Please select a path on a local disk or network drive.",
                                    "Invalid folder selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                break;
                            default:
                                MessageBox.Show("This path cannot be used for event storage.\r\n" +
                                    "Please select a path on a local disk or network drive.",
                                    "Invalid folder selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                break;
                        }

                        // Fixed and network drives qualify, but ConnectToEventsPath must also
                        // succeed. The break below is the loop's only exit that goes on to the
                        // move, and it leaves cameraManager assigned.
                        if (goodPath)
                        {
                            cameraManager = Startup.StartupMain.CameraManager;
                            if (cameraManager.ConnectToEventsPath(newBasePath))
                                break;

                            MessageBox.Show("The network drive for this path is not available.\r\n" +
                                "Please select a path on a local disk or connected network drive.",
                                "Invalid folder selection", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        }
                    }
                }

                // Stop all camera monitoring
                bool isMonitoring = cameraManager.IsMonitoring;

                // Monitoring is stopped while events are moved. The finally block restarts it only
                // if it was running before, even when the move dialog is cancelled.
                cameraManager.StopAllMonitoring();
                try
                {
                    // The move dialog may change newBasePath through ref. The path that comes back
                    // is the one stored in the label, Preferences and CameraEvent.
                    if (MoveEventStorageDialog.ShowDialog(ref newBasePath) != DialogResult.OK)
                        return;

                    storagePath.Text = newBasePath;
                    hints.SetHint(storagePath, newBasePath);

                    Preferences.PreferencesMain.EventBasePath = newBasePath;
                    CameraEvent.EventBasePath = newBasePath;
                }
                finally
                {
                    if (isMonitoring)
                        cameraManager.StartAllMonitoring();
                }
            }
        }

        private void storagePath_Click(object sender, System.EventArgs e)
        {
            // Opens Explorer on the storage folder. The path is quoted and ends in a backslash.
            Utils.Launch("explorer", string.Format(@"""{0}\""", storagePath.Text));
        }

        private void OnManualRecordingChanged(object sender, EventArgs e)
        {
            // The sender is the device whose manual recording changed. Changes for any device
            // other than the selected one are ignored.
            if (sender != cameraSelector1.SelectedDevice) return;

            UpdateRecordingState((CameraDevice)sender);
        }
    }
}
