/*
 * Edits one contact's alert settings. Assigning Account copies the message's attachment type, size
 * limit, cell number, provider, email and notification switch into the controls. Each later edit restarts a one-second
 * timer whose tick calls Save, which writes the controls back into the same ContactInfoMessage and
 * raises PropertiesSaved. CellProviders fills the provider list and reselects the account's
 * provider by its text. While there is no account, or for the Guest account, a message panel
 * stands in front of the fields.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Notifications;

namespace Garrilin.Remote
{
	[Author(Authors.Muslin)]
	[CreationDate("10/17/2004")]
	public class ContactProperties : System.Windows.Forms.UserControl, IApplyColorSettings
	{
		private System.Windows.Forms.Panel infoPanel;
		private Selrefen.Controls.FastLabel noUserLabel;
		private Selrefen.Controls.FastPanel noUserPanel;
		private System.Windows.Forms.CheckBox disableNotifications;
		private System.Windows.Forms.RadioButton attachVideo;
		private System.Windows.Forms.RadioButton attachImages;
		private System.Windows.Forms.RadioButton plainText;
		private System.Windows.Forms.TextBox cellPhone;
		private System.Windows.Forms.ComboBox cellProvider;
		private Selrefen.Controls.FastImageBox userImage;
		private Selrefen.Controls.FastLabel cellLabel;
		private System.Windows.Forms.TextBox email;
		private Selrefen.Controls.FastLabel emailLabel;
		private Selrefen.Controls.FastLabel providerLabel;
		private Selrefen.Controls.FastPanel fastPanel1;
		private Selrefen.Controls.FastLabel attachmentLimitText;
		private Selrefen.Controls.FastLabel attachmentLimitLabel;
		private Selrefen.Controls.GelSlider attachmentLimit;
		private Selrefen.Controls.HelpManager help;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Timer changed;
		private Selrefen.Controls.GradientHeader nameHeader;
		private System.ComponentModel.IContainer components;

		public ContactProperties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the help manager and the timer, so disposing it also stops a pending
			// delayed save.
			if( disposing )
			{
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
			this.infoPanel = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.cellPhone = new System.Windows.Forms.TextBox();
			this.cellProvider = new System.Windows.Forms.ComboBox();
			this.cellLabel = new Selrefen.Controls.FastLabel();
			this.providerLabel = new Selrefen.Controls.FastLabel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.email = new System.Windows.Forms.TextBox();
			this.emailLabel = new Selrefen.Controls.FastLabel();
			this.attachmentLimit = new Selrefen.Controls.GelSlider();
			this.fastPanel1 = new Selrefen.Controls.FastPanel();
			this.attachmentLimitText = new Selrefen.Controls.FastLabel();
			this.attachmentLimitLabel = new Selrefen.Controls.FastLabel();
			this.attachVideo = new System.Windows.Forms.RadioButton();
			this.attachImages = new System.Windows.Forms.RadioButton();
			this.plainText = new System.Windows.Forms.RadioButton();
			this.disableNotifications = new System.Windows.Forms.CheckBox();
			this.userImage = new Selrefen.Controls.FastImageBox();
			this.noUserLabel = new Selrefen.Controls.FastLabel();
			this.noUserPanel = new Selrefen.Controls.FastPanel();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.changed = new System.Windows.Forms.Timer(this.components);
			this.nameHeader = new Selrefen.Controls.GradientHeader();
			this.infoPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.fastPanel1.SuspendLayout();
			this.noUserPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// infoPanel
			// 
			this.infoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.infoPanel.BackColor = System.Drawing.Color.White;
			this.infoPanel.Controls.Add(this.panel2);
			this.infoPanel.Controls.Add(this.panel1);
			this.infoPanel.Controls.Add(this.disableNotifications);
			this.infoPanel.Controls.Add(this.userImage);
			this.infoPanel.Location = new System.Drawing.Point(1, 33);
			this.infoPanel.Name = "infoPanel";
			this.infoPanel.Size = new System.Drawing.Size(493, 202);
			this.infoPanel.TabIndex = 1;
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add(this.cellPhone);
			this.panel2.Controls.Add(this.cellProvider);
			this.panel2.Controls.Add(this.cellLabel);
			this.panel2.Controls.Add(this.providerLabel);
			this.help.SetHelpUrl(this.panel2, "#celloptions");
			this.panel2.Location = new System.Drawing.Point(0, 163);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(493, 37);
			this.panel2.TabIndex = 2;
			// 
			// cellPhone
			// 
			this.cellPhone.Location = new System.Drawing.Point(66, 8);
			this.cellPhone.MaxLength = 14;
			this.cellPhone.Name = "cellPhone";
			this.cellPhone.Size = new System.Drawing.Size(97, 21);
			this.cellPhone.TabIndex = 1;
			this.cellPhone.Text = "(111) 555-4444";
			this.cellPhone.TextChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// cellProvider
			// 
			this.cellProvider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cellProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cellProvider.Location = new System.Drawing.Point(218, 8);
			this.cellProvider.Name = "cellProvider";
			this.cellProvider.Size = new System.Drawing.Size(267, 21);
			this.cellProvider.TabIndex = 3;
			this.cellProvider.SelectedIndexChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// cellLabel
			// 
			this.cellLabel.Location = new System.Drawing.Point(8, 8);
			this.cellLabel.Name = "cellLabel";
			this.cellLabel.Size = new System.Drawing.Size(67, 20);
			this.cellLabel.TabIndex = 0;
			this.cellLabel.Text = "&Cell phone:";
			// 
			// providerLabel
			// 
			this.providerLabel.Location = new System.Drawing.Point(170, 8);
			this.providerLabel.Name = "providerLabel";
			this.providerLabel.Size = new System.Drawing.Size(50, 20);
			this.providerLabel.TabIndex = 2;
			this.providerLabel.Text = "&Provider:";
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.email);
			this.panel1.Controls.Add(this.emailLabel);
			this.panel1.Controls.Add(this.attachmentLimit);
			this.panel1.Controls.Add(this.fastPanel1);
			this.panel1.Controls.Add(this.attachVideo);
			this.panel1.Controls.Add(this.attachImages);
			this.panel1.Controls.Add(this.plainText);
			this.help.SetHelpUrl(this.panel1, "#emailoptions");
			this.panel1.Location = new System.Drawing.Point(0, 32);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(382, 131);
			this.panel1.TabIndex = 1;
			// 
			// email
			// 
			this.email.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.email.Location = new System.Drawing.Point(81, 0);
			this.email.Name = "email";
			this.email.Size = new System.Drawing.Size(301, 21);
			this.email.TabIndex = 1;
			this.email.Text = "Nobody@Nowhere.example";
			this.email.TextChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(8, 0);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(82, 20);
			this.emailLabel.TabIndex = 0;
			this.emailLabel.Text = "&Email address:";
			// 
			// attachmentLimit
			// 
			this.attachmentLimit.GelBackColor = System.Drawing.Color.White;
			this.attachmentLimit.GelColor = System.Drawing.Color.CornflowerBlue;
			this.attachmentLimit.Location = new System.Drawing.Point(19, 114);
			this.attachmentLimit.Maximum = ((long)(3));
			this.attachmentLimit.Minimum = ((long)(0));
			this.attachmentLimit.Name = "attachmentLimit";
			this.attachmentLimit.SecondaryColor = System.Drawing.Color.Empty;
			this.attachmentLimit.SecondaryValue = 0;
			this.attachmentLimit.Size = new System.Drawing.Size(200, 17);
			this.attachmentLimit.TabIndex = 6;
			this.attachmentLimit.Value = ((long)(3));
			this.attachmentLimit.ValueChanged += new System.EventHandler(this.attachmentLimit_ValueChanged);
			// 
			// fastPanel1
			// 
			this.fastPanel1.Controls.Add(this.attachmentLimitText);
			this.fastPanel1.Controls.Add(this.attachmentLimitLabel);
			this.fastPanel1.Location = new System.Drawing.Point(20, 94);
			this.fastPanel1.Name = "fastPanel1";
			this.fastPanel1.Size = new System.Drawing.Size(176, 20);
			this.fastPanel1.TabIndex = 5;
			// 
			// attachmentLimitText
			// 
			this.attachmentLimitText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.attachmentLimitText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.attachmentLimitText.Location = new System.Drawing.Point(84, 0);
			this.attachmentLimitText.Name = "attachmentLimitText";
			this.attachmentLimitText.Size = new System.Drawing.Size(92, 20);
			this.attachmentLimitText.TabIndex = 1;
			this.attachmentLimitText.Text = "Unlimited";
			// 
			// attachmentLimitLabel
			// 
			this.attachmentLimitLabel.AutoSize = true;
			this.attachmentLimitLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.attachmentLimitLabel.Location = new System.Drawing.Point(0, 0);
			this.attachmentLimitLabel.Name = "attachmentLimitLabel";
			this.attachmentLimitLabel.Size = new System.Drawing.Size(84, 20);
			this.attachmentLimitLabel.TabIndex = 0;
			this.attachmentLimitLabel.Text = "Attachment limit: ";
			// 
			// attachVideo
			// 
			this.attachVideo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.attachVideo.Location = new System.Drawing.Point(20, 70);
			this.attachVideo.Name = "attachVideo";
			this.attachVideo.Size = new System.Drawing.Size(176, 17);
			this.attachVideo.TabIndex = 4;
			this.attachVideo.Text = "Attach event video to email";
			this.attachVideo.CheckedChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// attachImages
			// 
			this.attachImages.Checked = true;
			this.attachImages.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.attachImages.Location = new System.Drawing.Point(20, 48);
			this.attachImages.Name = "attachImages";
			this.attachImages.Size = new System.Drawing.Size(176, 17);
			this.attachImages.TabIndex = 3;
			this.attachImages.TabStop = true;
			this.attachImages.Text = "Attach still image to email";
			this.attachImages.CheckedChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// plainText
			// 
			this.plainText.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.plainText.Location = new System.Drawing.Point(20, 26);
			this.plainText.Name = "plainText";
			this.plainText.Size = new System.Drawing.Size(176, 17);
			this.plainText.TabIndex = 2;
			this.plainText.Text = "Send notification text only";
			this.plainText.CheckedChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// disableNotifications
			// 
			this.disableNotifications.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.SetHelpUrl(this.disableNotifications, "#disable");
			this.disableNotifications.Location = new System.Drawing.Point(8, 8);
			this.disableNotifications.Name = "disableNotifications";
			this.disableNotifications.Size = new System.Drawing.Size(194, 17);
			this.disableNotifications.TabIndex = 0;
			this.disableNotifications.Text = "Disable email and cell notifications";
			this.disableNotifications.CheckedChanged += new System.EventHandler(this.SomethingChanged);
			// 
			// userImage
			// 
			this.userImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.userImage.Cursor = System.Windows.Forms.Cursors.Hand;
			this.userImage.Image = null;
			this.userImage.ImageSize = new System.Drawing.Size(0, 0);
			this.userImage.Location = new System.Drawing.Point(389, 8);
			this.userImage.Name = "userImage";
			this.userImage.Size = new System.Drawing.Size(96, 96);
			this.userImage.Visible = false;
			// 
			// noUserLabel
			// 
			this.noUserLabel.BackColor = System.Drawing.Color.White;
			this.noUserLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.noUserLabel.Font = new System.Drawing.Font("Verdana", 9.75F);
			this.noUserLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.noUserLabel.Location = new System.Drawing.Point(0, 0);
			this.noUserLabel.Name = "noUserLabel";
			this.noUserLabel.Size = new System.Drawing.Size(493, 234);
			this.noUserLabel.TabIndex = 30;
			this.noUserLabel.Text = "No user selected.";
			this.noUserLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// noUserPanel
			// 
			this.noUserPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.noUserPanel.Angle = 60;
			this.noUserPanel.BackgroundMode = Selrefen.Controls.BackgroundMode.Angled;
			this.noUserPanel.Controls.Add(this.noUserLabel);
			this.noUserPanel.FirstColor = System.Drawing.Color.CornflowerBlue;
			this.noUserPanel.Location = new System.Drawing.Point(1, 1);
			this.noUserPanel.Name = "noUserPanel";
			this.noUserPanel.SecondColor = System.Drawing.Color.AliceBlue;
			this.noUserPanel.Size = new System.Drawing.Size(493, 234);
			this.noUserPanel.TabIndex = 1;
			// 
			// changed
			// 
			this.changed.Interval = 1000;
			this.changed.Tick += new System.EventHandler(this.changed_Tick);
			// 
			// nameHeader
			// 
			this.nameHeader.Angle = 60;
			this.nameHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.Angled;
			this.nameHeader.Borders = ((Selrefen.Controls.BorderSide)(0));
			this.nameHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.nameHeader.FirstColor = System.Drawing.Color.White;
			this.nameHeader.Location = new System.Drawing.Point(1, 1);
			this.nameHeader.Name = "nameHeader";
			this.nameHeader.SecondColor = System.Drawing.Color.CornflowerBlue;
			this.nameHeader.Size = new System.Drawing.Size(493, 31);
			this.nameHeader.TabIndex = 0;
			this.nameHeader.Text = "Nobody";
			// 
			// ContactProperties
			// 
			this.BackColor = System.Drawing.Color.CornflowerBlue;
			this.Controls.Add(this.nameHeader);
			this.Controls.Add(this.infoPanel);
			this.Controls.Add(this.noUserPanel);
			this.DockPadding.All = 1;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "ContactProperties";
			this.Size = new System.Drawing.Size(495, 236);
			this.infoPanel.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.fastPanel1.ResumeLayout(false);
			this.noUserPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Set only while the Account setter fills the controls, so SomethingChanged ignores the
		/// change events this raises.
		/// </summary>
		private bool _Loading;
		/// <summary>
		/// True from the first edit until Save runs or a different account is assigned.
		/// </summary>
		private bool _Modified;
		private ContactInfoMessage _Account;
		private CellProviderResponseMessage _CellProviders;

		public bool IsModified
		{
			get {return _Modified;}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ContactInfoMessage Account
		{
			get {return _Account;}
			set
			{
				_Loading = true;
				try
				{
					// Compared as object references, so any == overload on the message type is
					// bypassed. A new account drops unsaved edits of the old one, while
					// reassigning the same account with pending edits saves them first, before the
					// controls are overwritten.
					if((object)value != (object)_Account)
					{
						_Modified = false;
					}
					else if(_Modified)
					{
						Save();
					}
			
					_Account = value;
					if(_Account == null)
					{
						if(noUserLabel.Text == "No properties for guest account.")
						{
							noUserLabel.Text = "No user selected.";
						}
						noUserPanel.BringToFront();
						noUserPanel.Visible = true;
						infoPanel.Enabled = false;
						nameHeader.Enabled = false;
					}
					else
					{
						// Only an account named exactly Guest keeps the message panel showing,
						// with its own text, and hides the fields.
						bool isGuest = (_Account.Name == "Guest");
						infoPanel.Enabled = true;
						nameHeader.Enabled = true;
						noUserLabel.Text = isGuest ? "No properties for guest account." : "No user selected.";
						noUserPanel.SendToBack();
						nameHeader.Text = _Account.Name;
						noUserPanel.Visible = isGuest;
						infoPanel.Visible = !isGuest;
					
						plainText.Checked = (_Account.Attachment == EmailAttachmentType.None);
						attachImages.Checked = (_Account.Attachment == EmailAttachmentType.Image);
						attachVideo.Checked = (_Account.Attachment == EmailAttachmentType.Video);

						// A stored limit of 0 means no limit, which is the slider's last position.
						if(_Account.AttachmentLimit == 0)
						{
							attachmentLimit.Value = attachmentLimit.Maximum;
						}
						else
						{
							// Picks the first bucket at least as large as the stored byte count:
							// 3,000,000 is above 1,048,576 but not above 5,242,880, so the slider
							// goes to index 1 (5 MB). A limit above 10 MB matches the last entry,
							// 0, which stands for no limit.
							for(int i = 0; i < AttachmentLimitValues.Length; i++)
							{
								if(AttachmentLimitValues[i] == 0 || _Account.AttachmentLimit <= AttachmentLimitValues[i])
								{	
									attachmentLimit.Value = i;
									break;
								}
							}
						}
					
						cellPhone.Text =  _Account.CellPhone;
						if(_Account.Provider == null)
						{
							cellProvider.SelectedIndex = -1;
						}
						else
						{
							// IndexOf matches the stored text against the list items, and its -1
							// for an absent provider clears the selection.
							cellProvider.SelectedIndex = cellProvider.Items.IndexOf(_Account.Provider);
						}

						email.Text = _Account.EmailAddress;
						disableNotifications.Checked = !_Account.NotificationEnabled;
					}
				}
				finally
				{
					_Loading = false;
				}
			}

		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CellProviderResponseMessage CellProviders
		{
			get {return _CellProviders;}
			set
			{
				_CellProviders = value;
				if(_CellProviders == null)
				{
					cellProvider.Items.Clear();
					cellProvider.SelectedIndex = -1;
				}
				else
				{
					// Clearing the items drops the selection, so the current account's provider is
					// looked up again in the new list.
					cellProvider.Items.Clear();
					cellProvider.Items.AddRange(_CellProviders.Providers);
				
					if(_Account != null)
					{
						if(_Account.Provider == null)
						{
							cellProvider.SelectedIndex = -1;
						}
						else
						{
							cellProvider.SelectedIndex = cellProvider.Items.IndexOf(_Account.Provider);
						}
					}
				}
			}
		}

		public void Save()
		{
			// Disabling the timer first cancels any pending delayed save, so an explicit call and
			// the tick do not both save the same edits.
			changed.Enabled = false;
			_Modified = false;

			if(_Account == null)
			{
				return;
			}
			
			if(attachVideo.Checked)
			{
				_Account.Attachment = EmailAttachmentType.Video;
			}
			else if(attachImages.Checked)
			{
				_Account.Attachment = EmailAttachmentType.Image;
			}
			else
			{
				_Account.Attachment = EmailAttachmentType.None;
			}

			_Account.CellPhone = cellPhone.Text;
			// The provider is written only while an entry is selected, so an empty selection
			// leaves the stored provider as it was.
			if(cellProvider.Items.Count > 0 && cellProvider.SelectedIndex >= 0)
			{
				_Account.Provider = cellProvider.Text;
			}
			_Account.EmailAddress = email.Text;
			_Account.NotificationEnabled = !disableNotifications.Checked;

			if(PropertiesSaved != null)
			{
				PropertiesSaved(this, EventArgs.Empty);
			}
		}

		public event EventHandler PropertiesSaved;

		public void Populate()
		{
			// Starts in the no-user state, with a provider list holding only Other... until
			// CellProviders replaces it.
			noUserPanel.Visible = true;
			noUserPanel.BringToFront();
			infoPanel.Enabled = false;
			nameHeader.Enabled = false;

			PopulateProviders();
		}

		private void PopulateProviders()
		{
			cellProvider.Items.Clear();
			cellProvider.Items.Add("Other...");
		}

		public event EventHandler UserNotificationChanged;

		protected virtual void OnUserNotificationChanged(EventArgs e)
		{
			if(this.UserNotificationChanged != null)
			{
				this.UserNotificationChanged(this, e);
			}
		}

		/// <summary>
		/// The Account setter rewrites this label for every non-null account, and replaces the guest
		/// text when the account is cleared, so a value set here lasts only until then.
		/// </summary>
		public string NoUserText
		{
			get {return noUserLabel.Text;}
			set {noUserLabel.Text = value;}
		}

		private static string[] AttachmentLimits = new string[] {"1 MB", "5 MB", "10 MB", "Unlimited"};
		/// <summary>
		/// Byte counts matching AttachmentLimits by index, and that index is also the slider
		/// position 0 to 3. An entry of 0 stands for no limit.
		/// </summary>
		private static int[] AttachmentLimitValues = new int[] {1024*1024, 1024*1024*5, 1024*1024*10, 0};

		private void attachmentLimit_ValueChanged(object sender, EventArgs e)
		{
			this.SomethingChanged(sender, e);

			// The limit goes to the account here at once rather than in Save, but not during
			// loading, so a stored 3,000,000 is not replaced with its bucket, 5,242,880.
			attachmentLimitText.Text = AttachmentLimits[attachmentLimit.Value];

			if(_Loading)
			{
				return;
			}
			
			if(attachmentLimit.Value >= AttachmentLimits.Length)
			{
				_Account.AttachmentLimit = 0;
			}
			else
			{
				_Account.AttachmentLimit = AttachmentLimitValues[attachmentLimit.Value];
			}
		}

		private void SomethingChanged(object sender, EventArgs e)
		{
			if(_Loading)
			{
				return;
			}

			// Disabling and re-enabling restarts the 1000 ms interval, so the save comes one
			// second after the last edit, not the first.
			changed.Enabled = false;
			_Modified = true;
			changed.Enabled = true;
		}

		private void changed_Tick(object sender, EventArgs e)
		{
			Save();
		}

		#region IApplyColorSettings Members

		public void ApplyColorSettings(ColorSettings c)
		{
			// The ColorSettings argument is not read. The control and the message panel's first
			// gradient colour follow the parent's background, and nothing changes while there is
			// no parent.
			if((this.Parent != null))
			{
				noUserPanel.FirstColor = this.Parent.BackColor;
				this.BackColor = this.Parent.BackColor;
			}
		}

		#endregion
	}
}
