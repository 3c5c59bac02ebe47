/*
 * Shows and edits the contact details of whichever connection is selected in the main form.
 * Contact info and cell provider replies arrive through connection manager events and are cached
 * per connection, so switching the selection can show earlier replies at once. Those reply
 * handlers stay subscribed from construction until disposal. Selection, status and
 * connection-complete handlers are attached only between Showing and Hiding. Saving the properties
 * control sends its account back over the selected connection.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using static Garrilin.Remote.Startup;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.Notifications;

namespace Garrilin.Remote
{
	[CreationDate("1/15/2005")]
	[Author(Authors.AaronContrelli)]
	public class ContactPage : GelTab
	{
		private ContactProperties properties;
		private Selrefen.Controls.FastLabel fastLabel1;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Maps each Connection object to its ConnectionInfo; GetInfo adds entries on first use.
		/// </summary>
		private Hashtable _ByConnection = new Hashtable();
		public ContactPage()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Image = ImageManager.LoadImage("Envelope");

			// Returns before any StartupMain access, so design-time instances never subscribe to
			// the connection manager.
			if(DesignMode)
				return;

			properties.Account = null;
			properties.Visible = true;
			StartupMain.ConnectionManager.ContactInfoReceived += new ContactInfoEventHandler(ConnectionManager_ContactInfoReceived);
			StartupMain.ConnectionManager.CellProviderInfoReceived += new CellProviderInfoEventHandler(ConnectionManager_CellProviderInfoReceived);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Removing a freshly built delegate still works because delegate removal matches
				// on target and method, not on instance.
				StartupMain.ConnectionManager.ContactInfoReceived -= new ContactInfoEventHandler(ConnectionManager_ContactInfoReceived);
				StartupMain.ConnectionManager.CellProviderInfoReceived -= new CellProviderInfoEventHandler(ConnectionManager_CellProviderInfoReceived);
				if(components != null)
				{
					components.Dispose();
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
			this.properties = new ContactProperties();
			this.fastLabel1 = new Selrefen.Controls.FastLabel();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// properties
			// 
			this.properties.BackColor = System.Drawing.Color.CornflowerBlue;
			this.properties.Dock = System.Windows.Forms.DockStyle.Top;
			this.properties.DockPadding.All = 1;
			this.properties.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.properties.Location = new System.Drawing.Point(0, 0);
			this.properties.Name = "properties";
			this.properties.NoUserText = "No connections active.";
			this.properties.Size = new System.Drawing.Size(352, 236);
			this.properties.TabIndex = 0;
			this.properties.Visible = false;
			this.properties.PropertiesSaved += new System.EventHandler(this.properties_ApplyClick);
			// 
			// fastLabel1
			// 
			this.fastLabel1.Location = new System.Drawing.Point(0, 0);
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size(100, 100);
			this.fastLabel1.TabIndex = 0;
			// 
			// ContactPage
			// 
			this.BackColor = System.Drawing.Color.CornflowerBlue;
			this.Controls.Add(this.properties);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			help.SetHelpUrl(this, "remotecontactoverview.html");
			this.Name = "ContactPage";
			this.Size = new System.Drawing.Size(352, 380);
			this.Text = "Contact";
			this.ResumeLayout(false);
		}
		#endregion
		private class ConnectionInfo
		{
			public readonly Connection Connection;
			public ConnectionInfo(Connection connection)
			{
				Connection = connection;
			}
			public CellProviderResponseMessage CellProviders;
			public ContactInfoMessage ContactInfo;
			public DateTime When = DateTime.MinValue;
			/// <summary>
			/// Throttles requests to once per five seconds and asks only for data not yet received.
			/// Example: When set at 10:00:00, a call at 10:00:03 does nothing, and one at 10:00:06
			/// requests what is missing. A disconnect resets When to MinValue, so the first call
			/// after reconnecting requests at once.
			/// </summary>
			public void Update()
			{
				if(!Connection.IsConnected)
				{
					When = DateTime.MinValue;
					return;
				}
				if(DateTime.Now.Subtract(When).TotalSeconds > 5)
				{
					if(CellProviders == null)
						Connection.EnumerateProviders();
					if(ContactInfo == null)
						Connection.RequestContactInfo();

					When = DateTime.Now;
				}
			}
		}
		/// <summary>
		/// Only StatusChanged passes true. Otherwise cached values are shown as they are, and
		/// either may still be null until a reply arrives.
		/// </summary>
		private void UpdateContactInfo(bool requestUpdate)
		{
			Connection connection = StartupMain.MainForm.SelectedConnection;
			if(connection == null)
			{
				properties.NoUserText = "No connections active.";
				properties.Account = null;
			}
			else if(!connection.IsConnected)
			{
				properties.NoUserText = "You are currently disconnected.";
				properties.Account = null;
			}
			else if(connection.IsGuestConnection)
			{
				properties.NoUserText = "Guest account properties cannot be changed.";
				properties.Account = null;
			}
			else
			{
				properties.NoUserText = "Please wait. Asking for your contact info...";
				ConnectionInfo info = GetInfo(connection);
				if(requestUpdate)
					info.Update();

				properties.Account = info.ContactInfo;
				properties.CellProviders = info.CellProviders;
			}
		}
		/// <summary>
		/// Requests missing data for every connected non-guest connection, so the selected one may
		/// already be answered. The subscriptions here must be balanced by Hiding; two Showing
		/// calls without a Hiding would attach each handler twice.
		/// </summary>
		protected override void Showing()
		{
			foreach(Connection connection in StartupMain.ConnectionManager.Connections)
				if(connection.IsConnected && !connection.IsGuestConnection)
				{
					ConnectionInfo info = GetInfo(connection);
					if(connection.IsConnected)
						info.Update();
					else if(!connection.IsConnected)
						info.When = DateTime.MinValue;
				}

			UpdateContactInfo(false);

			StartupMain.MainForm.SelectedConnectionChanged += new EventHandler(MainForm_SelectedConnectionChanged);
			StartupMain.ConnectionManager.ConnectionComplete += new EventHandler(ConnectionManager_ConnectionComplete);
			StartupMain.ConnectionManager.StatusChanged += new EventHandler(ConnectionManager_StatusChanged);
			base.Showing ();
		}
		protected override void Hiding()
		{
			StartupMain.MainForm.SelectedConnectionChanged -= new EventHandler(MainForm_SelectedConnectionChanged);
			StartupMain.ConnectionManager.ConnectionComplete -= new EventHandler(ConnectionManager_ConnectionComplete);
			StartupMain.ConnectionManager.StatusChanged -= new System.EventHandler(this.ConnectionManager_StatusChanged);
			base.Hiding ();
		}

		private void ConnectionManager_ContactInfoReceived(object sender, ContactInfoMessage e)
		{
			// GetInfo casts sender to Connection, so this event must be raised with the connection
			// as sender.
			GetInfo(sender).ContactInfo = e;
			// Reference comparison: a reply for any other connection only updates the cache.
			if(sender == StartupMain.MainForm.SelectedConnection)
				properties.Account = e;
		}
		private ConnectionInfo GetInfo(object sender)
		{
			// A Hashtable returns null for a missing key, which triggers creation of the entry.
			ConnectionInfo info = (ConnectionInfo)_ByConnection[sender];
			if(info == null)
			{
				info = new ConnectionInfo((Connection)sender);
				_ByConnection[sender] = info;
			}
			return info;
		}

		private void ConnectionManager_CellProviderInfoReceived(object sender, CellProviderResponseMessage e)
		{
			ConnectionInfo info = GetInfo(sender);
			info.CellProviders = e;
			if(sender == StartupMain.MainForm.SelectedConnection)
				properties.CellProviders = e;
		}
		private void MainForm_SelectedConnectionChanged(object sender, EventArgs e)
		{
			UpdateContactInfo(false);
		}

		private void ConnectionManager_StatusChanged(object sender, System.EventArgs e)
		{
			UpdateContactInfo(true);
		}

		private void ConnectionManager_ConnectionComplete(object sender, EventArgs e)
		{
			// Unlike UpdateContactInfo, this does not check for guest or disconnected connections
			// before requesting.
			Connection connection = StartupMain.MainForm.SelectedConnection;
			if(connection == null)
				return;
			ConnectionInfo info = GetInfo(connection);
			info.Update();
		}
		private void properties_ApplyClick(object sender, System.EventArgs e)
		{
			Connection connection = StartupMain.MainForm.SelectedConnection;
			// Sends the edited account over the connection selected at save time.
			connection.UpdateContactInfo(properties.Account);
		}

		public override void ApplyColorSettings(ColorSettings c)
		{
			ForeColor = c.NormalTextColor;
			BackColor = c.NotifyPageColor;
		}
	}
}
