/*
 * A tab page for managing one contact at a time: picking an account in contactList2 loads it into
 * contactProperties2, refreshes the status banner, rebuilds the schedule views and lists that
 * account's remote connections. Schedule views sit in two docked panels. allCameraSchedules holds
 * schedules with no camera, and cameraSchedules holds those for the camera chosen in
 * cameraSelector1. Each panel also keeps a permanent "None." label. The constructor subscribes to
 * connect and disconnect events until Dispose. Showing and Hiding must run in pairs, because they
 * attach and detach the live preview box and the UserInfoChanged handler.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.ObjectData;
using Selrefen.Objects;
using static Selrefen.Garrilin.Startup;

#endregion

namespace Selrefen.Garrilin {
    [CreationDate("10/16/2004")]
    [Author(Authors.ChrisWatkins)]
    public class NotificationPage : GelTab {
        #region Fields
        /// <summary>
        /// Owns the help and hint managers, which are disposed with it in Dispose.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// One row per active socket: user name, remote server name and relative connection time.
        /// Each row's Tag holds the Socket that miDisconnect_Click disconnects.
        /// </summary>
        private CustomListView connections;
        private ContextMenu connectionMenu;
        private MenuItem miDisconnect;
        private HelpManager help;
        private ListViewColumn listViewColumn1;
		private Selrefen.Controls.GelBorderPanel previewPanel;
		private Selrefen.Controls.FastImageBox preview;
		private CameraSelector cameraSelector1;
		private System.Windows.Forms.Panel panel6;
		private ContactList contactList2;
		/// <summary>
		/// Views for schedules whose Camera is null, plus the noSchedulesAll label. The label is
		/// why child counts elsewhere subtract 1.
		/// </summary>
		private Panel allCameraSchedules;
		/// <summary>
		/// Views for schedules bound to the selected camera, plus the noSchedules label.
		/// </summary>
		private Panel cameraSchedules;
		private Selrefen.Controls.FastLabel noSchedulesAll;
		private Selrefen.Controls.FastLabel noSchedules;
		private Panel schedules;
		private Selrefen.Controls.GelButton addForAll;
		private Selrefen.Controls.GelButton addForCamera;
		private Panel panel7;
		private Panel panel8;
		private Panel panel9;
		private Panel panel2;
		/// <summary>
		/// Header whose text PopulateSchedules sets from the selected device; it hosts
		/// addForCamera.
		/// </summary>
		private GradientHeader selectedCamera;
		private ListViewColumn connectedColumn;
		private ListViewColumn sinceColumn;
		private System.Windows.Forms.Panel leftPanel;
		private ListViewColumn userColumn;
		/// <summary>
		/// Status banner; UpdateUserWarning sets its text, icon and gradient end colour from the
		/// account's connection state.
		/// </summary>
		private FastPanel userConfigWarning;
		private FastLabel userWarning;
		private FastImageBox warningImage;
		private FastPanel fastPanel1;
		private ContactProperties contactProperties2;
        private HintManager hints;
        private GradientHeader gradientHeader1;
        private Panel panel11;
        private Panel panel5;
        private Panel topPanel;
        private Panel bottomPanel;
        private GradientHeader schedulesHeader;
        
        /// <summary>
        /// Status icons loaded once in the constructor and picked per AccountConnectionState in
        /// UpdateUserWarning.
        /// </summary>
        private Bitmap _RemoteGreen;
        private Bitmap _RemoteYellow;
        private Bitmap _RemoteRed;

        /// <summary>
        /// Makes the contact list and properties populate only on the first Showing; the camera
        /// list refreshes on every Showing.
        /// </summary>
        private bool _Populated;
        /// <summary>
        /// Recorded on MouseDown so preview_Click reacts only to the left button.
        /// </summary>
        private bool _PreviewLeftMouse;
        #endregion

        /// <summary>
        /// These two subscriptions last for the page's lifetime, not just while it is showing, so
        /// the connection list stays current even when hidden.
        /// </summary>
        public NotificationPage() {
            InitializeComponent();

            StartupMain.NotifyManager.UserConnected += new UserAccountEventHandler(NotifyManager_UserConnected);
            StartupMain.NotifyManager.UserDisconnected += new UserAccountEventHandler(NotifyManager_UserDisconnected);
			
			Image = (Image)ImageManager.LoadImage("Envelope");
            
            _RemoteGreen = ImageManager.LoadImage("RemoteGreen");
            _RemoteYellow = ImageManager.LoadImage("RemoteYellow");
            _RemoteRed = ImageManager.LoadImage("RemoteRed");
		}

		/// <summary>
		/// Removing a freshly built delegate works because delegates compare equal by target and
		/// method.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
                StartupMain.NotifyManager.UserConnected -= new UserAccountEventHandler(NotifyManager_UserConnected);
                StartupMain.NotifyManager.UserDisconnected -= new UserAccountEventHandler(NotifyManager_UserDisconnected);
                if (components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.connections = new Selrefen.Controls.CustomListView();
            this.userColumn = new Selrefen.Controls.ListViewColumn();
            this.connectedColumn = new Selrefen.Controls.ListViewColumn();
            this.sinceColumn = new Selrefen.Controls.ListViewColumn();
            this.connectionMenu = new System.Windows.Forms.ContextMenu();
            this.miDisconnect = new System.Windows.Forms.MenuItem();
            this.listViewColumn1 = new Selrefen.Controls.ListViewColumn();
            this.userConfigWarning = new Selrefen.Controls.FastPanel();
            this.userWarning = new Selrefen.Controls.FastLabel();
            this.fastPanel1 = new Selrefen.Controls.FastPanel();
            this.warningImage = new Selrefen.Controls.FastImageBox();
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.previewPanel = new Selrefen.Controls.GelBorderPanel();
            this.preview = new Selrefen.Controls.FastImageBox();
            this.cameraSelector1 = new Selrefen.Garrilin.CameraSelector();
            this.contactProperties2 = new Selrefen.Garrilin.ContactProperties();
            this.addForAll = new Selrefen.Controls.GelButton();
            this.addForCamera = new Selrefen.Controls.GelButton();
            this.panel9 = new System.Windows.Forms.Panel();
            this.schedules = new System.Windows.Forms.Panel();
            this.cameraSchedules = new System.Windows.Forms.Panel();
            this.noSchedules = new Selrefen.Controls.FastLabel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.selectedCamera = new Selrefen.Controls.GradientHeader();
            this.allCameraSchedules = new System.Windows.Forms.Panel();
            this.noSchedulesAll = new Selrefen.Controls.FastLabel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.schedulesHeader = new Selrefen.Controls.GradientHeader();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.gradientHeader1 = new Selrefen.Controls.GradientHeader();
            this.contactList2 = new Selrefen.Garrilin.ContactList();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.hints = new Selrefen.Controls.HintManager(this.components);
            this.topPanel = new System.Windows.Forms.Panel();
            this.panel11 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.userConfigWarning.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this.panel9.SuspendLayout();
            this.schedules.SuspendLayout();
            this.cameraSchedules.SuspendLayout();
            this.selectedCamera.SuspendLayout();
            this.allCameraSchedules.SuspendLayout();
            this.schedulesHeader.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.leftPanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.panel11.SuspendLayout();
            this.SuspendLayout();
            // 
            // connections
            // 
            this.connections.BackColor = System.Drawing.Color.White;
            this.connections.Columns.Add(this.userColumn);
            this.connections.Columns.Add(this.connectedColumn);
            this.connections.Columns.Add(this.sinceColumn);
            this.connections.ContextMenu = this.connectionMenu;
            this.connections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.help.SetHelpUrl(this.connections, "#remoteconnect");
            this.connections.HighlightColor = System.Drawing.SystemColors.Highlight;
            this.connections.Location = new System.Drawing.Point(0, 33);
            this.connections.Name = "connections";
            this.connections.Size = new System.Drawing.Size(857, 62);
            this.connections.TabIndex = 2;
            this.connections.VScrollPos = 0;
            // 
            // userColumn
            // 
            this.userColumn.AutoSize = true;
            this.userColumn.AutoSizeWeight = 2;
            this.userColumn.Text = "User";
            this.userColumn.Width = 245;
            // 
            // connectedColumn
            // 
            this.connectedColumn.AutoSize = true;
            this.connectedColumn.AutoSizeWeight = 3;
            this.connectedColumn.Text = "Connected from";
            this.connectedColumn.Width = 367;
            // 
            // sinceColumn
            // 
            this.sinceColumn.AutoSize = true;
            this.sinceColumn.AutoSizeWeight = 2;
            this.sinceColumn.Text = "Since";
            this.sinceColumn.Width = 245;
            // 
            // connectionMenu
            // 
            this.connectionMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miDisconnect});
            // 
            // miDisconnect
            // 
            this.miDisconnect.Index = 0;
            this.miDisconnect.Text = "Disconnect";
            this.miDisconnect.Click += new System.EventHandler(this.miDisconnect_Click);
            // 
            // listViewColumn1
            // 
            this.listViewColumn1.MinWidth = 100;
            this.listViewColumn1.Text = "Contacts";
            this.listViewColumn1.Width = 296;
            // 
            // userConfigWarning
            // 
            this.userConfigWarning.Angle = 60;
            this.userConfigWarning.BackgroundMode = Selrefen.Controls.BackgroundMode.GradientDiagonal;
            this.userConfigWarning.Controls.Add(this.userWarning);
            this.userConfigWarning.Controls.Add(this.fastPanel1);
            this.userConfigWarning.Controls.Add(this.warningImage);
            this.userConfigWarning.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.userConfigWarning.FirstColor = System.Drawing.Color.White;
            this.help.SetHelpUrl(this.userConfigWarning, "contactlist.html#contactstatusmessage");
            this.userConfigWarning.Location = new System.Drawing.Point(0, 168);
            this.userConfigWarning.Name = "userConfigWarning";
            this.userConfigWarning.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.userConfigWarning.SecondColor = System.Drawing.Color.Khaki;
            this.userConfigWarning.Size = new System.Drawing.Size(368, 46);
            this.userConfigWarning.TabIndex = 1;
            // 
            // userWarning
            // 
            this.userWarning.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userWarning.ForeColor = System.Drawing.Color.Black;
            this.userWarning.Location = new System.Drawing.Point(29, 0);
            this.userWarning.Multiline = true;
            this.userWarning.Name = "userWarning";
            this.userWarning.Size = new System.Drawing.Size(334, 46);
            this.userWarning.TabIndex = 0;
            this.userWarning.Text = "This user is currently not able to access Garrilin via Garrilin Remote.";
            // 
            // fastPanel1
            // 
            this.fastPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastPanel1.Location = new System.Drawing.Point(25, 0);
            this.fastPanel1.Name = "fastPanel1";
            this.fastPanel1.Size = new System.Drawing.Size(4, 46);
            this.fastPanel1.TabIndex = 5;
            // 
            // warningImage
            // 
            this.warningImage.AutoCenter = true;
            this.warningImage.Dock = System.Windows.Forms.DockStyle.Left;
            this.warningImage.Image = null;
            this.warningImage.ImageSize = new System.Drawing.Size(0, 0);
            this.warningImage.Location = new System.Drawing.Point(5, 0);
            this.warningImage.Name = "warningImage";
            this.warningImage.Size = new System.Drawing.Size(20, 46);
            // 
            // previewPanel
            // 
            this.previewPanel.BackgroundMode = Selrefen.Controls.BackgroundMode.GradientVertical;
            this.previewPanel.BaseColor = System.Drawing.Color.Beige;
            this.previewPanel.BorderWidth = 8;
            this.previewPanel.Controls.Add(this.preview);
            this.previewPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.previewPanel, "liveview.html#liveview");
            this.previewPanel.Location = new System.Drawing.Point(0, 0);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Padding = new System.Windows.Forms.Padding(8);
            this.previewPanel.Size = new System.Drawing.Size(368, 304);
            this.previewPanel.TabIndex = 0;
            // 
            // preview
            // 
            this.preview.AutoCenter = true;
            this.preview.Cursor = System.Windows.Forms.Cursors.Hand;
            this.preview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.preview.Image = null;
            this.preview.ImageSize = new System.Drawing.Size(0, 0);
            this.preview.Location = new System.Drawing.Point(8, 8);
            this.preview.Name = "preview";
            this.preview.Size = new System.Drawing.Size(352, 288);
            this.preview.Click += new System.EventHandler(this.preview_Click);
            this.preview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.preview_MouseDown);
            // 
            // cameraSelector1
            // 
            this.cameraSelector1.BaseColor = System.Drawing.Color.Beige;
            this.cameraSelector1.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.cameraSelector1, "liveview.html#cameraselector");
            this.hints.SetHint(this.cameraSelector1, "Click the arrows to switch the live camera view");
            this.cameraSelector1.Location = new System.Drawing.Point(0, 304);
            this.cameraSelector1.Name = "cameraSelector1";
            this.cameraSelector1.RoundRadius = 4;
            this.cameraSelector1.Selected = null;
            this.cameraSelector1.SelectedDevice = null;
            this.cameraSelector1.SelectedIndex = -1;
            this.cameraSelector1.Size = new System.Drawing.Size(368, 40);
            this.cameraSelector1.TabIndex = 1;
            this.cameraSelector1.Text = "No camera detected.";
            this.cameraSelector1.SelectedChanged += new System.EventHandler(this.cameraSelector1_SelectedChanged);
            // 
            // contactProperties2
            // 
            this.contactProperties2.BackColor = System.Drawing.Color.CornflowerBlue;
            this.contactProperties2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contactProperties2.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this.contactProperties2, "contactprofile.html");
            this.contactProperties2.Location = new System.Drawing.Point(372, 0);
            this.contactProperties2.Name = "contactProperties2";
            this.contactProperties2.Size = new System.Drawing.Size(485, 214);
            this.contactProperties2.TabIndex = 1;
            this.contactProperties2.UserPasswordChanged += new System.EventHandler(this.contactProperties2_UserPasswordChanged);
            // 
            // addForAll
            // 
            this.addForAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.help.SetHelpUrl(this.addForAll, "#newnotifysched");
            this.hints.SetHint(this.addForAll, "Click to add a schedule for the current user for all cameras");
            this.addForAll.Location = new System.Drawing.Point(441, 4);
            this.addForAll.Name = "addForAll";
            this.addForAll.Size = new System.Drawing.Size(39, 23);
            this.addForAll.TabIndex = 0;
            this.addForAll.Text = "Add";
            this.addForAll.Click += new System.EventHandler(this.addForAll_Click);
            // 
            // addForCamera
            // 
            this.addForCamera.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addForCamera.Enabled = false;
            this.help.SetHelpUrl(this.addForCamera, "#newnotifysched");
            this.hints.SetHint(this.addForCamera, "Click to add a schedule for the selected user and selected camera");
            this.addForCamera.Location = new System.Drawing.Point(442, 4);
            this.addForCamera.Name = "addForCamera";
            this.addForCamera.Size = new System.Drawing.Size(39, 23);
            this.addForCamera.TabIndex = 0;
            this.addForCamera.Text = "Add";
            this.addForCamera.Click += new System.EventHandler(this.addForCamera_Click);
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.schedules);
            this.panel9.Controls.Add(this.schedulesHeader);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.help.SetHelpUrl(this.panel9, "nschedules.html");
            this.panel9.Location = new System.Drawing.Point(372, 219);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(485, 388);
            this.panel9.TabIndex = 3;
            // 
            // schedules
            // 
            this.schedules.AutoScroll = true;
            this.schedules.Controls.Add(this.cameraSchedules);
            this.schedules.Controls.Add(this.panel8);
            this.schedules.Controls.Add(this.selectedCamera);
            this.schedules.Controls.Add(this.allCameraSchedules);
            this.schedules.Controls.Add(this.panel7);
            this.schedules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.schedules.Location = new System.Drawing.Point(0, 31);
            this.schedules.Name = "schedules";
            this.schedules.Size = new System.Drawing.Size(485, 357);
            this.schedules.TabIndex = 1;
            // 
            // cameraSchedules
            // 
            this.cameraSchedules.AutoScroll = true;
            this.cameraSchedules.Controls.Add(this.noSchedules);
            this.cameraSchedules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cameraSchedules.Location = new System.Drawing.Point(0, 64);
            this.cameraSchedules.Name = "cameraSchedules";
            this.cameraSchedules.Size = new System.Drawing.Size(485, 293);
            this.cameraSchedules.TabIndex = 3;
            // 
            // noSchedules
            // 
            this.noSchedules.ForeColor = System.Drawing.Color.White;
            this.noSchedules.Location = new System.Drawing.Point(5, 4);
            this.noSchedules.Name = "noSchedules";
            this.noSchedules.Size = new System.Drawing.Size(29, 18);
            this.noSchedules.TabIndex = 3;
            this.noSchedules.Text = "None.";
            // 
            // panel8
            // 
            this.panel8.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel8.Location = new System.Drawing.Point(0, 62);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(485, 2);
            this.panel8.TabIndex = 4;
            // 
            // selectedCamera
            // 
            this.selectedCamera.Angle = 60;
            this.selectedCamera.BackgroundMode = Selrefen.Controls.BackgroundMode.GradientDiagonal;
            this.selectedCamera.Borders = Selrefen.Controls.BorderSide.Top | Selrefen.Controls.BorderSide.Bottom;
            this.selectedCamera.Controls.Add(this.addForCamera);
            this.selectedCamera.Dock = System.Windows.Forms.DockStyle.Top;
            this.selectedCamera.FirstColor = System.Drawing.Color.White;
            this.selectedCamera.Location = new System.Drawing.Point(0, 29);
            this.selectedCamera.Name = "selectedCamera";
            this.selectedCamera.SecondColor = System.Drawing.Color.CornflowerBlue;
            this.selectedCamera.Size = new System.Drawing.Size(485, 33);
            this.selectedCamera.TabIndex = 2;
            this.selectedCamera.Text = "Schedules - This camera";
            // 
            // allCameraSchedules
            // 
            this.allCameraSchedules.AutoScroll = true;
            this.allCameraSchedules.Controls.Add(this.noSchedulesAll);
            this.allCameraSchedules.Dock = System.Windows.Forms.DockStyle.Top;
            this.allCameraSchedules.Location = new System.Drawing.Point(0, 3);
            this.allCameraSchedules.Name = "allCameraSchedules";
            this.allCameraSchedules.Size = new System.Drawing.Size(485, 26);
            this.allCameraSchedules.TabIndex = 1;
            // 
            // noSchedulesAll
            // 
            this.noSchedulesAll.ForeColor = System.Drawing.Color.White;
            this.noSchedulesAll.Location = new System.Drawing.Point(5, 4);
            this.noSchedulesAll.Name = "noSchedulesAll";
            this.noSchedulesAll.Size = new System.Drawing.Size(29, 18);
            this.noSchedulesAll.TabIndex = 2;
            this.noSchedulesAll.Text = "None.";
            // 
            // panel7
            // 
            this.panel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel7.Location = new System.Drawing.Point(0, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(485, 3);
            this.panel7.TabIndex = 0;
            // 
            // schedulesHeader
            // 
            this.schedulesHeader.Angle = 60;
            this.schedulesHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.GradientDiagonal;
            this.schedulesHeader.Borders = Selrefen.Controls.BorderSide.None;
            this.schedulesHeader.Controls.Add(this.addForAll);
            this.schedulesHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.schedulesHeader.FirstColor = System.Drawing.Color.White;
            this.schedulesHeader.Location = new System.Drawing.Point(0, 0);
            this.schedulesHeader.Name = "schedulesHeader";
            this.schedulesHeader.SecondColor = System.Drawing.Color.CornflowerBlue;
            this.schedulesHeader.Size = new System.Drawing.Size(485, 31);
            this.schedulesHeader.TabIndex = 0;
            this.schedulesHeader.Text = "Schedules - All cameras";
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.connections);
            this.bottomPanel.Controls.Add(this.gradientHeader1);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.help.SetHelpUrl(this.bottomPanel, "remoteconnections.html");
            this.bottomPanel.Location = new System.Drawing.Point(0, 607);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(857, 95);
            this.bottomPanel.TabIndex = 4;
            // 
            // gradientHeader1
            // 
            this.gradientHeader1.Angle = 60;
            this.gradientHeader1.BackgroundMode = Selrefen.Controls.BackgroundMode.GradientDiagonal;
            this.gradientHeader1.Borders = Selrefen.Controls.BorderSide.Top | Selrefen.Controls.BorderSide.Bottom;
            this.gradientHeader1.Dock = System.Windows.Forms.DockStyle.Top;
            this.gradientHeader1.FirstColor = System.Drawing.Color.White;
            this.gradientHeader1.Location = new System.Drawing.Point(0, 0);
            this.gradientHeader1.Name = "gradientHeader1";
            this.gradientHeader1.SecondColor = System.Drawing.Color.CornflowerBlue;
            this.gradientHeader1.Size = new System.Drawing.Size(857, 33);
            this.gradientHeader1.TabIndex = 0;
            this.gradientHeader1.Text = "Garrilin Remote Connections";
            // 
            // contactList2
            // 
            this.contactList2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contactList2.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this.contactList2, "contactlist.html");
            this.contactList2.Location = new System.Drawing.Point(0, 0);
            this.contactList2.Name = "contactList2";
            this.contactList2.Size = new System.Drawing.Size(368, 168);
            this.contactList2.TabIndex = 0;
            this.contactList2.SelectedAccountChanged += new System.EventHandler(this.contactList2_SelectedAccountChanged);
            this.contactList2.AccountRenamed += new System.EventHandler(this.contactList2_AccountRenamed);
            // 
            // leftPanel
            // 
            this.leftPanel.Controls.Add(this.cameraSelector1);
            this.leftPanel.Controls.Add(this.previewPanel);
            this.leftPanel.Controls.Add(this.panel2);
            this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.leftPanel.Location = new System.Drawing.Point(0, 218);
            this.leftPanel.Name = "leftPanel";
            this.leftPanel.Size = new System.Drawing.Size(372, 389);
            this.leftPanel.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(368, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(4, 389);
            this.panel2.TabIndex = 15;
            // 
            // panel6
            // 
            this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel6.Location = new System.Drawing.Point(372, 218);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(485, 1);
            this.panel6.TabIndex = 9;
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.contactProperties2);
            this.topPanel.Controls.Add(this.panel11);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(857, 214);
            this.topPanel.TabIndex = 0;
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.contactList2);
            this.panel11.Controls.Add(this.userConfigWarning);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Name = "panel11";
            this.panel11.Padding = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.panel11.Size = new System.Drawing.Size(372, 214);
            this.panel11.TabIndex = 0;
            // 
            // panel5
            // 
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 214);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(857, 4);
            this.panel5.TabIndex = 1;
            // 
            // NotificationPage
            // 
            this.BackColor = System.Drawing.Color.CornflowerBlue;
            this.Controls.Add(this.panel9);
            this.Controls.Add(this.panel6);
            this.Controls.Add(this.leftPanel);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.topPanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.help.SetHelpUrl(this, "notifyoverview.html");
            this.Name = "NotificationPage";
            this.Size = new System.Drawing.Size(857, 702);
            this.Text = "Notify";
            this.userConfigWarning.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.schedules.ResumeLayout(false);
            this.cameraSchedules.ResumeLayout(false);
            this.selectedCamera.ResumeLayout(false);
            this.allCameraSchedules.ResumeLayout(false);
            this.schedulesHeader.ResumeLayout(false);
            this.bottomPanel.ResumeLayout(false);
            this.leftPanel.ResumeLayout(false);
            this.topPanel.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion


        /// <summary>
        /// The null check skips the update if BackColor changes before the child panels exist.
        /// Assigning White first makes the final assignment a real change, so the panels take the
        /// page colour even when they already report the same value.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e) {
            if (schedulesHeader != null) {
                allCameraSchedules.BackColor = Color.White;
                allCameraSchedules.BackColor = BackColor;

                cameraSchedules.BackColor = Color.White;
                cameraSchedules.BackColor = BackColor;                
            }
            base.OnBackColorChanged(e);
        }
        
        /// <summary>
        /// Looks up the account by ID in the UserAccount object cache and makes it the list's
        /// selection. The cast requires the cached object to be a UserAccount or null.
        /// </summary>
        public void SelectUser(int userID) {
            ObjectCache cache = ObjectCache.CacheForType(typeof(UserAccount));
            UserAccount account = (UserAccount) cache.Lookup(userID);
            contactList2.SelectedAccount = account;
        }
        
        /// <summary>
        /// Save runs before Account is replaced, so pending edits go to the previously shown
        /// account. Passing true rebuilds both schedule areas, because all-camera schedules belong
        /// to the user.
        /// </summary>
        private void contactList2_SelectedAccountChanged(object sender, EventArgs e) {
            contactProperties2.Save();
            contactProperties2.Account = contactList2.SelectedAccount;
            UpdateUserWarning();
            PopulateSchedules(true);
            PopulateConnections();
        }


        /// <summary>
        /// Populate runs before SelectedDevice is set, so the active camera can be found in the
        /// selector's list. Registering the preview box with CameraManager is what puts live frames
        /// into it.
        /// </summary>
        protected override void Showing() {
            if (!_Populated) {
                contactProperties2.Populate();
                contactList2.Populate();
                _Populated = true;
            }

            // Always refresh the camera list in case it was changed on the Configuration page.
            cameraSelector1.Populate();
            
            CameraManager cmanager = StartupMain.CameraManager;
            cmanager.AddPreviewBox(preview);
            cameraSelector1.SelectedDevice = cmanager.ActiveCamera;
            
            StartupMain.NotifyManager.UserInfoChanged += new UserAccountEventHandler(OnUserInfoChanged);
        }


        /// <summary>
        /// Undoes Showing. If this were skipped, each later Showing would add another
        /// UserInfoChanged handler and preview registration.
        /// </summary>
        protected override void Hiding() {
            StartupMain.NotifyManager.UserInfoChanged -= new UserAccountEventHandler(OnUserInfoChanged);
            CameraManager cmanager = StartupMain.CameraManager;
            cmanager.RemovePreviewBox(preview);
        }

        /// <summary>
        /// Reassigning the same account makes the properties panel reload and show the new name.
        /// </summary>
        private void contactList2_AccountRenamed(object sender, EventArgs e) {
            contactProperties2.Save();
            contactProperties2.Account = contactList2.SelectedAccount;
        }

        /// <summary>
        /// Marks NotifyManager's schedule as stale.
        /// </summary>
        private void notificationScheduleView1_SchedulesChanged(object sender, System.EventArgs e) {
            StartupMain.NotifyManager.InvalidateSchedule();
        }

        /// <summary>
        /// Rebuilds the list from scratch over all cached accounts in sorted order, so UserAccount
        /// must be comparable. A null ActiveConnections means the account has no connections. If a
        /// socket is disposed while its row is being filled, the ObjectDisposedException handler
        /// drops that half-built row and goes on.
        /// </summary>
        private void PopulateConnections() {
            connections.Items.Clear();
            NotifyManager notifyManager = StartupMain.NotifyManager;
            ArrayList accounts = ObjectCache.FindAll(typeof(UserAccount));
            accounts.Sort();
            
            foreach (UserAccount account in accounts) {
                ICollection activeConnections = notifyManager.ActiveConnections(account);
                if (activeConnections != null) {
                    foreach(Socket s in activeConnections) {
                        ListItem newItem = connections.Items.Add();
                        try {
                            newItem.Text = account.Name;
                            newItem.SubItems.Add(notifyManager.RemoteServerName(s));
                            newItem.SubItems.Add(ControlUtils.DateTimeToRelativeString(notifyManager.RemoteConnectionTime(s)));
                            newItem.Tag = s;
                        } catch(ObjectDisposedException) {
                            connections.Items.Remove(newItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds schedule views while reusing existing controls. All current views, minus the
        /// "None." labels, go into a pool. All-camera views join the pool only when userChanged is
        /// true; otherwise they are left alone, since they do not depend on the camera. Example:
        /// switching users with 2 all-camera and 3 camera views pools 5. If the new user has 1 of
        /// each, 2 views are reused and 3 disposed. AutoScroll and layout stay off during the
        /// rebuild and are restored in finally.
        /// </summary>
        private void PopulateSchedules(bool userChanged) {
            cameraSchedules.AutoScroll = false;
            allCameraSchedules.AutoScroll = false;
            cameraSchedules.SuspendLayout();
            allCameraSchedules.SuspendLayout();
            try {
                ArrayList existingViews = new ArrayList(cameraSchedules.Controls);
                existingViews.Remove(noSchedules);
                if (userChanged) {
                    existingViews.AddRange(allCameraSchedules.Controls);
                    existingViews.Remove(noSchedulesAll);
                }
                
                // addForCamera is enabled only when a device is selected, which addForCamera_Click
                // relies on when it reads SelectedDevice.Camera.
                CameraDevice device = cameraSelector1.SelectedDevice;
                addForCamera.Enabled = (device != null);
                this.selectedCamera.Text = (device == null) ? "No camera selected. " : string.Format("Schedules - {0}", device.Camera.Name);

                UserAccount account = contactList2.SelectedAccount;
                if (account != null) {
                    // With no device, selectedCamera is null, so only schedules with a null Camera
                    // pass the test below.
                    CameraInformation selectedCamera = (cameraSelector1.SelectedDevice == null) ? null : cameraSelector1.SelectedDevice.Camera;
                
                    foreach (UserNotificationSchedule schedule in account.Schedules) {
                        if (schedule.Camera == null || schedule.Camera == selectedCamera) {
                            if (schedule.Camera != null || userChanged) {  // add allCameraSchedules only if the user account changed 
                                AddViewForSchedule(existingViews, schedule);
                            }
                        }
                    }
                }
                
                // Pooled views that were not reused are unhooked from every handler before
                // Dispose.
                foreach (UserScheduleView view in existingViews) {
                    view.CloseClick -= new EventHandler(OnDeleteSchedule);
                    view.ScheduleChanged -= new EventHandler(OnScheduleChanged);
                    view.RemoteEnabledChanged -= new EventHandler(OnRemoteEnabledChanged);
                    view.EmailEnabledChanged -= new EventHandler(OnEmailEnabledChanged);
                    view.CellEnabledChanged -= new EventHandler(OnCellEnabledChanged);
                    view.Dispose();
                }
                AutoSizeScheduleAreas();
            } finally {
                cameraSchedules.ResumeLayout(true);
                allCameraSchedules.ResumeLayout(true);

                cameraSchedules.AutoScroll = true;
                allCameraSchedules.AutoScroll = true;
            }
        }


        /// <summary>
        /// A count of 1 means the area holds only its "None." label. BringToFront puts the newest
        /// view at index 0, so when views exist, Controls[0] is a view, not the label. Example: 3
        /// views 40 high give 3×41=123. If schedules is 357 and the header 31, the cap is
        /// (357−31)/2=163, so the height is 123.
        /// </summary>
        private void AutoSizeScheduleAreas() {
            noSchedules.Visible = cameraSchedules.Controls.Count == 1;
            bool hasAllCamSchedules = (allCameraSchedules.Controls.Count > 1);
            noSchedulesAll.Visible = !hasAllCamSchedules;
            if (hasAllCamSchedules) {
                allCameraSchedules.Height = Math.Min((allCameraSchedules.Controls.Count - 1) * (allCameraSchedules.Controls[0].Height + 1), (schedules.Height - schedulesHeader.Height) / 2);
            } else {
                // With the 18‑pixel label, this gives 26, the designer height.
                allCameraSchedules.Height = noSchedulesAll.Height + 8;
            }
        }


        /// <summary>
        /// The zero-size guard skips layout when the page is collapsed or minimised. schedcontrols
        /// counts views in both areas minus the two labels. The bottom panel takes what is left
        /// after the top panel and the required middle height, but never less than 95. Example:
        /// Height 702, topPanel 214, selector 40 gives req 352, so bottom = max(95, 136) = 136.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if (Height < 1 || Width < 1) return;

            int schedcontrols = cameraSchedules.Controls.Count + allCameraSchedules.Controls.Count - 2;
            int req = 312 + cameraSelector1.Height;
            if (schedcontrols > 1) {
                req = Math.Max(req, schedcontrols * ((cameraSchedules.Controls.Count > 1) ? cameraSchedules.Controls[0].Height : allCameraSchedules.Controls[0].Height));
            }
            bottomPanel.Height = Math.Max(95, Height - topPanel.Height - req);
            AutoSizeScheduleAreas();
            
            // size the preview to keep its aspect ratio
            int height = (int) Math.Round(previewPanel.Width * 0.8181818181818182);
            // Height is width × 0.8181818. With width 368 that is 301, capped so the selector and
            // a 4‑pixel gap still fit. With leftPanel 389: 389−4−40−0 = 345, so it stays 301.
            req = Math.Min(height, leftPanel.Height - 4 - cameraSelector1.Height - previewPanel.Top);
			previewPanel.Height = req;
        }

        /// <summary>
        /// Takes the first pooled view if there is one; it already has its handlers, so none are
        /// added again. Otherwise it builds a new view. A null or empty pool, as the Add buttons
        /// pass, always builds a new one. With Dock Top, BringToFront makes the view dock last, so
        /// each added view appears below the earlier ones and the list follows the order of
        /// enumeration.
        /// </summary>
        private UserScheduleView AddViewForSchedule(ArrayList controls, UserNotificationSchedule schedule) {
            UserScheduleView view;
            bool reuse = (controls != null && controls.Count > 0);
            if (reuse) {
                // Reuse existing controls if possible; this reduces flicker
                view = (UserScheduleView) controls[0];
                controls.RemoveAt(0);
            } else {
                view = new UserScheduleView();
                view.BackColor = Color.White;
                view.CloseClick += new EventHandler(OnDeleteSchedule);
                view.ScheduleChanged += new EventHandler(OnScheduleChanged);
                view.RemoteEnabledChanged += new EventHandler(OnRemoteEnabledChanged);
                view.EmailEnabledChanged += new EventHandler(OnEmailEnabledChanged);
                view.CellEnabledChanged += new EventHandler(OnCellEnabledChanged);
                view.Dock = DockStyle.Top;
            }
            view.Schedule = schedule;
            
            if (schedule.Camera == null) {
                view.Parent = allCameraSchedules;
                view.BringToFront();
                noSchedulesAll.Visible = false;
            } else {
                view.Parent = cameraSchedules;
                view.BringToFront();
                noSchedules.Visible = false;
            }
            return view;
        }

        /// <summary>
        /// Deletes the schedule object, detaches and disposes its view, then resizes the areas and
        /// refreshes the banner, since removing a schedule can change the account state.
        /// </summary>
        private void OnDeleteSchedule(object sender, EventArgs e) {
            UserScheduleView view = (UserScheduleView) sender;
            UserNotificationSchedule sched = view.Schedule;
            sched.Delete();
            Panel parent = (Panel) view.Parent;
            view.Parent = null;
            view.CloseClick -= new EventHandler(OnDeleteSchedule);
            view.Dispose();
            AutoSizeScheduleAreas();
            UpdateUserWarning();
        }
		
        /// <summary>
        /// Schedule edits can change what the user may access, so the banner refreshes and
        /// NotifyManager is told its schedule is stale.
        /// </summary>
        private void OnScheduleChanged(object sender, EventArgs e) {
            UpdateUserWarning();
            StartupMain.NotifyManager.InvalidateSchedule();
        }
        
        private void OnRemoteEnabledChanged(object sender, EventArgs e) {
            UpdateUserWarning();
        }

        /// <summary>
        /// Connection state feeds states such as EnabledConnected, so the banner refreshes along
        /// with the list.
        /// </summary>
        private void NotifyManager_UserConnected(object sender, UserAccountEventArgs e) {
            PopulateConnections();
            UpdateUserWarning();
        }

        private void NotifyManager_UserDisconnected(object sender, UserAccountEventArgs e) {
            PopulateConnections();
            UpdateUserWarning();
        }

        /// <summary>
        /// Sockets are copied out first so the loop does not walk SelectedItems while
        /// PopulateConnections, run from the UserDisconnected handler, could be rebuilding the
        /// list.
        /// </summary>
        private void miDisconnect_Click(object sender, EventArgs e) {
            NotifyManager manager = StartupMain.NotifyManager;
            ArrayList victims = new ArrayList();
            foreach (ListItem item in connections.SelectedItems) {
                victims.Add(item.Tag);
            }
            foreach(Socket socket in victims) {
                manager.Disconnect(socket);
            }
        }

        /// <summary>
        /// Events for accounts other than the one shown are ignored.
        /// </summary>
        private void OnUserInfoChanged(object sender, UserAccountEventArgs e) {
            if (e.Account == contactList2.SelectedAccount) {
                contactProperties2.Account = e.Account;
            }
        }

        /// <summary>
        /// Makes the chosen device the active camera in CameraManager. Passing false rebuilds only
        /// the camera-specific schedules.
        /// </summary>
        private void cameraSelector1_SelectedChanged(object sender, EventArgs e) {
            StartupMain.CameraManager.ActiveCamera = cameraSelector1.SelectedDevice;
            PopulateSchedules(false);
        }

        /// <summary>
        /// A null camera creates an all-cameras schedule. If the dialog result is not OK, nothing
        /// is added.
        /// </summary>
        private void addForAll_Click(object sender, System.EventArgs e) {
            UserNotificationSchedule schedule;
            if (ScheduleEditForm.CreateNotifySchedule(contactList2.SelectedAccount, null, out schedule) != DialogResult.OK)
                return;
            AddViewForSchedule(null, schedule);
            AutoSizeScheduleAreas();
        }

        private void addForCamera_Click(object sender, System.EventArgs e) {
            UserNotificationSchedule schedule;
            if (ScheduleEditForm.CreateNotifySchedule(contactList2.SelectedAccount, cameraSelector1.SelectedDevice.Camera, out schedule) != DialogResult.OK)
                return;
            AddViewForSchedule(null, schedule);
            AutoSizeScheduleAreas();
        }

        /// <summary>
        /// Setting BackColor goes through OnBackColorChanged, which also recolours the schedule
        /// panels.
        /// </summary>
        public override void ApplyColorSettings(ColorSettings c) {
            ForeColor = c.NormalTextColor;
            BackColor = c.NotifyPageColor;
        }

        /// <summary>
        /// Only invalidates the schedule; the banner is not refreshed here.
        /// </summary>
        private void OnCellEnabledChanged(object sender, EventArgs e) {
            StartupMain.NotifyManager.InvalidateSchedule();
        }

        private void OnEmailEnabledChanged(object sender, EventArgs e) {
            StartupMain.NotifyManager.InvalidateSchedule();
        }

        /// <summary>
        /// Refreshes the account's list item, then maps its state to a message, icon and gradient
        /// colour. The Partly states keep the default Khaki. A state not listed leaves the message
        /// and image null.
        /// </summary>
        private void UpdateUserWarning() {
            UserAccount account = contactList2.SelectedAccount;
            contactList2.UpdateItem(account);
            string message = null;
            Bitmap img = null;
            Color color = Color.Khaki;
            
            switch (contactList2.AccountState(account)) {
                case AccountConnectionState.Invalid:
                    message = " No user selected.";
                    img = _RemoteRed;
                    color = Color.LightSalmon;
                    break;
                
                case AccountConnectionState.DisabledNoPassword:
                    message = "This user is unable to connect via Garrilin Remote because no password is set for them.";
                    img = _RemoteRed;
                    color = Color.LightSalmon;
                    break;
                
                case AccountConnectionState.DisabledNoRemoteSchedules:
                    message = "This user is unable to connect via Garrilin Remote because no notification schedules allow them Remote access.";
                    img = _RemoteRed;
                    color = Color.LightSalmon;
                    break;
                
                
                case AccountConnectionState.PartlyDisabled:
                    message = "This user is not able to connect via Garrilin Remote right now because none of their notification schedules are active.";
                    img = _RemoteYellow;
                    break;
                
                
                case AccountConnectionState.PartlyDisabledConnected:
                    message = "This user is connected via Garrilin Remote, but is unable to view one or more cameras due to the notification schedule settings.";
                    img = _RemoteYellow;
                    break;

                case AccountConnectionState.Enabled:
                    message = "This user can connect via Garrilin Remote.";
                    img = _RemoteGreen;
                    color = Color.LightGreen;
                    break;
                
                case AccountConnectionState.EnabledConnected:
                    message = "This user is currently connected via Garrilin Remote.";
                    img = _RemoteGreen;
                    color = Color.LightGreen;
                    break;
            }
            userWarning.Text = message;
            warningImage.Image = img;
            userConfigWarning.SecondColor = color;            
        }

        /// <summary>
        /// The password affects the DisabledNoPassword state, so the banner is recomputed.
        /// </summary>
        private void contactProperties2_UserPasswordChanged(object sender, EventArgs e) {
            UpdateUserWarning();
        }

        /// <summary>
        /// Switches the parent GelTabs to the configuration page, but only when the click began
        /// with the left button.
        /// </summary>
        private void preview_Click(object sender, System.EventArgs e) {
            if (!_PreviewLeftMouse) return;
            GelTabs parent = Parent as GelTabs;
            parent.ActiveTab = StartupMain.MainForm.ConfigurationPage;
        }

        private void preview_MouseDown(object sender, MouseEventArgs e) {
            _PreviewLeftMouse = (e.Button == MouseButtons.Left);
        }
	}
}
