/*
 * A WinForms user control that edits one UserAccount's notification settings: email address, cell
 * phone and provider, attachment type and size limit, and user image. Assigning Account fills
 * every control while _Updating is set, so the change events raised during the fill do not write
 * back. After that, edits go straight into the account, either through fieldChanged to Save or
 * through dedicated handlers. Populate loads the provider list and shows the "no user" overlay;
 * Account looks up the account's provider in that list, so Populate should run first. The guest
 * account is shown read-only, and the control's height stays at its designed value, scaled only
 * with the form.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.Notifications;
using Selrefen.ObjectData;
using Selrefen.Objects;
using EmailAttachment = Selrefen.Notifications.EmailAttachmentType;

namespace Selrefen.Garrilin
{
    /// <summary>
    /// Property page for a single contact: the header holds the name and the Invite and Set
    /// Password buttons, infoPanel holds the editable fields, and noUserPanel covers both when no
    /// account is assigned.
    /// </summary>
    [CreationDate("10/17/2004"), Author(Authors.Scott)]
    public class ContactProperties : System.Windows.Forms.UserControl, IApplyColorSettings
    {
        private ComboBox cellProvider;
        private TextBoxSample cellPhone;
        private TextBoxSample email;
        private Panel infoPanel;

        private FastLabel noUserLabel;
        private FastPanel noUserPanel;
        private RadioButton plainText;
        private RadioButton attachImages;
        private RadioButton attachVideo;
        private GelButton setPassword;
        private OpenFileDialog openUserImage;
        private FastLabel cellLabel;
        private FastLabel emailLabel;
        private FastLabel providerLabel;
        private ImageSelector userImage;
        private HintManager tips;
        private GelButton editProvider;
        private GelButton invite;
        private FastPanel fastPanel1;
        private GelSlider attachmentLimit;
        private FastLabel attachmentLimitText;
        private FastLabel attachmentLimitLabel;
        private HelpManager help;
        private FastPanel fastPanel2;
        private GradientHeader header;
        private FastImageBox emailImage;
        private FastImageBox cellImage;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Image cache owned by this control, whose unknown-user fallback is set in the
        /// constructor; it is released in Dispose.
        /// </summary>
        private ImageCache _UserImages = new ImageCache();

        public ContactProperties()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Records the designed height and turns on height pinning; from here on SetBoundsCore
            // replaces any requested height with _Height.
            _Height = Height;
            _SetHeight = true;

            if (DesignMode)
                return;

            _UserImages.NotFound = UserNotificationMessage.UnknownUser;
            // The built-in pictures come first, with the unknown-user image selected as the
            // default.
            ImageItem unknown = ImageItem.FromResource("UnknownUser");

            userImage.Items.Add(unknown);
            userImage.Selected = unknown;
            userImage.Items.Add(ImageItem.FromResource("UserDude"));
            userImage.Items.Add(ImageItem.FromResource("UserGirl"));
            userImage.Items.Add(ImageItem.FromResource("UserDude2"));
            userImage.Items.Add(ImageItem.FromResource("UserGirl2"));
            userImage.Items.Add(ImageItem.FromResource("UserDude3"));
            userImage.Items.Add(ImageItem.FromResource("UserGirl3"));

            // Image files the user added earlier are appended from preferences; there are none
            // when no Startup.StartupMain exists.
            if (Startup.StartupMain != null)
                foreach (string file in Startup.StartupMain.Preferences.UserImages)
                    userImage.Items.Add(file);

            // Reserves the span from the Invite button's left edge to the header's right edge; at
            // the designed width that is 564 - 401 = 163, covering both header buttons.
            header.ReservedWidth = header.Width - invite.Left;
            emailImage.Image = ImageManager.LoadImage("Env16");
            cellImage.Image = ImageManager.LoadImage("Cell");
        }

        /// <summary>
        /// The image cache and the file dialog are not in the components container, so they are
        /// disposed here by hand and nulled.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_UserImages != null)
                {
                    _UserImages.Dispose();
                    _UserImages = null;
                }

                if (openUserImage != null)
                {
                    openUserImage.Dispose();
                    openUserImage = null;
                }

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.invite = new Selrefen.Controls.GelButton();
            this.setPassword = new Selrefen.Controls.GelButton();
            this.cellProvider = new System.Windows.Forms.ComboBox();
            this.cellPhone = new Selrefen.Controls.TextBoxSample();
            this.email = new Selrefen.Controls.TextBoxSample();
            this.cellLabel = new Selrefen.Controls.FastLabel();
            this.emailLabel = new Selrefen.Controls.FastLabel();
            this.providerLabel = new Selrefen.Controls.FastLabel();
            this.infoPanel = new System.Windows.Forms.Panel();
            this.cellImage = new Selrefen.Controls.FastImageBox();
            this.fastPanel2 = new Selrefen.Controls.FastPanel();
            this.plainText = new System.Windows.Forms.RadioButton();
            this.attachImages = new System.Windows.Forms.RadioButton();
            this.attachVideo = new System.Windows.Forms.RadioButton();
            this.fastPanel1 = new Selrefen.Controls.FastPanel();
            this.attachmentLimitText = new Selrefen.Controls.FastLabel();
            this.attachmentLimitLabel = new Selrefen.Controls.FastLabel();
            this.attachmentLimit = new Selrefen.Controls.GelSlider();
            this.emailImage = new Selrefen.Controls.FastImageBox();
            this.editProvider = new Selrefen.Controls.GelButton();
            this.userImage = new Selrefen.Controls.ImageSelector();
            this.noUserLabel = new Selrefen.Controls.FastLabel();
            this.noUserPanel = new Selrefen.Controls.FastPanel();
            this.openUserImage = new System.Windows.Forms.OpenFileDialog();
            this.tips = new Selrefen.Controls.HintManager(this.components);
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.header = new Selrefen.Controls.GradientHeader();
            this.infoPanel.SuspendLayout();
            this.fastPanel2.SuspendLayout();
            this.fastPanel1.SuspendLayout();
            this.noUserPanel.SuspendLayout();
            this.header.SuspendLayout();
            this.SuspendLayout();
            // 
            // invite
            // 
            this.invite.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.help.SetHelpUrl(this.invite, "#contactinvite");
            this.tips.SetHint(this.invite, "Click to send this contact a personal invitation message");
            this.invite.Location = new System.Drawing.Point(401, 4);
            this.invite.Name = "invite";
            this.invite.Size = new System.Drawing.Size(59, 23);
            this.invite.TabIndex = 0;
            this.invite.Text = "Invite...";
            this.invite.Click += new System.EventHandler(this.invite_Click);
            // 
            // setPassword
            // 
            this.setPassword.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.help.SetHelpUrl(this.setPassword, "#contactpassword");
            this.tips.SetHint(this.setPassword, "Click to set this contact\'s password for remote access");
            this.setPassword.Location = new System.Drawing.Point(464, 4);
            this.setPassword.Name = "setPassword";
            this.setPassword.Size = new System.Drawing.Size(96, 23);
            this.setPassword.TabIndex = 1;
            this.setPassword.Text = "Set Password...";
            this.setPassword.Click += new System.EventHandler(this.setPassword_Click);
            // 
            // cellProvider
            // 
            this.cellProvider.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right));
            this.cellProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tips.SetHint(this.cellProvider, "Select the cell provider for this number");
            this.cellProvider.Items.AddRange(new object[] {
                        "Other..."});
            this.cellProvider.Location = new System.Drawing.Point(239, 153);
            this.cellProvider.Name = "cellProvider";
            this.cellProvider.Size = new System.Drawing.Size(157, 21);
            this.cellProvider.TabIndex = 4;
            this.cellProvider.SelectedIndexChanged += new System.EventHandler(this.cellProvider_SelectedIndexChanged);
            // 
            // cellPhone
            // 
            this.tips.SetHint(this.cellPhone, "Enter this contact\'s cell phone number on which to receive text messages");
            this.cellPhone.Location = new System.Drawing.Point(86, 153);
            this.cellPhone.MaxLength = 14;
            this.cellPhone.Name = "cellPhone";
            this.cellPhone.SampleText = "(515) 555-1234";
            this.cellPhone.Size = new System.Drawing.Size(98, 21);
            this.cellPhone.TabIndex = 2;
            this.cellPhone.Text = "";
            this.cellPhone.TextChanged += new System.EventHandler(this.fieldChanged);
            // 
            // email
            // 
            this.email.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right));
            this.tips.SetHint(this.email, "Enter the contact\'s email address");
            this.email.Location = new System.Drawing.Point(101, 0);
            this.email.Name = "email";
            this.email.SampleText = "John.Doe@Sample.com";
            this.email.Size = new System.Drawing.Size(295, 21);
            this.email.TabIndex = 1;
            this.email.Text = "";
            this.email.TextChanged += new System.EventHandler(this.fieldChanged);
            // 
            // cellLabel
            // 
            this.cellLabel.Location = new System.Drawing.Point(28, 153);
            this.cellLabel.Name = "cellLabel";
            this.cellLabel.Size = new System.Drawing.Size(67, 20);
            this.cellLabel.TabIndex = 1;
            this.cellLabel.Text = "&Cell phone:";
            // 
            // emailLabel
            // 
            this.emailLabel.Location = new System.Drawing.Point(28, 0);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(82, 20);
            this.emailLabel.TabIndex = 0;
            this.emailLabel.Text = "&Email address:";
            // 
            // providerLabel
            // 
            this.providerLabel.Location = new System.Drawing.Point(191, 153);
            this.providerLabel.Name = "providerLabel";
            this.providerLabel.Size = new System.Drawing.Size(50, 21);
            this.providerLabel.TabIndex = 3;
            this.providerLabel.Text = "&Provider:";
            // 
            // infoPanel
            // 
            this.infoPanel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right);
            this.infoPanel.BackColor = System.Drawing.Color.White;
            this.infoPanel.Controls.Add(this.cellImage);
            this.infoPanel.Controls.Add(this.fastPanel2);
            this.infoPanel.Controls.Add(this.editProvider);
            this.infoPanel.Controls.Add(this.cellPhone);
            this.infoPanel.Controls.Add(this.cellProvider);
            this.infoPanel.Controls.Add(this.cellLabel);
            this.infoPanel.Controls.Add(this.providerLabel);
            this.infoPanel.Controls.Add(this.userImage);
            this.infoPanel.Location = new System.Drawing.Point(0, 32);
            this.infoPanel.Name = "infoPanel";
            this.infoPanel.Size = new System.Drawing.Size(564, 182);
            this.infoPanel.TabIndex = 1;
            // 
            // cellImage
            // 
            this.cellImage.Image = null;
            this.cellImage.ImageSize = new System.Drawing.Size(0, 0);
            this.cellImage.Location = new System.Drawing.Point(8, 153);
            this.cellImage.Name = "cellImage";
            this.cellImage.Size = new System.Drawing.Size(16, 21);
            this.cellImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // fastPanel2
            // 
            this.fastPanel2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right));
            this.fastPanel2.Controls.Add(this.email);
            this.fastPanel2.Controls.Add(this.emailLabel);
            this.fastPanel2.Controls.Add(this.plainText);
            this.fastPanel2.Controls.Add(this.attachImages);
            this.fastPanel2.Controls.Add(this.attachVideo);
            this.fastPanel2.Controls.Add(this.fastPanel1);
            this.fastPanel2.Controls.Add(this.attachmentLimit);
            this.fastPanel2.Controls.Add(this.emailImage);
            this.help.SetHelpUrl(this.fastPanel2, "#contactemail");
            this.fastPanel2.Location = new System.Drawing.Point(0, 8);
            this.fastPanel2.Name = "fastPanel2";
            this.fastPanel2.Size = new System.Drawing.Size(396, 133);
            this.fastPanel2.TabIndex = 0;
            // 
            // plainText
            // 
            this.plainText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.tips.SetHint(this.plainText, "Send a plain-text email to this contact (with no attachments) for each event");
            this.plainText.Location = new System.Drawing.Point(26, 28);
            this.plainText.Name = "plainText";
            this.plainText.Size = new System.Drawing.Size(176, 17);
            this.plainText.TabIndex = 2;
            this.plainText.Text = "Send notification text only";
            this.plainText.CheckedChanged += new System.EventHandler(this.fieldChanged);
            // 
            // attachImages
            // 
            this.attachImages.Checked = true;
            this.attachImages.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.tips.SetHint(this.attachImages, "Send email to this contact with an attached still image for each event");
            this.attachImages.Location = new System.Drawing.Point(26, 50);
            this.attachImages.Name = "attachImages";
            this.attachImages.Size = new System.Drawing.Size(176, 17);
            this.attachImages.TabIndex = 3;
            this.attachImages.TabStop = true;
            this.attachImages.Text = "Attach still image to email";
            this.attachImages.CheckedChanged += new System.EventHandler(this.fieldChanged);
            // 
            // attachVideo
            // 
            this.attachVideo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.tips.SetHint(this.attachVideo, "Send email to this contact with the event video attached for each event");
            this.attachVideo.Location = new System.Drawing.Point(26, 72);
            this.attachVideo.Name = "attachVideo";
            this.attachVideo.Size = new System.Drawing.Size(176, 17);
            this.attachVideo.TabIndex = 4;
            this.attachVideo.Text = "Attach event video to email";
            this.attachVideo.CheckedChanged += new System.EventHandler(this.fieldChanged);
            // 
            // fastPanel1
            // 
            this.fastPanel1.Controls.Add(this.attachmentLimitText);
            this.fastPanel1.Controls.Add(this.attachmentLimitLabel);
            this.fastPanel1.Location = new System.Drawing.Point(26, 96);
            this.fastPanel1.Name = "fastPanel1";
            this.fastPanel1.Size = new System.Drawing.Size(200, 20);
            this.fastPanel1.TabIndex = 5;
            // 
            // attachmentLimitText
            // 
            this.attachmentLimitText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.attachmentLimitText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.attachmentLimitText.Location = new System.Drawing.Point(84, 0);
            this.attachmentLimitText.Name = "attachmentLimitText";
            this.attachmentLimitText.Size = new System.Drawing.Size(116, 20);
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
            // attachmentLimit
            // 
            this.attachmentLimit.GelBackColor = System.Drawing.Color.White;
            this.attachmentLimit.GelColor = System.Drawing.Color.CornflowerBlue;
            this.attachmentLimit.Location = new System.Drawing.Point(25, 116);
            this.attachmentLimit.Maximum = 3;
            this.attachmentLimit.Minimum = 0;
            this.attachmentLimit.Name = "attachmentLimit";
            this.attachmentLimit.SecondaryColor = System.Drawing.Color.Empty;
            this.attachmentLimit.SecondaryValue = 0;
            this.attachmentLimit.Size = new System.Drawing.Size(200, 17);
            this.attachmentLimit.TabIndex = 6;
            this.attachmentLimit.Value = 3;
            this.attachmentLimit.ValueChanged += new System.EventHandler(this.attachmentLimit_ValueChanged);
            // 
            // emailImage
            // 
            this.emailImage.Image = null;
            this.emailImage.ImageSize = new System.Drawing.Size(0, 0);
            this.emailImage.Location = new System.Drawing.Point(8, 0);
            this.emailImage.Name = "emailImage";
            this.emailImage.Size = new System.Drawing.Size(16, 21);
            this.emailImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // editProvider
            // 
            this.editProvider.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.tips.SetHint(this.editProvider, "Click to edit this cell provider information");
            this.editProvider.Location = new System.Drawing.Point(401, 152);
            this.editProvider.Name = "editProvider";
            this.editProvider.Size = new System.Drawing.Size(32, 23);
            this.editProvider.TabIndex = 5;
            this.editProvider.Text = "Edit";
            this.editProvider.Click += new System.EventHandler(this.editProvider_Click);
            // 
            // userImage
            // 
            this.userImage.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.userImage.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this.userImage, "#contactimage");
            this.userImage.Location = new System.Drawing.Point(408, 8);
            this.userImage.Name = "userImage";
            this.userImage.Size = new System.Drawing.Size(148, 112);
            this.userImage.TabIndex = 6;
            this.userImage.ImageRemoved += new Selrefen.Controls.ImageItemEventHandler(this.userImage_ImageRemoved);
            this.userImage.SelectedChanged += new System.EventHandler(this.userImage_SelectedChanged);
            this.userImage.ImageAdded += new Selrefen.Controls.ImageItemEventHandler(this.userImage_ImageAdded);
            // 
            // noUserLabel
            // 
            this.noUserLabel.BackColor = System.Drawing.Color.White;
            this.noUserLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.noUserLabel.Font = new System.Drawing.Font("Verdana", 9.75F);
            this.noUserLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.noUserLabel.Location = new System.Drawing.Point(0, 0);
            this.noUserLabel.Name = "noUserLabel";
            this.noUserLabel.Size = new System.Drawing.Size(564, 214);
            this.noUserLabel.TabIndex = 30;
            this.noUserLabel.Text = "No user selected.";
            this.noUserLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // noUserPanel
            // 
            this.noUserPanel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right);
            this.noUserPanel.Angle = 60;
            this.noUserPanel.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
            this.noUserPanel.Controls.Add(this.noUserLabel);
            this.noUserPanel.FirstColor = System.Drawing.Color.CornflowerBlue;
            this.noUserPanel.Location = new System.Drawing.Point(0, 0);
            this.noUserPanel.Name = "noUserPanel";
            this.noUserPanel.SecondColor = System.Drawing.Color.AliceBlue;
            this.noUserPanel.Size = new System.Drawing.Size(564, 214);
            this.noUserPanel.TabIndex = 2;
            // 
            // openUserImage
            // 
            this.openUserImage.Filter = "Image Files|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico;*.emf;*.wmf";
            this.openUserImage.Title = "Select User Image";
            // 
            // header
            // 
            this.header.Angle = 60;
            this.header.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
            this.header.Borders = Selrefen.Controls.BorderSide.Bottom;
            this.header.Controls.Add(this.setPassword);
            this.header.Controls.Add(this.invite);
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.FirstColor = System.Drawing.Color.White;
            this.header.Location = new System.Drawing.Point(0, 0);
            this.header.Name = "header";
            this.header.SecondColor = System.Drawing.Color.CornflowerBlue;
            this.header.Size = new System.Drawing.Size(564, 32);
            this.header.TabIndex = 0;
            this.header.Text = "Nobody";
            // 
            // ContactProperties
            // 
            this.Controls.Add(this.header);
            this.Controls.Add(this.infoPanel);
            this.Controls.Add(this.noUserPanel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.help.SetHelpUrl(this, "contactprofile.html");
            this.Name = "ContactProperties";
            this.Size = new System.Drawing.Size(564, 214);
            this.infoPanel.ResumeLayout(false);
            this.fastPanel2.ResumeLayout(false);
            this.fastPanel1.ResumeLayout(false);
            this.noUserPanel.ResumeLayout(false);
            this.header.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Height Handling
        /// <summary>
        /// Scales the pinned height by the same vertical factor as the layout, so DPI or font
        /// scaling still changes the height; for example 214 * 1.5 gives 321.
        /// </summary>
        protected override void ScaleCore(float dx, float dy)
        {
            _Height = (int)Math.Round(_Height * dy);
            base.ScaleCore (dx, dy);
        }

        /// <summary>
        /// While pinning is on, the caller's height is ignored and only position and width pass
        /// through, so anchoring or docking cannot stretch the control vertically.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            base.SetBoundsCore (x, y, width, _SetHeight ? _Height : height, specified);
        }
        #endregion

        #region Account Properties
        private int _Height;
        private bool _SetHeight;
        /// <summary>
        /// True only while the Account setter fills controls; Save, userImage_SelectedChanged and
        /// attachmentLimit_ValueChanged check it to skip writing those programmatic changes back.
        /// </summary>
        private bool _Updating;
        
        private UserAccount _Account;
        /// <summary>
        /// Hidden from the designer so no account is serialized into a form; setting it fills the
        /// controls, and null switches to the no-user overlay.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public UserAccount Account
        {
            get { return _Account; }
            set
            {
                // The flag is cleared in finally, so an exception while filling cannot leave later
                // edits permanently ignored.
                _Updating = true;
                try
                {
                    _Account = value;
                    if (_Account == null)
                    {
                        noUserPanel.BringToFront();
                        noUserPanel.Visible = true;
                        infoPanel.Enabled = false;
                        header.Enabled = false;
                    }
                    else
                    {
                        // Guest is identified by reference to the shared UserAccount.Guest
                        // instance.
                        bool guest = (_Account == UserAccount.Guest);

                        infoPanel.Enabled = true;
                        header.Enabled = true;
                        noUserPanel.Visible = false;
                        noUserPanel.SendToBack();

                        header.Text = _Account.Name;

                        plainText.Checked = (_Account.Attachment == EmailAttachment.None);
                        attachImages.Checked = (_Account.Attachment == EmailAttachment.Image);
                        attachVideo.Checked = (_Account.Attachment == EmailAttachment.Video);

                        // A stored limit of 0 means unlimited, which maps to slider position 3,
                        // labelled "Unlimited".
                        if (_Account.AttachmentLimit == 0)
                        {
                            attachmentLimit.Value = attachmentLimit.Maximum;
                        }
                        else
                        {
                            // Pick closest larger attachment size limit
                            for (int x = 0; x < AttachmentLimitValues.Length; x++)
                            {
                                // Picks the first size at least as large as the stored limit; for
                                // example 3000000 bytes is above 1048576 but within 5242880, so
                                // position 1 ("5 MB"). Anything over 10485760 reaches the 0 entry,
                                // position 3. The slider's handler sees _Updating, so the stored
                                // value is not rounded.
                                if (AttachmentLimitValues[x] == 0 || _Account.AttachmentLimit <= AttachmentLimitValues[x])
                                {
                                    attachmentLimit.Value = x;
                                    break;
                                }
                            }
                        }

                        cellPhone.Text = _Account.CellPhone;

                        // IndexOf gives -1 when the provider is not in the list, which leaves
                        // nothing selected. The SelectedIndexChanged handler that this raises
                        // reaches Save, which returns early during the fill.
                        if (_Account.Provider == null)
                            cellProvider.SelectedIndex = -1;
                        else
                            cellProvider.SelectedIndex = cellProvider.Items.IndexOf(_Account.Provider);

                        editProvider.Enabled = (cellProvider.SelectedIndex >= 0);

                        email.Text = _Account.EmailAddress;

                        // The picture is reset to the unknown image first, so guests always show
                        // it and a non-guest keeps it unless its own file is selected.
                        userImage.Select("UnknownUser");

                        if (!guest) 
                            userImage.Select(_Account.UserImageFileName);

                        // For guests every editing control is disabled; the header buttons stay
                        // enabled.
                        emailLabel.Enabled = !guest;
                        cellLabel.Enabled = !guest;
                        providerLabel.Enabled = !guest;

                        plainText.Enabled = !guest;
                        attachImages.Enabled = !guest;
                        attachVideo.Enabled = !guest;
                        attachmentLimitLabel.Enabled = !guest;
                        attachmentLimitText.Enabled = !guest;
                        attachmentLimit.Enabled = !guest;

                        cellPhone.Enabled = !guest;
                        email.Enabled = !guest;
                        userImage.Enabled = !guest;
                        cellProvider.Enabled = !guest;
                    }
                }
                finally
                {
                    _Updating = false;
                }
            }
        }

        /// <summary>
        /// Copies the attachment choice, phone, provider and email back into the account. It does
        /// nothing with no account, during a fill, in the designer or for the guest. The attachment
        /// limit and the image are written by their own handlers, not here.
        /// </summary>
        public void Save()
        {
            if (_Account == null || _Updating || DesignMode)
                return;

            if (_Account == UserAccount.Guest)
                return;

            // Video is checked before image, and anything else counts as text only.
            if (attachVideo.Checked)
                _Account.Attachment = EmailAttachment.Video;
            else if (attachImages.Checked)
                _Account.Attachment = EmailAttachment.Image;
            else
                _Account.Attachment = EmailAttachment.None;

            _Account.CellPhone = cellPhone.Text;
            _Account.Provider = (CellProvider)cellProvider.SelectedItem;
            _Account.EmailAddress = email.Text;
        }

        /// <summary>
        /// Resets to the no-user state and reloads providers; _Account itself is not cleared.
        /// </summary>
        public void Populate()
        {
            noUserPanel.Visible = true;
            noUserPanel.BringToFront();
            infoPanel.Enabled = false;
            header.Enabled = false;
            PopulateProviders();
        }
        #endregion

        #region Other Custom Methods
        /// <summary>
        /// Rebuilds the drop-down as the cached providers, sorted by their own comparison, followed
        /// by the "Other..." entry, which cellProvider_SelectedIndexChanged expects to be last.
        /// </summary>
        private void PopulateProviders()
        {
            // Populate list of cell providers
            cellProvider.Items.Clear();
            ArrayList allProviders = ObjectCache.FindAll(typeof(CellProvider));
            allProviders.Sort();

            foreach (CellProvider provider in allProviders)
                cellProvider.Items.Add(provider);

            cellProvider.Items.Add("Other...");
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Picking the last entry ("Other...") creates a provider instead of selecting one. Each
        /// SelectedIndex assignment below re-enters this handler with a different index, which then
        /// takes the save branch.
        /// </summary>
        private void cellProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cellProvider.SelectedIndex == cellProvider.Items.Count - 1)
            {
                // Show cell provider dialog for new cell provider creation...
                CellProvider provider = null;

                // On success, the dialog returns the new provider through the ref argument. The
                // list is reloaded so that the new provider appears in it and can be selected; on
                // cancel the selection is cleared.
                if (CellProviderDialog.ShowDialog(ref provider))
                {
                    // New cell provider, update provider list and select new item...
                    PopulateProviders();
                    cellProvider.SelectedIndex = cellProvider.Items.IndexOf(provider);
                    fieldChanged(null, null);
                }
                else
                    cellProvider.SelectedIndex = -1;
            }
            else
            {
                fieldChanged(null, null);
            }

            editProvider.Enabled = (cellProvider.SelectedIndex >= 0);
        }

        /// <summary>
        /// Listeners are notified only when the dialog was confirmed.
        /// </summary>
        private void setPassword_Click(object sender, EventArgs e)
        {
            if (SetUserAccountPassword(this, _Account) && UserPasswordChanged != null)
                UserPasswordChanged(this, EventArgs.Empty);
        }

        public event EventHandler UserPasswordChanged;

        /// <summary>
        /// Prompts for a new password, rejecting blanks through OnPasswordChange. On cancel it
        /// returns false and the account keeps its old password; forAccount must be non-null,
        /// because its Name is read first.
        /// </summary>
        public static bool SetUserAccountPassword(IWin32Window owner, UserAccount forAccount)
        {
            string password = "";

            if (!InputForm.ShowDialog(string.Format("Set {0}'s Password", forAccount.Name), "Enter new password:", true, ref password, new TextChangingEventHandler(OnPasswordChange)))
                return false;

            forAccount.Password = password;
            return true;
        }

        /// <summary>
        /// Prompts only when the account has no password; it returns true if one exists or was just
        /// set.
        /// </summary>
        public static bool EnsurePassword(IWin32Window owner, UserAccount forAccount)
        {
            if (forAccount.IsPasswordSet)
                return true;

            return SetUserAccountPassword(owner, forAccount);
        }

        /// <summary>
        /// Validator for the password prompt: empty text, as judged by Utils.IsEmpty, is refused
        /// and shown with a hint.
        /// </summary>
        private static void OnPasswordChange(object sender, TextChangingEventArgs e)
        {
            e.Cancel = Utils.IsEmpty(e.Text);

            if (e.Cancel)
                e.HintMessage = "For security reasons, blank passwords are not allowed.";
        }

        /// <summary>
        /// Opens the file dialog on the account's current image if that file exists; otherwise it
        /// starts in My Pictures, but only the first time. On OK the chosen path is stored directly
        /// on the account.
        /// </summary>
        private void userImage_Click(object sender, EventArgs e)
        {
            string currentFile = _Account.UserImageFileName;

            if (System.IO.File.Exists(currentFile))
                openUserImage.FileName = currentFile;
            else
            {
                if (openUserImage.InitialDirectory == null || openUserImage.InitialDirectory == "")
                    openUserImage.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            if (openUserImage.ShowDialog(this) == DialogResult.OK)
                _Account.UserImageFileName = openUserImage.FileName;
        }

        /// <summary>
        /// Shared change handler for the text boxes, radio buttons and provider list; Save's guards
        /// make it a no-op while Account is filling.
        /// </summary>
        private void fieldChanged(object sender, EventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Stores the selected item's file name, except while filling or with no account.
        /// </summary>
        private void userImage_SelectedChanged(object sender, EventArgs e)
        {
            if (_Updating || _Account == null)
                return;

            _Account.UserImageFileName = userImage.Selected.FileName;
        }

        /// <summary>
        /// Keeps the preferences image list in step with the selector, so the constructor reloads
        /// added images next time.
        /// </summary>
        private void userImage_ImageAdded(object sender, ImageItemEventArgs e)
        {
            Startup.StartupMain.Preferences.UserImages.Add(e.Item.FileName);
        }

        private void userImage_ImageRemoved(object sender, ImageItemEventArgs e)
        {
            Startup.StartupMain.Preferences.UserImages.Remove(e.Item.FileName);
        }

        /// <summary>
        /// Opens the provider dialog on the selected provider; nothing happens when none is
        /// selected.
        /// </summary>
        private void editProvider_Click(object sender, EventArgs e)
        {
            CellProvider current = (CellProvider)cellProvider.SelectedItem;

            if (current == null)
                return;

            CellProviderDialog.ShowDialog(ref current);
        }

        /// <summary>
        /// The password state is captured before EnsurePassword, so UserPasswordChanged fires only
        /// when a password was newly created here. No invite is sent if the prompt is cancelled.
        /// </summary>
        private void invite_Click(object sender, EventArgs e)
        {
            bool passwordSet = _Account.IsPasswordSet;
            if (!EnsurePassword(this, _Account))
                return;
            if (!passwordSet && UserPasswordChanged != null)
                UserPasswordChanged(this, EventArgs.Empty);
            Startup.StartupMain.NotifyManager.SendInviteEmail(_Account);
        }

        /// <summary>
        /// Labels and byte values are parallel arrays indexed by slider position 0..3: 1048576 =
        /// 1024 * 1024 (1 MB), 5242880 = 5 MB, 10485760 = 10 MB, and 0 for unlimited.
        /// </summary>
        private static string[] AttachmentLimits = new string[] { "1 MB", "5 MB", "10 MB", "Unlimited" };
        private static int[] AttachmentLimitValues = new int[] {1048576, 5242880, 10485760, 0 };

        /// <summary>
        /// The label always follows the slider, but the account is written only outside a fill and
        /// never for the guest.
        /// </summary>
        private void attachmentLimit_ValueChanged(object sender, EventArgs e)
        {
            attachmentLimitText.Text = AttachmentLimits[attachmentLimit.Value];

            if (_Updating || _Account == null || _Account == UserAccount.Guest)
                return;

            // Positions past the arrays count as unlimited; with Maximum at 3 the slider stays
            // within them.
            if (attachmentLimit.Value >= AttachmentLimits.Length)
                _Account.AttachmentLimit = 0;
            else
                _Account.AttachmentLimit = AttachmentLimitValues[attachmentLimit.Value];
        }
        #endregion

        #region ColorSettings IApplyColorSettings Members
        /// <summary>
        /// Ignores the settings argument and copies the parent's background to this control and to
        /// the start of the overlay gradient; nothing changes without a parent.
        /// </summary>
        public void ApplyColorSettings(ColorSettings settings)
        {
            if (Parent != null)
            {
                noUserPanel.FirstColor = Parent.BackColor;
                BackColor = Parent.BackColor;
            }
        }
        #endregion
    }
}
