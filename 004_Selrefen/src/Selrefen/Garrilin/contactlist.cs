/*
 * Shows the user accounts held in the object cache as a sorted list, with a colored dot for each
 * account's connection state, and lets the user add, rename and remove them. Populate fills the
 * list and the account-to-item table, and later changes reuse that table to find, refresh, re-sort
 * or select an item. Connect and disconnect notifications refresh a single icon. A timer refreshes
 * every icon, first at the top of the next hour and then every 30 hours.
 */
namespace Selrefen.Garrilin {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	using Selrefen.Common;
	using Selrefen.Objects;
	using Selrefen.Controls;
	using Selrefen.Images;
	using Selrefen.ObjectData;

	
	[Author(Authors.Welvera), CreationDate("10/21/2004")]
	public class ContactList : System.Windows.Forms.UserControl {
		private Selrefen.Controls.CustomListView accountList;
		private Selrefen.Controls.ListViewColumn listViewColumn1;
		private Selrefen.Controls.GelButton removeContact;
		private Selrefen.Controls.GelButton addContact;
		private Selrefen.Controls.GelButton renameContact;
		private ContextMenu contactMenu;
		private MenuItem miRenameContact;
		private MenuItem miRemoveContact;
		private MenuItem miNewContact;
		private HelpManager help;
		private GradientHeader header;
		private Timer updateContacts;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Maps each UserAccount to its ListItem. SortList and the SelectedAccount setter depend on
		/// every listed account having an entry here.
		/// </summary>
		private Hashtable _ByAccount = new Hashtable();
		/// <summary>
		/// State icons. UpdateItem picks one per account from the result of AccountState.
		/// </summary>
		private Bitmap _EnabledUser, _DisabledUser, _ConnectedUser;
		private Bitmap _PartlyDisabledUser, _PartlyDisabledConnectedUser;
		public ContactList() {
			InitializeComponent();

			_DisabledUser = ImageManager.LoadImage("dotRed");
			_EnabledUser = ImageManager.LoadImage("dotGreen");
			_ConnectedUser = ImageManager.LoadImage("dotGreenEye");
			_PartlyDisabledUser = ImageManager.LoadImage("dotYellow");
			_PartlyDisabledConnectedUser = ImageManager.LoadImage("dotYellowEye");
			// Without the startup object, no notification handlers are hooked up and the header's
			// reserved width is left unset.
			if(Startup.StartupMain == null) {
				return;
			}
			Startup.StartupMain.NotifyManager.UserConnected += new UserAccountEventHandler(this.NotifyManager_UserConnected);
			Startup.StartupMain.NotifyManager.UserDisconnected += new UserAccountEventHandler(this.NotifyManager_UserDisconnected);

			// Reserves the strip from the Add button to the header's right edge for the buttons.
			// With the designer sizes this is 344 - 164 = 180.
			header.ReservedWidth = header.Width - addContact.Left;
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing) {
				if(Startup.StartupMain != null) {
					// A newly built delegate with the same target and method compares equal, so
					// this removes the handler added in the constructor.
					Startup.StartupMain.NotifyManager.UserConnected -= new UserAccountEventHandler(this.NotifyManager_UserConnected);
					Startup.StartupMain.NotifyManager.UserDisconnected -= new UserAccountEventHandler(this.NotifyManager_UserDisconnected);
				}

				if(components != null) {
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
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.accountList = new Selrefen.Controls.CustomListView();
			this.listViewColumn1 = new Selrefen.Controls.ListViewColumn();
			this.contactMenu = new System.Windows.Forms.ContextMenu();
			this.miNewContact = new System.Windows.Forms.MenuItem();
			this.miRenameContact = new System.Windows.Forms.MenuItem();
			this.miRemoveContact = new System.Windows.Forms.MenuItem();
			this.renameContact = new Selrefen.Controls.GelButton();
			this.removeContact = new Selrefen.Controls.GelButton();
			this.addContact = new Selrefen.Controls.GelButton();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.header = new Selrefen.Controls.GradientHeader();
			this.updateContacts = new System.Windows.Forms.Timer(this.components);
			this.header.SuspendLayout();
			this.SuspendLayout();
			// 
			// accountList
			// 
			this.accountList.BackColor = System.Drawing.Color.White;
			this.accountList.Columns.Add(this.listViewColumn1);
			this.accountList.ContextMenu = this.contactMenu;
			this.accountList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.accountList.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.accountList.HeaderHeight = 0;
			this.help.SetHelpUrl(this.accountList, "#contactlist");
			this.accountList.HighlightColor = System.Drawing.SystemColors.Highlight;
			this.accountList.IndentWidth = 24;
			this.accountList.ItemHeight = 26;
			this.accountList.Location = new System.Drawing.Point(0, 33);
			this.accountList.Name = "accountList";
			this.accountList.Size = new System.Drawing.Size(344, 219);
			this.accountList.TabIndex = 1;
			this.accountList.VScrollPos = 0;
			this.accountList.ItemSelectedChanged += new Selrefen.Controls.ListItemEventHandler(this.accountList_ItemSelectedChanged);
			// 
			// listViewColumn1
			// 
			this.listViewColumn1.AutoSize = true;
			this.listViewColumn1.ShowImages = true;
			this.listViewColumn1.Text = "Contact";
			this.listViewColumn1.Width = 343;
			// 
			// contactMenu
			// 
			this.contactMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miNewContact,
																						this.miRenameContact,
																						this.miRemoveContact});
			// 
			// miNewContact
			// 
			this.miNewContact.Index = 0;
			this.miNewContact.Text = "Add Contact";
			this.miNewContact.Click += new System.EventHandler(this.addContact_Click);
			// 
			// miRenameContact
			// 
			this.miRenameContact.Index = 1;
			this.miRenameContact.Text = "Rename Contact";
			this.miRenameContact.Click += new System.EventHandler(this.renameContact_Click);
			// 
			// miRemoveContact
			// 
			this.miRemoveContact.Index = 2;
			this.miRemoveContact.Text = "Remove Contact";
			this.miRemoveContact.Click += new System.EventHandler(this.removeContact_Click);
			// 
			// renameContact
			// 
			this.renameContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.renameContact.BackColor = System.Drawing.SystemColors.Control;
			this.help.SetHelpUrl(this.renameContact, "#editcontact");
			this.renameContact.Location = new System.Drawing.Point(224, 5);
			this.renameContact.Name = "renameContact";
			this.renameContact.Size = new System.Drawing.Size(56, 23);
			this.renameContact.TabIndex = 1;
			this.renameContact.Text = "Re&name";
			this.renameContact.Click += new System.EventHandler(this.renameContact_Click);
			// 
			// removeContact
			// 
			this.removeContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.removeContact.BackColor = System.Drawing.SystemColors.Control;
			this.help.SetHelpUrl(this.removeContact, "#removecontact");
			this.removeContact.Location = new System.Drawing.Point(284, 5);
			this.removeContact.Name = "removeContact";
			this.removeContact.Size = new System.Drawing.Size(56, 23);
			this.removeContact.TabIndex = 2;
			this.removeContact.Text = "&Remove";
			this.removeContact.Click += new System.EventHandler(this.removeContact_Click);
			// 
			// addContact
			// 
			this.addContact.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.addContact.BackColor = System.Drawing.SystemColors.Control;
			this.help.SetHelpUrl(this.addContact, "#addcontact");
			this.addContact.Location = new System.Drawing.Point(164, 5);
			this.addContact.Name = "addContact";
			this.addContact.Size = new System.Drawing.Size(56, 23);
			this.addContact.TabIndex = 0;
			this.addContact.Text = "&Add";
			this.addContact.Click += new System.EventHandler(this.addContact_Click);
			// 
			// header
			// 
			this.header.Angle = 60;
			this.header.BackgroundMode = Selrefen.Controls.BackgroundMode.ClipControl;
			this.header.Borders = ((Selrefen.Controls.BorderSide)((((Selrefen.Controls.BorderSide.Top | Selrefen.Controls.BorderSide.Left) 
				| Selrefen.Controls.BorderSide.Right) 
				| Selrefen.Controls.BorderSide.Bottom)));
			this.header.Controls.Add(this.addContact);
			this.header.Controls.Add(this.renameContact);
			this.header.Controls.Add(this.removeContact);
			this.header.Dock = System.Windows.Forms.DockStyle.Top;
			this.header.DockPadding.Left = 4;
			this.header.FirstColor = System.Drawing.Color.White;
			this.header.Location = new System.Drawing.Point(0, 0);
			this.header.Name = "header";
			this.header.SecondColor = System.Drawing.Color.CornflowerBlue;
			this.header.Size = new System.Drawing.Size(344, 32);
			this.header.TabIndex = 0;
			this.header.Text = "Contacts";
			// 
			// updateContacts
			// 
			this.updateContacts.Interval = 1800000;
			this.updateContacts.Tick += new System.EventHandler(this.updateContacts_Tick);
			// 
			// ContactList
			// 
			this.Controls.Add(this.accountList);
			this.Controls.Add(this.header);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this, "contactlist.html");
			this.Name = "ContactList";
			this.Size = new System.Drawing.Size(344, 252);
			this.header.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region List management
		/// <summary>
		/// Rebuilds the list and the lookup table from scratch, in the accounts' own sort order.
		/// </summary>
		public void Populate() {
			_ByAccount.Clear();
			accountList.Items.Clear();
			ArrayList list = ObjectCache.FindAll(typeof(UserAccount));
			list.Sort();
			foreach(UserAccount acct in list) {
				AddItemForAccount(acct);
			}

			TimeSpan span = DateTime.Now.TimeOfDay;
			// Milliseconds until the next full hour. At 14:20:15.000 the part past the hour is
			// 1,215,000 ms, so the timer waits 3,600,000 - 1,215,000 = 2,385,000 ms.
			double spanms = TimeSpan.FromHours(1).TotalMilliseconds - span.Add(TimeSpan.FromHours(-Math.Floor(span.TotalHours))).TotalMilliseconds;
			// Under one second to go, the timer skips ahead to the 30-hour period instead of
			// firing almost at once.
			if(spanms < 1000) {
				updateContacts.Interval = 2160000 * 50; // 30 hours * 60 minutes/hr * 60 seconds/min * 1000 ms/second
			} else {
				updateContacts.Interval = (int)Math.Round(spanms);
			}
			updateContacts.Start();

			// With no earlier selection the first item is selected, or nothing if the list is
			// empty. Otherwise the previous account is selected again.
			if(_SelectedAccount == null) {
				this.SelectedAccount = (accountList.Items.Count == 0 ? null : (UserAccount)accountList.Items[0].Tag);
			} else {
				this.SelectedAccount = _SelectedAccount;
			}
		}

		private ListItem AddItemForAccount(UserAccount acct) {
			ListItem item = accountList.Items.Add();
			item.Tag = acct;
			_ByAccount[acct] = item;
			UpdateItem(item, acct);

			return item;
		}

		/// <summary>
		/// The checks run in order: no account, then empty password, then schedules. The first
		/// remote-enabled schedule with an element for the current time gives Enabled, or
		/// EnabledConnected if the notify manager reports a connection. Remote schedules that don't
		/// cover now give PartlyDisabled or PartlyDisabledConnected. No remote schedules at all
		/// gives DisabledNoRemoteSchedules.
		/// </summary>
		public AccountConnectionState AccountState(UserAccount account) {
			if(account == null) {
				return AccountConnectionState.Invalid;
			}
			if(Utils.IsEmpty(account.Password)) {
				return AccountConnectionState.DisabledNoPassword;
			}
			bool remoteSchedules = false;
			foreach(UserNotificationSchedule sched in account.Schedules) {
				if(sched.RemoteEnabled) {
					remoteSchedules = true;
					if(sched.Elements.Find(DateTime.Now) != null) {
						if(Startup.StartupMain.NotifyManager.IsConnected(account)) {
							return AccountConnectionState.EnabledConnected;
						} else {
							return AccountConnectionState.Enabled;
						}
					}
				}
			}

			if(!remoteSchedules) {
				return AccountConnectionState.DisabledNoRemoteSchedules;
			}

			if(Startup.StartupMain.NotifyManager.IsConnected(account)) {
				return AccountConnectionState.PartlyDisabledConnected;
			} else {
				return AccountConnectionState.PartlyDisabled;
			}
		}

		private void UpdateItem(ListItem item, UserAccount account) {
			if(item == null || account == null) {
				return;
			}
			item.Text = account.Name;
			AccountConnectionState state = AccountState(account);
			switch(state) {
				case(AccountConnectionState.Invalid):
				case(AccountConnectionState.DisabledNoPassword):
				case(AccountConnectionState.DisabledNoRemoteSchedules):
					item.Image = _DisabledUser;
					break;
				case(AccountConnectionState.PartlyDisabled):
					item.Image = _PartlyDisabledUser;
					break;
				case(AccountConnectionState.PartlyDisabledConnected):
					item.Image = _PartlyDisabledConnectedUser;
					break;
				case(AccountConnectionState.Enabled):
					item.Image = _EnabledUser;
					break;
				case(AccountConnectionState.EnabledConnected):
					item.Image = _ConnectedUser;
					break;
			}

		}

		public void UpdateItem(UserAccount account) {
			if(account == null) {
				return;
			}
			// An account with no item gives null, and the private overload then does nothing.
			UpdateItem(_ByAccount[account] as ListItem, account);
		}

		/// <summary>
		/// Re-adds the existing ListItem objects in sorted account order, so item state is kept,
		/// and then restores the selected account.
		/// </summary>
		private void SortList() {
			UserAccount selected = this.SelectedAccount;

			ArrayList list = new ArrayList();
			foreach(ListItem item in accountList.Items) {
				list.Add(item.Tag);
			}
			list.Sort();
			accountList.Items.Clear();

			foreach(UserAccount account in list) {
				ListItem item = (ListItem)_ByAccount[account];
				accountList.Items.Add(item);
			}


			this.SelectedAccount = selected;
		}
		#endregion

		public event EventHandler AccountCreated;
		/// <summary>
		/// Cancelling the dialog creates nothing. Otherwise the new account gets an item, the list
		/// is re-sorted and the new item is selected at its sorted position.
		/// </summary>
		private void addContact_Click(object sender, System.EventArgs e) {
			string name = "";
			if(!InputForm.ShowDialog("New Contact", "Enter contact name:", ref name)) {
				return;
			}
			UserAccount account = new UserAccount(name, "", null, "");
			ListItem item = AddItemForAccount(account);
			SortList();
			accountList.SelectedItems.Clear();
			accountList.SelectedIndex = accountList.Items.IndexOf(item);
			if(AccountCreated != null) {
				AccountCreated(this, e);
			}
		}

		public event EventHandler AccountRemoved;
		private void removeContact_Click(object sender, System.EventArgs e) {
			UserAccount account = SelectedAccount;
			if(account == null) {
				return;
			}
			// After removal, the item that moved into the old index is selected. If the last item
			// was removed, the new last item is selected. With 3 items and index 2 removed, index
			// 1 is selected.
			int index = accountList.SelectedIndex;
			accountList.Items.Remove(accountList.SelectedItems[0]);
			account.Delete();
			if(index < accountList.Items.Count) {
				accountList.SelectedIndex = index;
			} else if(accountList.Items.Count > 0) {
				accountList.SelectedIndex = accountList.Items.Count - 1;
			} else {
				_SelectedAccount = null;
			}
			if(AccountRemoved != null) {
				AccountRemoved(this, e);
			}
		}

		private void accountList_ItemSelectedChanged(object sender, Selrefen.Controls.ListItemEventArgs e) {
			// Ignores states with zero or several items selected, so _SelectedAccount keeps its
			// last single choice.
			if(accountList.SelectedItems.Count != 1) {
				return;
			}
			_SelectedAccount = (UserAccount)accountList.SelectedItems[0].Tag;

			if(SelectedAccount == null) {
				return;
			}

			// Guest accounts can't be renamed or removed, so those buttons and menu items are
			// disabled while a guest is selected.
			bool mutable = !SelectedAccount.IsGuest;
			miRemoveContact.Enabled = mutable;
			miRenameContact.Enabled = mutable;
			renameContact.Enabled = mutable;
			removeContact.Enabled = mutable;

			OnSelectedAccountChanged(EventArgs.Empty);
		}

		#region Properties
		private UserAccount _SelectedAccount;
		public event EventHandler SelectedAccountChanged;
		protected virtual void OnSelectedAccountChanged(EventArgs e) {
			if(SelectedAccountChanged != null) {
				SelectedAccountChanged(this, e);
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UserAccount SelectedAccount {
			get {
				return _SelectedAccount;
			}
			// A non-null value must already have an item in _ByAccount, since the lookup result is
			// cast and dereferenced.
			set {
				_SelectedAccount = value;
				if(value == null) {
					accountList.SelectedIndex = -1;
				} else {
					accountList.SelectedItems.Clear();
					((ListItem)_ByAccount[value]).Selected = true;
				}
			}
		}
		#endregion

		public bool PaintBackground(Control sender, PaintEventArgs e) {
			return false;
		}

		public event EventHandler AccountRenamed;
		private void renameContact_Click(object sender, System.EventArgs e) {
			UserAccount account = SelectedAccount;
			if(account == null) {
				return;
			}
			string text = account.Name;

			if(!InputForm.ShowDialog("New Contact", "Enter contact name:", ref text)) {
				return;
			}
			account.Name = text;
			// The first selected item is the one for the account being renamed, so its text is
			// updated before re-sorting.
			accountList.SelectedItems[0].Text = text;
			SortList();

			if(AccountRenamed != null) {
				AccountRenamed(this, e);
			}
			// Re-selects the renamed account after the re-sort and after AccountRenamed listeners
			// have run.
			SelectedAccount = account;
		}

		#region Notifications
		private void NotifyManager_UserConnected(object sender, UserAccountEventArgs e) {
			UpdateItem(e.Account);
		}

		private void NotifyManager_UserDisconnected(object sender, UserAccountEventArgs e) {
			UpdateItem(e.Account);
		}
		#endregion

		/// <summary>
		/// The state depends on whether a schedule covers the current time, so each icon is
		/// recomputed on every tick. After the first tick the interval stays at 30 hours.
		/// </summary>
		private void updateContacts_Tick(object sender, EventArgs e) {
			updateContacts.Interval = 2160000 * 50; // 30 hours * 60 minutes/hr * 60 seconds/min * 1000 ms/second
			foreach(ListItem item in accountList.Items) {
				UpdateItem(item, item.Tag as UserAccount);
			}
		}
	}
}
