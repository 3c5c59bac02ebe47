/*
 * Builds the main application window: a tab strip holding configuration, monitor, notification and
 * archive pages, under a status panel that shows and toggles monitoring, notifications and web
 * publishing. The constructor fills the tabs, subscribes to camera-manager and preferences events,
 * seeds the panel from the live services and sizes the window to the primary screen. Toggling the
 * panel calls into the StartupMain services and then writes their actual state back to the panel.
 * Service events push later changes to the panel. Dispose detaches the handlers the constructor
 * attached.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

using Selrefen.Controls;
using static Selrefen.Garrilin.Preferences;
using static Selrefen.Garrilin.Startup;
using Selrefen.Images;

namespace Selrefen.Garrilin {
    public class MainForm : FormBase
    {
        private System.ComponentModel.IContainer components;
        private Selrefen.Controls.GelTabs gelTabs1;
        private Selrefen.Controls.HelpManager help;
        private Selrefen.Garrilin.StatusPanel statusPanel1;

        private MonitorPage _MonitorPage;
        private NotificationPage _NotificationPage;
        private ArchivePage _ArchivePage;
        private ConfigurationPage _ConfigurationPage;

        public MainForm() {
            InitializeComponent();
            // Replaces a null caption with an empty string so later code never sees a null Text.
            Text = Text ?? "";
            this.Icon = ImageManager.LoadIcon("Garrilin");
            
            gelTabs1.BeginInit();
            try {
                // This index is set before any page exists; after EndInit the monitor page, second
                // in insertion order, is selected again by reference.
                gelTabs1.ActiveTabIndex = 1;
                _ConfigurationPage = new ConfigurationPage();
                _ConfigurationPage.GelTabIndex = 0;
                _MonitorPage = new MonitorPage();
                _MonitorPage.GelTabIndex = 1;
                _NotificationPage = new NotificationPage();
                _NotificationPage.GelTabIndex = 2;
                _ArchivePage = new ArchivePage();
                _ArchivePage.GelTabIndex = 3;

                gelTabs1.Tabs.Add(_ConfigurationPage);
                gelTabs1.Tabs.Add(_MonitorPage);
                gelTabs1.Tabs.Add(_NotificationPage);
                gelTabs1.Tabs.Add(_ArchivePage);
            } finally {
                // Runs in finally so the tab control leaves its init state even if a page
                // constructor throws.
                gelTabs1.EndInit();   
            }
            
            gelTabs1.ActiveTab = _MonitorPage;

            // Both handlers are removed in Dispose; otherwise these services would keep holding a
            // reference to the closed form.
            StartupMain.CameraManager.MonitoringChanged += CameraManager_MonitoringChanged;
            StartupMain.Preferences.WebPublishingEnabledChanged += Preferences_WebPublishingEnabledChanged;
            statusPanel1.Monitoring = StartupMain.CameraManager.IsMonitoring;
            statusPanel1.Notifications = StartupMain.NotifyManager.Enabled;
            statusPanel1.Publishing = StartupMain.CameraManager.WebManager.Enabled;
            
            StartPosition = FormStartPosition.Manual;
            Rectangle rc = Screen.PrimaryScreen.WorkingArea;
            // On a 1280x1000 working area each side moves in by 10% (128 and 100), giving
            // 1024x800. At 1024 wide or less the form fills the whole area, and if that is smaller
            // than the 920x660 minimum, the minimum shrinks to fit, e.g. to 800x600.
            if( rc.Width>1024 ) {
                rc.Inflate((int)(-rc.Width*0.10), (int)(-rc.Height*0.10));
            } else if( rc.Width<MinimumSize.Width || rc.Height<MinimumSize.Height ) {
                MinimumSize = rc.Size;
            }
            SetBounds(rc.X, rc.Y, rc.Width, rc.Height);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.gelTabs1 = new Selrefen.Controls.GelTabs();
            this.statusPanel1 = new Selrefen.Garrilin.StatusPanel();
            this.help = new Selrefen.Controls.HelpManager(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gelTabs1)).BeginInit();
            this.SuspendLayout();
            // gelTabs1
            this.gelTabs1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gelTabs1.Highlighted = null;
            this.gelTabs1.Location = new System.Drawing.Point(0, 34);
            this.gelTabs1.Name = "gelTabs1";
            this.gelTabs1.Size = new System.Drawing.Size(912, 592);
            this.gelTabs1.TabIndex = 0;
            this.gelTabs1.TabSize = 64;
            this.gelTabs1.Text = "gelTabs1";
            // statusPanel1
            this.statusPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
            this.statusPanel1.BaseColor = System.Drawing.SystemColors.Info;
            this.statusPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.statusPanel1.Location = new System.Drawing.Point(0, 0);
            this.statusPanel1.Monitoring = true;
            this.statusPanel1.Name = "statusPanel1";
            this.statusPanel1.Notifications = true;
            this.statusPanel1.Publishing = true;
            this.statusPanel1.Size = new System.Drawing.Size(912, 34);
            this.statusPanel1.TabIndex = 1;
            this.statusPanel1.Text = "statusPanel1";
            this.statusPanel1.NotificationsChanged += new System.EventHandler(this.statusPanel1_NotificationsChanged);
            this.statusPanel1.MonitoringChanged += new System.EventHandler(this.statusPanel1_MonitoringChanged);
            this.statusPanel1.HelpClick += new System.EventHandler(this.statusPanel1_HelpClick);
            this.statusPanel1.PublishingChanged += new System.EventHandler(this.statusPanel1_PublishingChanged);
            // MainForm
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(912, 626);
            this.Controls.Add(this.gelTabs1);
            this.Controls.Add(this.statusPanel1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(920, 660);
            this.Name = "MainForm";
            this.Text = "Garrilin™";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.gelTabs1)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                StartupMain.CameraManager.MonitoringChanged -= CameraManager_MonitoringChanged;
                StartupMain.Preferences.WebPublishingEnabledChanged -= Preferences_WebPublishingEnabledChanged;
                if( components != null ) {
                    components.Dispose();
                    components=null;
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Re-fits the window after scaling with a 5% margin per side. The 1024 threshold is scaled
        /// by dx, so at dx 1.25 the margin applies only above 1280 pixels.
        /// </summary>
        protected override void ScaleCore(float dx, float dy) {
            base.ScaleCore (dx, dy);
            Rectangle rc = Screen.PrimaryScreen.WorkingArea;
            if( rc.Width>1024*dx ) {
                rc.Inflate((int)(-rc.Width*0.05), (int)(-rc.Height*0.05));
            }
            SetBounds(rc.X, rc.Y, rc.Width, rc.Height);
        }

        public GelTabs Tabs {
            get { return gelTabs1; }
        }
        public MonitorPage MonitorPage {
            get { return _MonitorPage; }
        }
        public NotificationPage NotificationPage {
            get { return _NotificationPage; }
        }
        public ArchivePage ArchivePage {
            get { return _ArchivePage; }
        }
        public ConfigurationPage ConfigurationPage {
            get { return _ConfigurationPage; }
        }
        
        /// <summary>
        /// Camera events reach the monitor page only while the form is visible; hidden windows drop
        /// them.
        /// </summary>
        public void CameraEventNotification(object sender, CameraEventEventArgs e) {
            if( Visible ) {
                _MonitorPage.CameraEventNotification(sender, e);
            }
        }
        public void CameraMotionNotification(object sender, CameraEventEventArgs e) {
            if( Visible ) {
                _MonitorPage.CameraMotionNotification(sender, e);
            }
        }
        /// <summary>
        /// Switches to the monitor tab before selecting, so the selection happens on the page being
        /// shown.
        /// </summary>
        public void ShowEvent(int eventID) {
            gelTabs1.ActiveTab = _MonitorPage;
            _MonitorPage.SelectEvent(eventID);
        }
        public void ShowUser(int userID) {
            gelTabs1.ActiveTab = _NotificationPage;
            _NotificationPage.SelectUser(userID);
        }

        private void statusPanel1_MonitoringChanged(object sender, EventArgs e) {
            // Nothing is done when the panel already agrees with the camera manager.
            if( statusPanel1.Monitoring==StartupMain.CameraManager.IsMonitoring ) {
                return;
            }
            if( statusPanel1.Monitoring ) {
                // Monitoring starts only if the free-space check passes. Otherwise the last line
                // resets the panel to the manager's real, still-stopped state.
                if( StartupMain.NotifyManager.CheckFreeSpace(true) ) {
                    StartupMain.CameraManager.StartAllMonitoring();
                }
            } else {
                StartupMain.CameraManager.StopAllMonitoring();
            }
            statusPanel1.Monitoring = StartupMain.CameraManager.IsMonitoring;
        }

        private void statusPanel1_NotificationsChanged (object sender, EventArgs e) {
            StartupMain.NotifyManager.Enabled = statusPanel1.Notifications;
        }

        private void statusPanel1_PublishingChanged (object sender, EventArgs e) {
            // When the camera manager reports expiry, publishing is forced off whatever the user
            // chose.
            if( CameraManager.IsExpired ) {
                statusPanel1.Publishing = false;
                return;
            }
            WebManager wm = StartupMain.CameraManager.WebManager;
            // Turning publishing on before setup is complete opens the settings dialog. Publishing
            // is enabled only if the dialog returns OK and the preference ends up enabled;
            // otherwise the toggle reverts.
            if( statusPanel1.Publishing && !wm.IsSetupComplete() ) {
                if( WebPublishingSettings.Execute()==DialogResult.OK && PreferencesMain.WebPublishingEnabled ) {
                    wm.Enabled = true;
                } else {
                    statusPanel1.Publishing = false;
                }
            } else {
                wm.Enabled = statusPanel1.Publishing;
            }
        }

        private void MainForm_Resize(object sender, EventArgs e) {
            // Playback stops when the window is minimized.
            if( WindowState==FormWindowState.Minimized && _MonitorPage.MovieControl.IsPlaying==true ) {
                _MonitorPage.MovieControl.Stop();
            }
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e) {
            // KeyPreview lets these shortcuts reach the form even when a child control has focus.
            // Ctrl+Alt+F4 calls ShuttingDown before closing the form.
            if( e.KeyCode==Keys.F4 && e.Modifiers==(Keys.Control|Keys.Alt) ) {
                StartupMain.ShuttingDown();
                Close();
            } else if( e.KeyCode==Keys.S && e.Modifiers==(Keys.Control|Keys.Alt) ) {
                StartupMain.EnterStealthMode();
            }
        }

        private void CameraManager_MonitoringChanged(object sender, EventArgs e) {
            statusPanel1.Monitoring = StartupMain.CameraManager.IsMonitoring;
        }

        private void statusPanel1_HelpClick (object sender, EventArgs e) {
            HelpManager.HelpClickRequested();
        }

        public override void ApplyColorSettings (ColorSettings c) {
            BackColor = c.NormalButtonColor;
            ForeColor = c.NormalTextColor;
        }

        private void Preferences_WebPublishingEnabledChanged (object sender, EventArgs e) {
            // The sender is cast to Preferences, so this handler expects only that type to raise
            // the event.
            statusPanel1.Publishing = ((Preferences)sender).WebPublishingEnabled;
        }
    }
}
