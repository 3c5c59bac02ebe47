/*
 * Settings tab that shows and edits the connection currently selected in the main form (host,
 * status text, status icon, sound file, auto-reconnect flag) and the app-wide color scheme. The
 * constructor fills the sound list from saved preferences and subscribes to connection-manager
 * status events and main-form selection changes. Dispose removes both subscriptions. Showing
 * copies the current color settings into the controls and refreshes from the selected connection
 * while _Loading is set, so the color handlers don't reapply a scheme. The Connect and Disconnect
 * buttons follow the connection state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Selrefen.Controls;
using Selrefen.Images;
using static Garrilin.Remote.Startup;

namespace Garrilin.Remote
{
	public class ConnectionPage : GelTab
	{
		#region Designer created code

		private GelButton disconnect;
		private GelButton connect;
		private FastLabel fastLabel3;
		private FastLabel fastLabel1;
		private FastLabel status;
		private FastImageBox statusImage;
		private FastPanel fastPanel4;
		private FastPanel fastPanel5;
		private OpenFileDialog openSound;
		private SoundSelector soundSelector1;
		private CheckBox autoConnect;
		private HelpManager help;
		private GradientHeader serverHeader;
		private GradientHeader statusHeader;
		private ColorComboBox slateColor;
		private CheckBox useCleanSlate;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.disconnect = new GelButton();
			this.connect = new GelButton();
			this.fastLabel3 = new FastLabel();
			this.autoConnect = new CheckBox();
			this.status = new FastLabel();
			this.fastLabel1 = new FastLabel();
			this.statusImage = new FastImageBox();
			this.fastPanel4 = new FastPanel();
			this.soundSelector1 = new SoundSelector();
			this.fastPanel5 = new FastPanel();
			this.openSound = new OpenFileDialog();
			this.help = new HelpManager(this.components);
			this.useCleanSlate = new CheckBox();
			this.serverHeader = new GradientHeader();
			this.statusHeader = new GradientHeader();
			this.slateColor = new ColorComboBox();
			this.fastPanel4.SuspendLayout();
			this.fastPanel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// disconnect
			// 
			this.disconnect.Enabled = false;
			this.help.SetHelpUrl(this.disconnect, "#manualconnect");
			this.disconnect.Location = new System.Drawing.Point(86, 8);
			this.disconnect.Name = "disconnect";
			this.disconnect.Size = new System.Drawing.Size(75, 23);
			this.disconnect.TabIndex = 1;
			this.disconnect.Text = "Disconnect";
			this.disconnect.Click += new System.EventHandler(this.disconnect_Click);
			// 
			// connect
			// 
			this.connect.Enabled = false;
			this.help.SetHelpUrl(this.connect, "#manualconnect");
			this.connect.Location = new System.Drawing.Point(8, 8);
			this.connect.Name = "connect";
			this.connect.Size = new System.Drawing.Size(75, 23);
			this.connect.TabIndex = 0;
			this.connect.Text = "Connect";
			this.connect.Click += new System.EventHandler(this.connect_Click);
			// 
			// fastLabel3
			// 
			this.fastLabel3.AutoSize = true;
			this.help.SetHelpUrl(this.fastLabel3, "#sound");
			this.fastLabel3.Location = new System.Drawing.Point(9, 71);
			this.fastLabel3.Name = "fastLabel3";
			this.fastLabel3.Size = new System.Drawing.Size(229, 16);
			this.fastLabel3.TabIndex = 3;
			this.fastLabel3.Text = "Play this sound for events from this connection:";
			// 
			// autoConnect
			// 
			this.autoConnect.Checked = true;
			this.autoConnect.CheckState = System.Windows.Forms.CheckState.Checked;
			this.autoConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.autoConnect, "#autoconnect");
			this.autoConnect.Location = new System.Drawing.Point(9, 36);
			this.autoConnect.Name = "autoConnect";
			this.autoConnect.Size = new System.Drawing.Size(245, 19);
			this.autoConnect.TabIndex = 2;
			this.autoConnect.Text = "Automatically connect to this Garrilin server";
			this.autoConnect.CheckedChanged += new System.EventHandler(this.autoConnect_CheckedChanged);
			// 
			// status
			// 
			this.status.Location = new System.Drawing.Point(47, 8);
			this.status.Multiline = true;
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(305, 32);
			this.status.TabIndex = 0;
			this.status.Text = "Not connected.";
			this.status.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// fastLabel1
			// 
			this.fastLabel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.fastLabel1.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.fastLabel1.Location = new System.Drawing.Point(8, 8);
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size(178, 29);
			this.fastLabel1.TabIndex = 12;
			this.fastLabel1.Text = "Server";
			// 
			// statusImage
			// 
			this.statusImage.Image = null;
			this.statusImage.ImageSize = new System.Drawing.Size(0, 0);
			this.statusImage.Location = new System.Drawing.Point(8, 8);
			this.statusImage.Name = "statusImage";
			this.statusImage.Size = new System.Drawing.Size(32, 32);
			// 
			// fastPanel4
			// 
			this.fastPanel4.Controls.Add(this.soundSelector1);
			this.fastPanel4.Controls.Add(this.fastLabel3);
			this.fastPanel4.Controls.Add(this.connect);
			this.fastPanel4.Controls.Add(this.disconnect);
			this.fastPanel4.Controls.Add(this.autoConnect);
			this.fastPanel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.fastPanel4.Location = new System.Drawing.Point(0, 31);
			this.fastPanel4.Name = "fastPanel4";
			this.fastPanel4.Size = new System.Drawing.Size(352, 146);
			this.fastPanel4.TabIndex = 1;
			// 
			// soundSelector1
			// 
			this.soundSelector1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this.soundSelector1, "#sound");
			this.soundSelector1.Location = new System.Drawing.Point(8, 89);
			this.soundSelector1.Name = "soundSelector1";
			this.soundSelector1.Size = new System.Drawing.Size(229, 48);
			this.soundSelector1.TabIndex = 4;
			this.soundSelector1.SelectedChanged += new System.EventHandler(this.soundSelector1_SelectedChanged);
			this.soundSelector1.SoundAdded += new SoundItemEventHandler(this.soundSelector1_SoundAdded);
			this.soundSelector1.SoundRemoved += new SoundItemEventHandler(this.soundSelector1_SoundRemoved);
			// 
			// fastPanel5
			// 
			this.fastPanel5.Controls.Add(this.status);
			this.fastPanel5.Controls.Add(this.statusImage);
			this.fastPanel5.Dock = System.Windows.Forms.DockStyle.Top;
			this.fastPanel5.DockPadding.Top = 8;
			this.help.SetHelpUrl(this.fastPanel5, "#serverstatus");
			this.fastPanel5.Location = new System.Drawing.Point(0, 208);
			this.fastPanel5.Name = "fastPanel5";
			this.fastPanel5.Size = new System.Drawing.Size(352, 133);
			this.fastPanel5.TabIndex = 3;
			// 
			// openSound
			// 
			this.openSound.DefaultExt = "wav";
			this.openSound.Filter = "Sound Files (*.wav)|*.wav";
			this.openSound.Title = "Select Custom Sound";
			// 
			// useCleanSlate
			// 
			this.useCleanSlate.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left))));
			this.useCleanSlate.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.useCleanSlate, "#colors");
			this.useCleanSlate.Location = new System.Drawing.Point(8, 351);
			this.useCleanSlate.Name = "useCleanSlate";
			this.useCleanSlate.Size = new System.Drawing.Size(180, 19);
			this.useCleanSlate.TabIndex = 4;
			this.useCleanSlate.Text = "Use the Clean Slate color scheme";
			this.useCleanSlate.CheckedChanged += new System.EventHandler(this.useCleanSlate_CheckedChanged);
			// 
			// serverHeader
			// 
			this.serverHeader.Angle = 60F;
			this.serverHeader.BackgroundMode = ((BackgroundMode)(1));
			this.serverHeader.Borders = ((BorderSide)(0));
			this.serverHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.serverHeader.FirstColor = System.Drawing.Color.White;
			this.serverHeader.Location = new System.Drawing.Point(0, 0);
			this.serverHeader.Name = "serverHeader";
			this.serverHeader.SecondColor = System.Drawing.Color.Khaki;
			this.serverHeader.Size = new System.Drawing.Size(352, 31);
			this.serverHeader.TabIndex = 0;
			this.serverHeader.Text = "Server";
			// 
			// statusHeader
			// 
			this.statusHeader.Angle = 60F;
			this.statusHeader.BackgroundMode = ((BackgroundMode)(1));
			this.statusHeader.Borders = ((BorderSide)(0));
			this.statusHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.statusHeader.FirstColor = System.Drawing.Color.White;
			this.statusHeader.Location = new System.Drawing.Point(0, 177);
			this.statusHeader.Name = "statusHeader";
			this.statusHeader.SecondColor = System.Drawing.Color.Khaki;
			this.statusHeader.Size = new System.Drawing.Size(352, 31);
			this.statusHeader.TabIndex = 2;
			this.statusHeader.Text = "Status";
			// 
			// slateColor
			// 
			this.slateColor.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.slateColor.Location = new System.Drawing.Point(192, 350);
			this.slateColor.MaxDropDownItems = 16;
			this.slateColor.Name = "slateColor";
			this.slateColor.SelectedColor = System.Drawing.Color.Black;
			this.slateColor.Size = new System.Drawing.Size(152, 22);
			this.slateColor.TabIndex = 5;
			this.slateColor.SelectedIndexChanged += new System.EventHandler(this.slateColor_SelectedIndexChanged);
			// 
			// ConnectionPage
			// 
			this.BackColor = System.Drawing.Color.Khaki;
			this.Controls.Add(this.slateColor);
			this.Controls.Add(this.useCleanSlate);
			this.Controls.Add(this.fastPanel5);
			this.Controls.Add(this.statusHeader);
			this.Controls.Add(this.fastPanel4);
			this.Controls.Add(this.serverHeader);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.help.SetHelpUrl(this, "remotesetupoverview.html");
			this.Name = "ConnectionPage";
			this.Size = new System.Drawing.Size(352, 380);
			this.Text = "Setup";
			this.fastPanel4.ResumeLayout(false);
			this.fastPanel5.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// True only while Showing fills the controls; the useCleanSlate and slateColor handlers
		/// return early while it is set.
		/// </summary>
		private bool _Loading = false;
		/// <summary>
		/// Last bitmap given to statusImage. The CurrentImage setter compares against it by
		/// reference and skips the assignment when it is the same instance.
		/// </summary>
		private Bitmap _CurrentImage;

		public ConnectionPage()
		{
			InitializeComponent();
			
			this.Image = ImageManager.LoadImage("Garrilin-48");
			
			// In the designer the constructor stops here, before anything reaches StartupMain.
			if (DesignMode)
				return;
			
			foreach(string file in StartupMain.Preferences.CustomSounds)
				soundSelector1.Items.Add(System.IO.Path.GetFileNameWithoutExtension(file), 
					soundSelector1.DefaultSoundImage, file);
				
			// This needs at least one item in the list.
			soundSelector1.Selected = (SoundItem)soundSelector1.Items[0];			
			
			StartupMain.ConnectionManager.StatusChanged += new EventHandler(ConnectionManager_StatusChanged);
			
			StartupMain.MainForm.SelectedConnectionChanged += new EventHandler(MainForm_SelectedConnectionChanged);
			
			// remove the lightest colors and the greys other than black from this list
			for(int i = slateColor.Items.Count - 1; i >= 0; i--)
			{
				// Walking from the end lets RemoveAt drop an entry without shifting the ones still
				// to be checked. White (brightness 1.0) fails the first test and Gray (saturation
				// 0) fails the second. Black has saturation 0 but is kept.
				Color c = (Color)slateColor[i];
				
				if (c.GetBrightness() > 0.85)
					slateColor.Items.RemoveAt(i);
				else if (c.GetSaturation() == 0 && c != Color.Black)
					slateColor.Items.RemoveAt(i);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// A new delegate for the same method and target removes the earlier one. Without
				// this, the longer-lived manager and main form would keep calling into the
				// disposed page.
				StartupMain.ConnectionManager.StatusChanged -= new EventHandler(ConnectionManager_StatusChanged);
				StartupMain.MainForm.SelectedConnectionChanged -= new EventHandler(MainForm_SelectedConnectionChanged);
				
				if(components != null)
					components.Dispose();
			}
			
			base.Dispose( disposing );
		}

		protected override void Showing()
		{
			_Loading = true;
			
			try
			{
				slateColor.SelectedColor = StartupMain.Colors.AccentColor;
				useCleanSlate.Checked = StartupMain.Colors.IsTwoColorScheme;
				// Called directly with null arguments, which the handler never reads.
				MainForm_SelectedConnectionChanged(null, null);
			}
			finally
			{
				// The finally block clears the flag even if one of the setters above throws.
				_Loading = false;
			}
			
			base.Showing ();
		}
		
		protected override void Hiding()
		{
			base.Hiding ();
		}

		private void ConnectionManager_StatusChanged(object sender, EventArgs e)
		{
			Connection conn = (Connection)sender;

			Connection selectedConn = StartupMain.MainForm.SelectedConnection;

			// Status events arrive for every connection, but only the one selected in the main
			// form updates this page.
			if(conn == selectedConn)
			{
				status.Text = conn.Status;
				CurrentImage = ImageForConnection(conn);
				EnableButtons(conn);
			}
		}

		private void EnableButtons(Connection conn)
		{
			// For a non-null connection the two buttons are exact complements. Resolving or
			// Authenticating enables only Disconnect. A null connection disables both.
			connect.Enabled = conn != null && !conn.IsConnected && conn.State != ConnectionState.Authenticating &&
				conn.State != ConnectionState.Resolving;
			
			disconnect.Enabled = conn != null && (conn.IsConnected || conn.State == ConnectionState.Authenticating ||
				conn.State == ConnectionState.Resolving);
		}

		private void connect_Click(object sender, EventArgs e)
		{
			// connect to the server
			Connection conn = StartupMain.MainForm.SelectedConnection;
			if (conn != null)
				conn.Connect();
		}

		private void disconnect_Click(object sender, EventArgs e)
		{
			// manually disconnect from the server
			Connection conn = StartupMain.MainForm.SelectedConnection;
			
			if (conn != null)
			{
				conn.Disconnect();
				// Unchecking raises autoConnect_CheckedChanged, which sets AutoReconnect to false
				// on the connection.
				autoConnect.Checked = false;
			}
		}

		private Bitmap ImageForConnection(Connection conn)
		{
			// Resolving, Authenticating and any unlisted state show yellow, Connected shows green,
			// and Disconnected, ManualDisconnect and Error show red.
			switch(conn.State)
			{
				case ConnectionState.Resolving:
					return ImageManager.LoadImage("RemoteYellow");
				case ConnectionState.Authenticating:
					return ImageManager.LoadImage("RemoteYellow");
				case ConnectionState.Connected:
					return ImageManager.LoadImage("RemoteGreen");
				case ConnectionState.Disconnected:
				case ConnectionState.ManualDisconnect:
					return ImageManager.LoadImage("RemoteRed");
				case ConnectionState.Error:
					return ImageManager.LoadImage("RemoteRed");
				default:
					return ImageManager.LoadImage("RemoteYellow");
			}
		}
		
		protected Bitmap CurrentImage
		{
			set
			{
				// should the image be updated?
				if (value != _CurrentImage)
				{
					_CurrentImage = value;
					statusImage.Image = _CurrentImage;
				}
			}
		}

		private void MainForm_SelectedConnectionChanged(object sender, EventArgs e)
		{
			// select the new connection
			Connection conn = StartupMain.MainForm.SelectedConnection;

			// With no selection, the header and status keep their old text, but
			// EnableButtons(null) still disables both buttons.
			if (conn != null)
			{
				serverHeader.Text = conn.Host;
				status.Text = conn.Status;
				CurrentImage = ImageForConnection(conn);
				soundSelector1.Select(conn.SoundFile);
				autoConnect.Checked = conn.AutoReconnect;
			}

			EnableButtons(conn);
		}

		private void soundSelector1_SelectedChanged(object sender, EventArgs e)
		{
			// set the sound file for the active connection
			string sound = soundSelector1.Selected.FileName;
			
			Connection conn = StartupMain.MainForm.SelectedConnection;
			
			if (conn != null)
				conn.SoundFile = sound;
		}

		private void soundSelector1_SoundAdded(object sender, SoundItemEventArgs e)
		{
			// add the sound to the list
			StartupMain.Preferences.CustomSounds.Add(e.Item.FileName);
		}

		private void soundSelector1_SoundRemoved(object sender, SoundItemEventArgs e)
		{
			// remove a sound from the list
			StartupMain.Preferences.CustomSounds.Remove(e.Item.FileName);
		}

		private void autoConnect_CheckedChanged(object sender, EventArgs e)
		{
			// check if this server should automatically connect
			Connection conn = StartupMain.MainForm.SelectedConnection;
			
			if (conn != null)
				conn.AutoReconnect = autoConnect.Checked;

		}

		/// <summary>
		/// Only this page's fore and back colors are set from the given settings.
		/// </summary>
		public override void ApplyColorSettings(ColorSettings c)
		{
			ForeColor = c.NormalTextColor;
			BackColor = c.ConfigurationPageColor;
		}

		private void useCleanSlate_CheckedChanged(object sender, System.EventArgs e)
		{
			if (_Loading)
				return;
			
			// Checked applies a two-color scheme of GreyColor1 plus the chosen accent. Unchecked
			// returns to the multi-color scheme.
			if (useCleanSlate.Checked)
				StartupMain.Colors.TwoColorScheme(Selrefen.Controls.ColorSettings.GreyColor1, slateColor.SelectedColor );
			else
				StartupMain.Colors.MultiColorScheme();				
		}

		private void slateColor_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (_Loading)
				return;
			
			// If the box was already checked, no CheckedChanged event fires. The next line
			// therefore applies the scheme itself, so the new color takes effect either way.
			useCleanSlate.Checked = true;
			StartupMain.Colors.TwoColorScheme(Selrefen.Controls.ColorSettings.GreyColor1, slateColor.SelectedColor );				
		}
	}
}
