/*
 * A composite control for picking, adding and removing user accounts, with two small buttons to
 * the left of a selector that shows the items. UserItemCollection keeps its own list and mirrors
 * each add, remove, sort and clear into the selector's list through InnerItems, so the two stay in
 * step only while changes go through the collection. Adding asks for a name, creates an account,
 * sorts, selects it and raises AccountCreated. Removing takes the selected item out of both lists,
 * deletes its account and raises AccountRemoved. Selection changes from the inner selector run
 * CanRemove to set the remove button's state, then raise SelectedChanged.
 */
namespace Selrefen.Controls
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	using Selrefen.Common;
	using Selrefen.Images;
	using Selrefen.ObjectData;
	using Selrefen.Sounds;

	[Author(Authors.Welbelio)]
	[CreationDate("1/25/2005")]
	[DefaultEvent("SelectedChanged")]
	public class UserSelector : FastPanel
	{
		#region Fields
		private GelSelector selector;
		private GelButton newUser;
		private GelButton removeUser;
		private HintManager tips;
		private System.Drawing.Size _InitialSize;
		private bool _SetSize;
		private UserItemCollection _Items;
		/// <summary>
		/// Owned by this control and disposed with it; Images exposes it to other types in the
		/// assembly.
		/// </summary>
		private ImageCache _Images = new ImageCache();
		private System.ComponentModel.IContainer components;
		#endregion
		#region Constructor
		public UserSelector()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.newUser.Image = ImageManager.LoadImage("Plus12");
			this.removeUser.Image = ImageManager.LoadImage("WhiteX-12");

			// The size set by InitializeComponent (90 by 48) becomes the minimum that
			// SetBoundsCore enforces; _SetSize is false until here, so the clamp is skipped while
			// the designer code runs.
			this._InitialSize = this.Size;
			this._SetSize = true;
			this._Items = new UserItemCollection(this);
		}
		#endregion

		#region Images
		internal ImageCache Images
		{
			get {return _Images;}
		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (_Images != null)
				{
					_Images.Dispose();
					_Images = null;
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
			this.newUser = new Selrefen.Controls.GelButton();
			this.removeUser = new Selrefen.Controls.GelButton();
			this.selector = new Selrefen.Controls.GelSelector();
			this.tips = new Selrefen.Controls.HintManager(this.components);
			this.SuspendLayout();
			// 
			// newUser
			// 
			this.newUser.FloatImage = false;
			this.newUser.Location = new System.Drawing.Point(0, 4);
			this.newUser.Name = "newUser";
			this.newUser.Size = new System.Drawing.Size(18, 18);
			this.newUser.TabIndex = 0;
			this.tips.SetHint(this.newUser, "Add a custom image");
			this.newUser.Click += new System.EventHandler(this.newUser_Click);
			// 
			// removeUser
			// 
			this.removeUser.BaseColor = System.Drawing.Color.Crimson;
			this.removeUser.Enabled = false;
			this.removeUser.FloatImage = false;
			this.removeUser.Location = new System.Drawing.Point(0, 26);
			this.removeUser.Name = "removeUser";
			this.removeUser.Size = new System.Drawing.Size(18, 18);
			this.removeUser.TabIndex = 1;
			this.tips.SetHint(this.removeUser, "Remove the selected image from the list");
			this.removeUser.Click += new System.EventHandler(this.removeUser_Click);
			// 
			// selector
			// 
			this.selector.BaseColor = System.Drawing.Color.Beige;
			this.selector.Location = new System.Drawing.Point(22, 0);
			this.selector.Name = "selector";
			this.selector.RoundRadius = 7;
			this.selector.Selected = null;
			this.selector.SelectedIndex = -1;
			this.selector.Size = new System.Drawing.Size(68, 48);
			this.selector.TabIndex = 2;
			this.selector.SelectedChanged += new System.EventHandler(this.selector_SelectedChanged);
			// 
			// UserSelector
			// 
			this.Controls.Add(this.newUser);
			this.Controls.Add(this.removeUser);
			this.Controls.Add(this.selector);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "UserSelector";
			this.Size = new System.Drawing.Size(90, 48);
			this.ResumeLayout(false);

		}
		#endregion

		#region Layout
		protected override void OnLayout(LayoutEventArgs levent)
		{
			// Centres the two buttons around the vertical middle with a 4-pixel gap: at height 48,
			// vCenter is 24, so newUser (18 high) gets top 4 and removeUser gets top 26. The
			// selector fills the remaining width and the full height.
			int vCenter = (this.Height / 2);

			this.newUser.Top = vCenter - this.newUser.Height - 2;
			this.removeUser.Top = vCenter + 2;
			this.selector.SetBounds(this.selector.Left, this.selector.Top, this.Width - this.selector.Left, this.Height);
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// Clamps each dimension to the minimum, so with the default minimum a request of 60 by
			// 30 becomes 90 by 48.
			if (_SetSize)
			{
				if (width < _InitialSize.Width)
					width = _InitialSize.Width;

				if (height < _InitialSize.Height)
					height = _InitialSize.Height;
			}

			base.SetBoundsCore(x, y, width, height, specified);
		}

		protected override void ScaleCore(float dx, float dy)
		{
			// Scales the minimum along with the control so the clamp still fits after scaling; for
			// example dx and dy of 1.5 turn 90 by 48 into 135 by 72.
			if (_SetSize)
			{
				_InitialSize.Width = (int)System.Math.Round(dx * _InitialSize.Width);
				_InitialSize.Height = (int)System.Math.Round(dy * _InitialSize.Height);
			}

			base.ScaleCore (dx, dy);
		}
		#endregion

		#region Event Handlers
		private void newUser_Click(object sender, EventArgs e)
		{
			string userName = "";

			// userName starts empty and is filled by the dialog through ref; nothing is created if
			// the dialog returns false.
			if (InputForm.ShowDialog("New Contact", "Enter contact name:", ref userName))
			{
				UserAccount account = new UserAccount(userName, "", null, "");
				UserItem item = _Items.Add(account);
				// Sorting before selecting puts the new item in its sorted place in both lists
				// first.
				_Items.Sort();

				this.Selected = item;

				OnAccountCreated(item);
			}
		}

		private void removeUser_Click(object sender, EventArgs e)
		{
			// The button is enabled only while an item is selected and CanRemove agrees, so
			// Selected holds an item here. The item leaves both lists before its account is
			// deleted, and AccountRemoved is raised last.
			UserItem item = this.Selected;
			_Items.Remove(item);

			item.Account.Delete();

			OnAccountRemoved(item);
		}

		private void selector_SelectedChanged(object sender, EventArgs e)
		{
			// The remove button is enabled only for a non-guest selection that no CanRemoveUser
			// handler cancelled.
			bool enabled = (this.selector.Selected != null);
			this.removeUser.Enabled = enabled && CanRemove(this.Selected);

			OnSelectedChanged();
		}
		#endregion

		#region Items
		public UserItemCollection Items
		{
			get {return _Items;}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UserItem Selected
		{
			get {return (UserItem)this.selector.Selected;}
			set {this.selector.Selected = value;}
		}

		protected internal GelItemCollection InnerItems
		{
			get {return this.selector.Items;}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Compares accounts with ==, selects the first matching item and leaves the selection
		/// unchanged when none matches.
		/// </summary>
		public void Select(UserAccount account)
		{
			foreach (UserItem item in _Items)
			{
				if (item.Account == account)
				{
					this.Selected = item;
					break;
				}
			}
		}
		#endregion

		#region Events

			#region CanRemoveUser
			public event UserItemCancelEventHandler CanRemoveUser;
			/// <summary>
			/// Guest accounts can never be removed. Otherwise the handlers share one args object
			/// and any Cancel left true vetoes removal; with no handlers removal is allowed.
			/// </summary>
			protected bool CanRemove(UserItem item)
			{
				if (item.Account.IsGuest)
					return false;

				if (CanRemoveUser != null)
				{
					UserItemCancelEventArgs e = new UserItemCancelEventArgs(item);
					CanRemoveUser(this, e);

					return (!e.Cancel);
				}
				else
					return true;
			}
			#endregion	

			#region AccountCreated
			public event UserItemEventHandler AccountCreated;
			protected virtual void OnAccountCreated(UserItem item)
			{
				if (AccountCreated != null)
					AccountCreated(this, new UserItemEventArgs(item));
			}
			#endregion	

			#region AccountRemoved
			public event UserItemEventHandler AccountRemoved;
			protected virtual void OnAccountRemoved(UserItem item)
			{
				if (AccountRemoved != null)
					AccountRemoved(this, new UserItemEventArgs(item));
			}
			#endregion	

			#region SelectedChanged
			public event EventHandler SelectedChanged;
			protected virtual void OnSelectedChanged()
			{
				if (SelectedChanged != null)
					SelectedChanged(this, EventArgs.Empty);
			}
			#endregion	

		#endregion
	}

	#region UserItemCollection
	public class UserItemCollection: CollectionBase
	{
		#region Fields
		private UserSelector _Owner;
		#endregion

		#region Constructor
		public UserItemCollection (UserSelector owner)
		{
			_Owner = owner;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Wraps the account in a new item and adds it through the mirroring Add below.
		/// </summary>
		public UserItem Add(UserAccount account)
		{
			UserItem item = new UserItem(account);
			this.Add(item);

			return item;
		}

		public int Add(UserItem item)
		{
			// The returned index is the position in this collection's list, not in the selector's.
			int result = this.InnerList.Add(item);
			_Owner.InnerItems.Add(item);

			return result;
		}

		public void Remove(UserItem item)
		{
			_Owner.InnerItems.Remove(item);
			this.InnerList.Remove(item);
		}

		public UserItem this [int index]
		{
			get {return (UserItem) InnerList[index];}
		}

		/// <summary>
		/// Returns the index of the first item whose account equals the given one by ==, or -1 when
		/// none does.
		/// </summary>
		public int IndexOf(UserAccount account)
		{
			for (int i = 0 ; i < this.Count ; i++)
			{
				UserItem item = (UserItem)this.InnerList[i];

				if (item.Account == account)
				{
					return i;
				}
			}

			return -1;
		}

		public void Sort()
		{
			// ArrayList.Sort orders the items by their IComparable implementation and throws if
			// they have none.
			this.InnerList.Sort();
			_Owner.InnerItems.Sort();
		}

		public int IndexOf(UserItem item)
		{
			return this.InnerList.IndexOf(item);
		}

		public bool Contains(UserItem item)
		{
			return this.InnerList.Contains(item);
		}
		#endregion

		#region Overrides
		protected override void OnClear()
		{
			// Clears the selector's list before CollectionBase clears this one, so a Clear call
			// empties both.
			_Owner.InnerItems.Clear();

			base.OnClear();
		}
		#endregion
	}
	#endregion

	#region UserItem
	public class UserItem: GelItem
	{
		#region Fields
		private UserAccount _Account;
		#endregion

		#region Constructor
		public UserItem(UserAccount account)
		{
			_Account = account;
			// The display text is copied from the account name once, here; a null account throws
			// at this line.
			base.Text = _Account.Name;
		}
		#endregion

		#region Properties
		public UserAccount Account {get {return _Account;}}
		#endregion
	}
	#endregion

	#region UserItemEventArgs
	public class UserItemEventArgs: EventArgs
	{
		#region Fields
		private UserItem _Item;
		#endregion

		#region Constructor
		public UserItemEventArgs (UserItem item)
		{
			_Item = item;
		}
		#endregion

		#region Properties
		public UserItem Item
		{
			get {return _Item;}
		}
		#endregion
	}
	#endregion

	#region UserItemCancelEventArgs
	/// <summary>
	/// CanRemove passes this to CanRemoveUser handlers, which set Cancel to keep Item from being
	/// removed.
	/// </summary>
	public class UserItemCancelEventArgs: CancelEventArgs
	{
		#region Fields
		private UserItem _Item;
		#endregion

		#region Constructor
		public UserItemCancelEventArgs (UserItem item)
		{
			_Item = item;
		}
		#endregion

		#region Properties
		public UserItem Item
		{
			get {return _Item;}
		}
		#endregion
	}
	#endregion
}
