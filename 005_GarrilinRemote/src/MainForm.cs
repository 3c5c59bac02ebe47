/*
 * Garrilin Remote's window: the servers, with buttons to add and remove one, above the Notify, Live,
 * Contact and Setup pages. SelectedConnection is the server the pages show. The window icon follows
 * the state of all connections. ShuttingDown tells a closing that ends the program (an exit, or
 * Windows ending) from one through the window's close box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Selrefen.Controls;
using static Garrilin.Remote.Startup;

namespace Garrilin.Remote
{
	public class MainForm : FormBase
	{
		const int WM_CLOSE = 0x0010;

		private FastPanel serverPanel;
		private FastLabel serverLabel;
		private ComboBox servers;
		private GelButton add;
		private GelButton remove;
		private GelTabs tabs;

		private Connection _SelectedConnection;
		private bool _UserClosing;
		private bool _Closing;

		public event EventHandler SelectedConnectionChanged;

		public MainForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.serverPanel = new FastPanel();
			this.serverLabel = new FastLabel();
			this.servers = new ComboBox();
			this.add = new GelButton();
			this.remove = new GelButton();
			this.tabs = new GelTabs();
			this.serverPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// serverLabel
			// 
			this.serverLabel.Location = new Point(8, 8);
			this.serverLabel.Size = new Size(48, 16);
			this.serverLabel.Text = "Server:";
			// 
			// servers
			// 
			this.servers.DisplayMember = "Host";
			this.servers.DropDownStyle = ComboBoxStyle.DropDownList;
			this.servers.Location = new Point(56, 5);
			this.servers.Size = new Size(200, 21);
			this.servers.TabIndex = 0;
			this.servers.SelectedIndexChanged += new EventHandler(this.servers_SelectedIndexChanged);
			// 
			// add
			// 
			this.add.Location = new Point(264, 4);
			this.add.Size = new Size(75, 23);
			this.add.TabIndex = 1;
			this.add.Text = "Add...";
			this.add.Click += new EventHandler(this.add_Click);
			// 
			// remove
			// 
			this.remove.Enabled = false;
			this.remove.Location = new Point(343, 4);
			this.remove.Size = new Size(75, 23);
			this.remove.TabIndex = 2;
			this.remove.Text = "Remove";
			this.remove.Click += new EventHandler(this.remove_Click);
			// 
			// serverPanel
			// 
			this.serverPanel.Controls.Add(this.serverLabel);
			this.serverPanel.Controls.Add(this.servers);
			this.serverPanel.Controls.Add(this.add);
			this.serverPanel.Controls.Add(this.remove);
			this.serverPanel.Dock = DockStyle.Top;
			this.serverPanel.Size = new Size(432, 32);
			this.serverPanel.TabIndex = 0;
			// 
			// tabs
			// 
			this.tabs.Dock = DockStyle.Fill;
			this.tabs.TabIndex = 1;
			this.tabs.TabSize = 64;
			// 
			// MainForm
			// 
			this.ClientSize = new Size(432, 428);
			this.Controls.Add(this.tabs);
			this.Controls.Add(this.serverPanel);
			this.Font = new Font("Tahoma", 8.25F);
			this.MinimumSize = new Size(440, 460);
			this.Name = "MainForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Garrilin Remote";
			this.serverPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Makes the pages, which find this form through Startup.StartupMain, so it runs once the form is
		/// known there; then selects the first server.
		/// </summary>
		public void InitTabs()
		{
			GelTab[] pages = new GelTab[] { new NotificationPage(), new LivePage(), new ContactPage(), new ConnectionPage() };

			tabs.BeginInit();
			for(int i = 0; i < pages.Length; i++)
			{
				pages[i].GelTabIndex = i;
				tabs.Tabs.Add(pages[i]);
			}
			tabs.EndInit();

			foreach(Connection c in StartupMain.ConnectionManager.Connections)
				servers.Items.Add(c);
			if(servers.Items.Count > 0)
				SelectedConnection = (Connection)servers.Items[0];

			StartupMain.ConnectionManager.StatusChanged += new EventHandler(ConnectionManager_StatusChanged);
			UpdateIcon();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				StartupMain.ConnectionManager.StatusChanged -= new EventHandler(ConnectionManager_StatusChanged);

			base.Dispose(disposing);
		}

		public Connection SelectedConnection
		{
			get { return _SelectedConnection; }
			set
			{
				if(value == _SelectedConnection)
					return;

				_SelectedConnection = value;
				servers.SelectedItem = value;
				remove.Enabled = value != null;

				if(SelectedConnectionChanged != null)
					SelectedConnectionChanged(this, EventArgs.Empty);
			}
		}

		public bool ShuttingDown
		{
			get { return !_UserClosing; }
		}

		protected override void WndProc(ref Message m)
		{
			if(m.Msg != WM_CLOSE)
			{
				base.WndProc(ref m);
				return;
			}

			_UserClosing = true;
			try
			{
				base.WndProc(ref m);
			}
			finally
			{
				_UserClosing = false;
			}
		}

		/// <summary>
		/// A Closing handler that ends the program closes this form again; that inner closing is not
		/// raised to the handlers a second time.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if(_Closing)
				return;

			_Closing = true;
			try
			{
				base.OnClosing(e);
			}
			finally
			{
				_Closing = false;
			}
		}

		private void UpdateIcon()
		{
			switch(StartupMain.ConnectionManager.State)
			{
				case AllConnectionState.Connected:
					Icon = StartupMain.IconGreen;
					break;
				case AllConnectionState.Connecting:
					Icon = StartupMain.IconYellow;
					break;
				default:
					Icon = StartupMain.IconRed;
					break;
			}
		}

		private void ConnectionManager_StatusChanged(object sender, EventArgs e)
		{
			// Shows a host name that a new login changed.
			int index = servers.Items.IndexOf(sender);
			if(index >= 0)
				servers.Items[index] = sender;

			UpdateIcon();
		}

		private void servers_SelectedIndexChanged(object sender, EventArgs e)
		{
			SelectedConnection = (Connection)servers.SelectedItem;
		}

		private void add_Click(object sender, EventArgs e)
		{
			Connection conn = StartupMain.ConnectionManager.Connections.Add();
			if(conn == null)
				return;

			servers.Items.Add(conn);
			SelectedConnection = conn;
		}

		private void remove_Click(object sender, EventArgs e)
		{
			Connection conn = _SelectedConnection;
			if(conn == null)
				return;

			StartupMain.ConnectionManager.Connections.Remove(conn);
			servers.Items.Remove(conn);
			SelectedConnection = servers.Items.Count > 0 ? (Connection)servers.Items[0] : null;
		}
	}
}
