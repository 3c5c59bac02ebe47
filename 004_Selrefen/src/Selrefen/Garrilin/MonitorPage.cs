/*
 * Implements the monitor tab page: a list of recorded camera events filtered by a date range,
 * category tags and a trash toggle, with a movie player for the focused event, a live preview of
 * the active camera, notes, categories, delete/restore and email sending. RefreshEvents rebuilds
 * the whole list from CameraEvent.FindEvents and refills _ItemForEvent, while
 * CameraEventNotification and CameraMotionNotification patch single rows as events start, finish
 * or are deleted. Selection changes funnel into RefreshPreview, which _Updating keeps from
 * re-entering during bulk list changes. Showing subscribes to the camera manager and the parent
 * form's key events, and Hiding undoes each of those subscriptions, so the two must stay paired.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;

using Selrefen.Common;
using Selrefen.Images;
using Selrefen.Interop;
using Selrefen.Controls;
using Selrefen.Notifications;
using Selrefen.ObjectData;
using Selrefen.Objects;
using static Selrefen.Garrilin.Startup;
using EmailAttachment = Selrefen.Notifications.EmailAttachmentType;

using Win32;

namespace Selrefen.Garrilin {
	/// <summary>
	/// Tab page hosting the event inbox. It has two category modes: Search (filterEvents pushed),
	/// where category buttons filter the list, and Assign (assignCategories pushed), where they tag
	/// the selected events.
	/// </summary>
	[Author(Authors.Brisanix)]
	[CreationDate("11/5/2004")]
	public class MonitorPage : GelTab {
		/// <summary>
		/// 5242880 bytes is 5 × 1024 × 1024, the 5MB limit that sendTo_Click checks against the
		/// running total of the selected events' VideoSize.
		/// </summary>
		public const int MaximumAttachmentSize = 5242880;

		/// <summary>
		/// Empty tag collection handed to FindEvents in place of the category buttons' selection
		/// whenever Search mode is off.
		/// </summary>
		private static ICollection NoFilter = new EventTag[0];
		private PerformanceTimer _Timer = new PerformanceTimer();

		private Form _ParentFrm;
		/// <summary>
		/// Event that was on display when the page was hidden; Showing puts it back into the movie
		/// control.
		/// </summary>
		private CameraEvent _LastSelected;
		private FastLabel lblUnread;
		private FastLabel lblEventStatus;
		private Panel panel5;
		private Panel panel2;
		private GelButton assignCategories;
		private GelButton filterEvents;
		private GelButton newCategory;
		/// <summary>
		/// Maps each CameraEvent to its row in eventList. RefreshEvents replaces it, and
		/// notifications, SelectEvent and sendTo_Click use it to find an event's row.
		/// </summary>
		private Hashtable _ItemForEvent = new Hashtable();
		private GelButton autoPlay;
		private LinkLabel lblClipLocation;
		private FastLabel label6;
		private FastLabel lblClipSize;
		private FastLabel label4;
		private FastLabel lblFrameSize;
		private FastLabel label1;
		private ListViewColumn cameraColumn;
		private ListViewColumn activityStartColumn;
		private ListViewColumn activityElapsedColumn;
		private CustomListView eventList;
		private GelButton deleteEvents;
		private FastImageBox preview;
		private System.Windows.Forms.Timer viewEventTimer;
		private ImageList eventTags;
		private Panel currentCategories;
		private CommentList commentList1;
		private System.Windows.Forms.Panel fastPanel2;
		private System.Windows.Forms.Panel rightHandPanel;
		private Selrefen.Controls.GelBorderPanel previewPanel;
		private Selrefen.Garrilin.CategoryButtonList categories;
		/// <summary>
		/// Re-entrancy guard: while true, RefreshPreview returns at once, so bulk rebuilds and
		/// programmatic selection changes don't reload the preview once per item.
		/// </summary>
		private bool _Updating;
		/// <summary>
		/// Cleared during RefreshEvents so that selections restored by the rebuild don't switch the
		/// page into Assign mode through eventList_ItemSelectedChanged.
		/// </summary>
		private bool _ShouldSelectAssign = true;
		private Selrefen.Garrilin.DateRangeSelector dateSelector;
		private Selrefen.Controls.GelButton selectAll;
		private Selrefen.Controls.GelButton sendTo;
		private Selrefen.Garrilin.CameraSelector cameraSelector1;
		/// <summary>
		/// Row icon for events tagged EventTag.Special.
		/// </summary>
		private Bitmap _Special;
		/// <summary>
		/// Row icon for recycled events, scaled to 16x16. This page creates it, and Dispose
		/// releases it.
		/// </summary>
		private Bitmap _Recycled;
		private Selrefen.Controls.HintManager hints;
		private System.Drawing.Font _BoldFont = new Font("Tahoma", 8.25f, FontStyle.Bold);
		private Selrefen.Controls.StickyNote newComment;
		private ContextMenu eventMenu;
		private MenuItem miSelectAll;
		private MenuItem miSendTo;
		private MenuItem miDelete;
		/// <summary>
		/// Records whether the last mouse press on the preview was the left button, because the
		/// Click event carries no button information.
		/// </summary>
		private bool _PreviewLeftMouse;
		private Panel attachPanel;
		private GelButton attachNote;
		private MovieControl movieControl;
		private ListViewColumn categoryColumn;
		private MenuItem miAssignCategories;
		private MenuItem menuItem2;
		/// <summary>
		/// 16x16 category icons keyed by tag image file name, used when painting the Categories
		/// column.
		/// </summary>
		private ImageCache _SmallCategories;
		/// <summary>
		/// Rebuilt on each popup of the context menu; maps each generated menu item to the category
		/// button it stands for.
		/// </summary>
		private Hashtable _MenuItemsToTags;
		private CategoryImageView categoryImageView1;
		private HelpManager help;
		private GelButton trash;
		private MenuItem miRestore;
		private Panel panel4;
		private GradientHeader eventInboxHeader;
		private GradientHeader eventViewHeader;
		private GelButton viewDetails;
		private Panel eventViewPanel;
		private Panel eventDetailsPanel;
		private Panel lowerEventPanel;
		private Panel mcategories;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Tags and events are loaded only outside the designer. The preview shows the NoCamera
		/// image until Showing registers it with the camera manager.
		/// </summary>
		public MonitorPage() {
			InitializeComponent();
			if (!DesignMode)
				PopulateTagButtons();
			if (!DesignMode)
				RefreshEvents();

			_Special = ImageManager.LoadImage("star16");
			_Recycled = new Bitmap(ImageManager.LoadImage("Trash-32"), new Size(16, 16));

			attachNote.Enabled = false;
			preview.Image = StartupMain.CameraManager.NoCamera;
			// Kept for the page's whole lifetime and removed in Dispose, unlike the subscriptions
			// made in Showing.
			StartupMain.CameraManager.CameraConnection += new CameraEventHandler(OnCameraConnection);

			sendTo.Image = (Image)ImageManager.LoadImage("Env16");
			deleteEvents.Image = _Recycled;
			Image = ImageManager.LoadImage("Garrilin-48");
			_SmallCategories = new ImageCache(new Size(16, 16));
			// Tags whose image file is not in the cache fall back to the page's own image.
			_SmallCategories.NotFound = (Bitmap)Image;
		}

		/// <summary>
		/// Detaches the camera connection handler and the preview box so the shared camera manager
		/// stops referring to this page. Removing a new delegate works because delegates with the
		/// same target and method compare equal.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				_Recycled.Dispose();
				StartupMain.CameraManager.CameraConnection -= new CameraEventHandler(OnCameraConnection);
				StartupMain.CameraManager.RemovePreviewBox(preview);
				if (_SmallCategories != null) {
					_SmallCategories.Dispose();
					_SmallCategories = null;
				}
				if (_BoldFont != null) {
					_BoldFont.Dispose();
					_BoldFont = null;
				}
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and wires every handler. Search starts pushed, Restore is hidden until
		/// trash view is on, and viewEventTimer fires after 2000 ms. The details panel and the
		/// video panel both fill lowerEventPanel, and viewDetails_Click brings one of them to the
		/// front.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.sendTo = new Selrefen.Controls.GelButton();
			this.selectAll = new Selrefen.Controls.GelButton();
			this.lblUnread = new Selrefen.Controls.FastLabel();
			this.lblEventStatus = new Selrefen.Controls.FastLabel();
			this.deleteEvents = new Selrefen.Controls.GelButton();
			this.autoPlay = new Selrefen.Controls.GelButton();
			this.panel5 = new System.Windows.Forms.Panel();
			this.mcategories = new System.Windows.Forms.Panel();
			this.categories = new Selrefen.Garrilin.CategoryButtonList();
			this.panel2 = new System.Windows.Forms.Panel();
			this.assignCategories = new Selrefen.Controls.GelButton();
			this.filterEvents = new Selrefen.Controls.GelButton();
			this.newCategory = new Selrefen.Controls.GelButton();
			this.trash = new Selrefen.Controls.GelButton();
			this.rightHandPanel = new System.Windows.Forms.Panel();
			this.attachPanel = new System.Windows.Forms.Panel();
			this.attachNote = new Selrefen.Controls.GelButton();
			this.newComment = new Selrefen.Controls.StickyNote();
			this.fastPanel2 = new System.Windows.Forms.Panel();
			this.dateSelector = new Selrefen.Garrilin.DateRangeSelector();
			this.previewPanel = new Selrefen.Controls.GelBorderPanel();
			this.preview = new Selrefen.Controls.FastImageBox();
			this.cameraSelector1 = new Selrefen.Garrilin.CameraSelector();
			this.commentList1 = new Selrefen.Garrilin.CommentList();
			this.currentCategories = new System.Windows.Forms.Panel();
			this.categoryImageView1 = new Selrefen.Garrilin.CategoryImageView();
			this.movieControl = new Selrefen.Garrilin.MovieControl();
			this.lblClipLocation = new System.Windows.Forms.LinkLabel();
			this.label6 = new Selrefen.Controls.FastLabel();
			this.lblClipSize = new Selrefen.Controls.FastLabel();
			this.label4 = new Selrefen.Controls.FastLabel();
			this.lblFrameSize = new Selrefen.Controls.FastLabel();
			this.label1 = new Selrefen.Controls.FastLabel();
			this.eventList = new Selrefen.Controls.CustomListView();
			this.cameraColumn = new Selrefen.Controls.ListViewColumn();
			this.activityStartColumn = new Selrefen.Controls.ListViewColumn();
			this.activityElapsedColumn = new Selrefen.Controls.ListViewColumn();
			this.categoryColumn = new Selrefen.Controls.ListViewColumn();
			this.eventMenu = new System.Windows.Forms.ContextMenu();
			this.miSelectAll = new System.Windows.Forms.MenuItem();
			this.miAssignCategories = new System.Windows.Forms.MenuItem();
			this.miSendTo = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.miRestore = new System.Windows.Forms.MenuItem();
			this.eventTags = new System.Windows.Forms.ImageList(this.components);
			this.viewEventTimer = new System.Windows.Forms.Timer(this.components);
			this.hints = new Selrefen.Controls.HintManager(this.components);
			this.viewDetails = new Selrefen.Controls.GelButton();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.panel4 = new System.Windows.Forms.Panel();
			this.eventViewPanel = new System.Windows.Forms.Panel();
			this.lowerEventPanel = new System.Windows.Forms.Panel();
			this.eventDetailsPanel = new System.Windows.Forms.Panel();
			this.eventInboxHeader = new Selrefen.Controls.GradientHeader();
			this.eventViewHeader = new Selrefen.Controls.GradientHeader();
			this.panel5.SuspendLayout();
			this.mcategories.SuspendLayout();
			this.panel2.SuspendLayout();
			this.rightHandPanel.SuspendLayout();
			this.attachPanel.SuspendLayout();
			this.previewPanel.SuspendLayout();
			this.currentCategories.SuspendLayout();
			this.panel4.SuspendLayout();
			this.eventViewPanel.SuspendLayout();
			this.lowerEventPanel.SuspendLayout();
			this.eventDetailsPanel.SuspendLayout();
			this.eventInboxHeader.SuspendLayout();
			this.eventViewHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// sendTo
			// 
			this.sendTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.help.SetHelpUrl(this.sendTo, "#emailevent");
			this.hints.SetHint(this.sendTo, "Click to send the selected events via email to a friend");
			this.sendTo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.sendTo.Location = new System.Drawing.Point(271, 5);
			this.sendTo.Margin = 4;
			this.sendTo.Name = "sendTo";
			this.sendTo.Size = new System.Drawing.Size(76, 23);
			this.sendTo.TabIndex = 2;
			this.sendTo.Text = "Send To";
			this.sendTo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.sendTo.Click += new System.EventHandler(this.sendTo_Click);
			// 
			// selectAll
			// 
			this.selectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.help.SetHelpUrl(this.selectAll, "#selectall");
			this.hints.SetHint(this.selectAll, "Click to select all the events in the list");
			this.selectAll.Location = new System.Drawing.Point(203, 5);
			this.selectAll.Name = "selectAll";
			this.selectAll.Size = new System.Drawing.Size(65, 23);
			this.selectAll.TabIndex = 1;
			this.selectAll.Text = "Select All";
			this.selectAll.Click += new System.EventHandler(this.selectAll_Click);
			// 
			// lblUnread
			// 
			this.lblUnread.AutoSize = true;
			this.lblUnread.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblUnread.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblUnread.Location = new System.Drawing.Point(96, 0);
			this.lblUnread.Name = "lblUnread";
			this.lblUnread.Size = new System.Drawing.Size(0, 21);
			this.lblUnread.TabIndex = 1;
			this.lblUnread.UseMnemonic = false;
			// 
			// lblEventStatus
			// 
			this.lblEventStatus.AutoSize = true;
			this.lblEventStatus.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblEventStatus.Location = new System.Drawing.Point(8, 0);
			this.lblEventStatus.Name = "lblEventStatus";
			this.lblEventStatus.Size = new System.Drawing.Size(88, 21);
			this.lblEventStatus.TabIndex = 0;
			this.lblEventStatus.Text = "All events viewed.";
			this.lblEventStatus.UseMnemonic = false;
			// 
			// deleteEvents
			// 
			this.deleteEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.deleteEvents.BackColor = System.Drawing.SystemColors.Control;
			this.help.SetHelpUrl(this.deleteEvents, "#deleteevent");
			this.hints.SetHint(this.deleteEvents, "Click to delete the selected events");
			this.deleteEvents.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.deleteEvents.ImageIndex = 0;
			this.deleteEvents.Location = new System.Drawing.Point(350, 5);
			this.deleteEvents.Margin = 4;
			this.deleteEvents.Name = "deleteEvents";
			this.deleteEvents.Size = new System.Drawing.Size(71, 23);
			this.deleteEvents.TabIndex = 3;
			this.deleteEvents.Text = "Delete";
			this.deleteEvents.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.deleteEvents.Click += new System.EventHandler(this.deleteEvents_Click);
			// 
			// autoPlay
			// 
			this.autoPlay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.autoPlay.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.autoPlay, "#autoplay");
			this.hints.SetHint(this.autoPlay, "Click to play each event, in sequence");
			this.autoPlay.Location = new System.Drawing.Point(135, 5);
			this.autoPlay.Name = "autoPlay";
			this.autoPlay.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.autoPlay.Size = new System.Drawing.Size(65, 23);
			this.autoPlay.TabIndex = 0;
			this.autoPlay.Text = "AutoPlay";
			this.autoPlay.ToggleButton = true;
			this.autoPlay.Click += new System.EventHandler(this.autoPlay_Click);
			// 
			// panel5
			// 
			this.panel5.Controls.Add(this.mcategories);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Left;
			this.help.SetHelpUrl(this.panel5, "mcategory.html");
			this.panel5.Location = new System.Drawing.Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(132, 606);
			this.panel5.TabIndex = 5;
			// 
			// mcategories
			// 
			this.mcategories.Controls.Add(this.categories);
			this.mcategories.Controls.Add(this.panel2);
			this.mcategories.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mcategories.DockPadding.Right = 4;
			this.help.SetHelpUrl(this.mcategories, "mcategory.html");
			this.mcategories.Location = new System.Drawing.Point(0, 0);
			this.mcategories.Name = "mcategories";
			this.mcategories.Size = new System.Drawing.Size(132, 606);
			this.mcategories.TabIndex = 0;
			// 
			// categories
			// 
			this.categories.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
			this.categories.Dock = System.Windows.Forms.DockStyle.Fill;
			this.help.SetHelpUrl(this.categories, "#categoryassign");
			this.categories.Location = new System.Drawing.Point(0, 69);
			this.categories.Name = "categories";
			this.categories.Size = new System.Drawing.Size(128, 537);
			this.categories.TabIndex = 1;
			this.categories.UseBackColor = true;
			this.categories.SelectedCategoriesChanged += new System.EventHandler(this.categoryClick);
			this.categories.CategoriesChanged += new System.EventHandler(this.categories_CategoriesChanged);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.assignCategories);
			this.panel2.Controls.Add(this.filterEvents);
			this.panel2.Controls.Add(this.newCategory);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(128, 69);
			this.panel2.TabIndex = 0;
			// 
			// assignCategories
			// 
			this.assignCategories.BackColor = System.Drawing.SystemColors.Control;
			this.assignCategories.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.assignCategories, "#categoryassign");
			this.hints.SetHint(this.assignCategories, "Click to assign categories to events");
			this.assignCategories.ImageIndex = 0;
			this.assignCategories.Location = new System.Drawing.Point(64, 31);
			this.assignCategories.Name = "assignCategories";
			this.assignCategories.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.assignCategories.Size = new System.Drawing.Size(64, 34);
			this.assignCategories.TabIndex = 2;
			this.assignCategories.Text = "Assign";
			this.assignCategories.ToggleButton = true;
			this.assignCategories.Click += new System.EventHandler(this.assignCategories_Click);
			// 
			// filterEvents
			// 
			this.filterEvents.BackColor = System.Drawing.SystemColors.Control;
			this.filterEvents.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.filterEvents, "#categorysearch");
			this.hints.SetHint(this.filterEvents, "Click to filter events by category below");
			this.filterEvents.ImageIndex = 0;
			this.filterEvents.Location = new System.Drawing.Point(0, 31);
			this.filterEvents.Name = "filterEvents";
			this.filterEvents.Pushed = true;
			this.filterEvents.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.filterEvents.Size = new System.Drawing.Size(64, 34);
			this.filterEvents.TabIndex = 1;
			this.filterEvents.Text = "Search";
			this.filterEvents.ToggleButton = true;
			this.filterEvents.Click += new System.EventHandler(this.filterEvents_Click);
			// 
			// newCategory
			// 
			this.newCategory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.newCategory.BackColor = System.Drawing.SystemColors.Control;
			this.newCategory.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this.newCategory, "#categorycreate");
			this.hints.SetHint(this.newCategory, "Click to create a new category for your events");
			this.newCategory.ImageIndex = 0;
			this.newCategory.Location = new System.Drawing.Point(0, 4);
			this.newCategory.Name = "newCategory";
			this.newCategory.Size = new System.Drawing.Size(128, 23);
			this.newCategory.TabIndex = 0;
			this.newCategory.Text = "Create Category";
			this.newCategory.Click += new System.EventHandler(this.newCategory_Click);
			// 
			// trash
			// 
			this.trash.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.trash.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.trash, "#viewtrash");
			this.hints.SetHint(this.trash, "Click to view deleted events");
			this.trash.Location = new System.Drawing.Point(424, 5);
			this.trash.Name = "trash";
			this.trash.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.trash.Size = new System.Drawing.Size(79, 23);
			this.trash.TabIndex = 4;
			this.trash.Text = "View Trash";
			this.trash.ToggleButton = true;
			this.trash.Click += new System.EventHandler(this.trash_Click);
			// 
			// rightHandPanel
			// 
			this.rightHandPanel.Controls.Add(this.attachPanel);
			this.rightHandPanel.Controls.Add(this.newComment);
			this.rightHandPanel.Controls.Add(this.fastPanel2);
			this.rightHandPanel.Controls.Add(this.dateSelector);
			this.rightHandPanel.Controls.Add(this.previewPanel);
			this.rightHandPanel.Controls.Add(this.cameraSelector1);
			this.rightHandPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.rightHandPanel.DockPadding.Left = 3;
			this.rightHandPanel.Location = new System.Drawing.Point(635, 0);
			this.rightHandPanel.Name = "rightHandPanel";
			this.rightHandPanel.Size = new System.Drawing.Size(198, 606);
			this.rightHandPanel.TabIndex = 4;
			this.rightHandPanel.Resize += new System.EventHandler(this.rightHandPanel_Resize);
			// 
			// attachPanel
			// 
			this.attachPanel.Controls.Add(this.attachNote);
			this.attachPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.help.SetHelpUrl(this.attachPanel, "mnotes.html");
			this.attachPanel.Location = new System.Drawing.Point(3, 389);
			this.attachPanel.Name = "attachPanel";
			this.attachPanel.Size = new System.Drawing.Size(195, 23);
			this.attachPanel.TabIndex = 2;
			// 
			// attachNote
			// 
			this.help.SetHelpUrl(this.attachNote, "#noteattach");
			this.attachNote.Location = new System.Drawing.Point(0, 0);
			this.attachNote.Name = "attachNote";
			this.attachNote.Size = new System.Drawing.Size(64, 23);
			this.attachNote.TabIndex = 0;
			this.attachNote.Text = "Attach";
			this.attachNote.Click += new System.EventHandler(this.attachNote_Click);
			// 
			// newComment
			// 
			this.newComment.BackColor = System.Drawing.SystemColors.Info;
			this.newComment.Dock = System.Windows.Forms.DockStyle.Top;
			this.newComment.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.newComment.ForeColor = System.Drawing.SystemColors.InfoText;
			this.help.SetHelpUrl(this.newComment, "mnotes.html#notewrite");
			this.hints.SetHint(this.newComment, "Enter a note for the selected events");
			this.newComment.Location = new System.Drawing.Point(3, 329);
			this.newComment.MaxLength = 256;
			this.newComment.Name = "newComment";
			this.newComment.SampleText = "<enter a note here>";
			this.newComment.ShowCloseButton = false;
			this.newComment.Size = new System.Drawing.Size(195, 60);
			this.newComment.TabIndex = 1;
			this.newComment.TextChanged += new System.EventHandler(this.newComment_TextChanged);
			this.newComment.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.stickyNote1_KeyPress);
			this.newComment.KeyUp += new System.Windows.Forms.KeyEventHandler(this.stickyNote1_KeyUp);
			this.newComment.KeyDown += new System.Windows.Forms.KeyEventHandler(this.stickyNote1_KeyDown);
			// 
			// fastPanel2
			// 
			this.fastPanel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.fastPanel2.Location = new System.Drawing.Point(3, 325);
			this.fastPanel2.Name = "fastPanel2";
			this.fastPanel2.Size = new System.Drawing.Size(195, 4);
			this.fastPanel2.TabIndex = 19;
			// 
			// dateSelector
			// 
			this.dateSelector.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
			this.dateSelector.Dock = System.Windows.Forms.DockStyle.Top;
			this.dateSelector.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this.dateSelector, "timefilters.html");
			this.dateSelector.Location = new System.Drawing.Point(3, 0);
			this.dateSelector.Name = "dateSelector";
			this.dateSelector.Size = new System.Drawing.Size(195, 325);
			this.dateSelector.TabIndex = 0;
			this.dateSelector.UseBackColor = true;
			this.dateSelector.DateSelectionChanged += new System.EventHandler(this.dateSelector_DateSelectionChanged);
			// 
			// previewPanel
			// 
			this.previewPanel.BackgroundMode = Selrefen.Controls.BackgroundMode.Vertical3D;
			this.previewPanel.BaseColor = System.Drawing.Color.Beige;
			this.previewPanel.BorderWidth = 8;
			this.previewPanel.Controls.Add(this.preview);
			this.previewPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.previewPanel.DockPadding.All = 8;
			this.help.SetHelpUrl(this.previewPanel, "liveview.html#liveview");
			this.previewPanel.Location = new System.Drawing.Point(3, 418);
			this.previewPanel.Name = "previewPanel";
			this.previewPanel.Size = new System.Drawing.Size(195, 160);
			this.previewPanel.TabIndex = 3;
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
			this.preview.Size = new System.Drawing.Size(179, 144);
			this.preview.Click += new System.EventHandler(this.preview_Click);
			this.preview.MouseDown += new System.Windows.Forms.MouseEventHandler(this.preview_MouseDown);
			// 
			// cameraSelector1
			// 
			this.cameraSelector1.BaseColor = System.Drawing.Color.Beige;
			this.cameraSelector1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.help.SetHelpUrl(this.cameraSelector1, "liveview.html#cameraselector");
			this.hints.SetHint(this.cameraSelector1, "Click the arrows to switch the live camera view");
			this.cameraSelector1.IndicateSchedule = false;
			this.cameraSelector1.Location = new System.Drawing.Point(3, 578);
			this.cameraSelector1.Name = "cameraSelector1";
			this.cameraSelector1.RoundRadius = 4;
			this.cameraSelector1.Selected = null;
			this.cameraSelector1.SelectedDevice = null;
			this.cameraSelector1.SelectedIndex = -1;
			this.cameraSelector1.Size = new System.Drawing.Size(195, 28);
			this.cameraSelector1.TabIndex = 4;
			this.cameraSelector1.Text = "No camera detected.";
			this.cameraSelector1.SelectedChanged += new System.EventHandler(this.cameraSelector1_SelectedChanged);
			// 
			// commentList1
			// 
			this.commentList1.AutoScroll = true;
			this.commentList1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.commentList1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this.commentList1, "mnotes.html");
			this.commentList1.Location = new System.Drawing.Point(428, 0);
			this.commentList1.Name = "commentList1";
			this.commentList1.Size = new System.Drawing.Size(75, 381);
			this.commentList1.TabIndex = 2;
			// 
			// currentCategories
			// 
			this.currentCategories.Controls.Add(this.categoryImageView1);
			this.currentCategories.Dock = System.Windows.Forms.DockStyle.Left;
			this.currentCategories.DockPadding.Left = 4;
			this.currentCategories.DockPadding.Right = 4;
			this.hints.SetHint(this.currentCategories, "The categories assigned to this event");
			this.currentCategories.Location = new System.Drawing.Point(388, 0);
			this.currentCategories.Name = "currentCategories";
			this.currentCategories.Size = new System.Drawing.Size(40, 381);
			this.currentCategories.TabIndex = 1;
			// 
			// categoryImageView1
			// 
			this.categoryImageView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.help.SetHelpUrl(this.categoryImageView1, "mcategory.html");
			this.categoryImageView1.Location = new System.Drawing.Point(4, 0);
			this.categoryImageView1.Name = "categoryImageView1";
			this.categoryImageView1.Size = new System.Drawing.Size(32, 381);
			this.categoryImageView1.TabIndex = 0;
			this.categoryImageView1.Text = "categoryImageView1";
			// 
			// movieControl
			// 
			this.movieControl.BackgroundMode = Selrefen.Controls.BackgroundMode.Vertical3D;
			this.movieControl.BaseColor = System.Drawing.Color.Beige;
			this.movieControl.BorderWidth = 18;
			this.movieControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.movieControl.DockPadding.All = 18;
			this.movieControl.FastMode = false;
			this.movieControl.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.movieControl.FullScreen = false;
			this.help.SetHelpUrl(this.movieControl, "videonav.html");
			this.movieControl.Location = new System.Drawing.Point(0, 0);
			this.movieControl.Name = "movieControl";
			this.movieControl.Size = new System.Drawing.Size(388, 381);
			this.movieControl.TabIndex = 0;
			this.movieControl.Text = "movieControl1";
			this.movieControl.DeleteEventClick += new System.EventHandler(this.movieControl_DeleteEventClick);
			this.movieControl.AutoPlayChanged += new System.EventHandler(this.movieControl_AutoPlayChanged);
			this.movieControl.NextEventClick += new System.EventHandler(this.movieControl_NextEventClick);
			this.movieControl.PreviousEventClick += new System.EventHandler(this.movieControl_PreviousEventClick);
			this.movieControl.PlaybackComplete += new Selrefen.Controls.RepeatEventHandler(this.movieControl_PlaybackComplete);
			this.movieControl.PlaybackStopped += new System.EventHandler(this.movieControl_PlaybackStopped);
			this.movieControl.PlaybackStarted += new System.EventHandler(this.movieControl_PlaybackStarted);
			// 
			// lblClipLocation
			// 
			this.lblClipLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblClipLocation.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.hints.SetHint(this.lblClipLocation, "Click to locate this file on disk");
			this.lblClipLocation.Location = new System.Drawing.Point(69, 53);
			this.lblClipLocation.Name = "lblClipLocation";
			this.lblClipLocation.Size = new System.Drawing.Size(425, 319);
			this.lblClipLocation.TabIndex = 5;
			this.lblClipLocation.TabStop = true;
			this.lblClipLocation.Text = "No event selected.";
			this.lblClipLocation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblClipLocation_LinkClicked);
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.SystemColors.Window;
			this.label6.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label6.Location = new System.Drawing.Point(8, 49);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(59, 21);
			this.label6.TabIndex = 4;
			this.label6.Text = "Location:";
			// 
			// lblClipSize
			// 
			this.lblClipSize.BackColor = System.Drawing.SystemColors.Window;
			this.lblClipSize.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.hints.SetHint(this.lblClipSize, "The size of the video file for this event");
			this.lblClipSize.Location = new System.Drawing.Point(71, 27);
			this.lblClipSize.Name = "lblClipSize";
			this.lblClipSize.Size = new System.Drawing.Size(178, 21);
			this.lblClipSize.TabIndex = 3;
			this.lblClipSize.Text = "No event selected.";
			// 
			// label4
			// 
			this.label4.BackColor = System.Drawing.SystemColors.Window;
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label4.Location = new System.Drawing.Point(8, 27);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(59, 21);
			this.label4.TabIndex = 2;
			this.label4.Text = "File Size:";
			// 
			// lblFrameSize
			// 
			this.lblFrameSize.BackColor = System.Drawing.SystemColors.Window;
			this.lblFrameSize.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.hints.SetHint(this.lblFrameSize, "The dimensions of the video for this event");
			this.lblFrameSize.Location = new System.Drawing.Point(71, 4);
			this.lblFrameSize.Name = "lblFrameSize";
			this.lblFrameSize.Size = new System.Drawing.Size(131, 22);
			this.lblFrameSize.TabIndex = 1;
			this.lblFrameSize.Text = "No event selected.";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Window;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label1.Location = new System.Drawing.Point(8, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 22);
			this.label1.TabIndex = 0;
			this.label1.Text = "Frame Size:";
			// 
			// eventList
			// 
			this.eventList.BackColor = System.Drawing.Color.White;
			this.eventList.Columns.Add(this.cameraColumn);
			this.eventList.Columns.Add(this.activityStartColumn);
			this.eventList.Columns.Add(this.activityElapsedColumn);
			this.eventList.Columns.Add(this.categoryColumn);
			this.eventList.ContextMenu = this.eventMenu;
			this.eventList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.help.SetHelpUrl(this.eventList, "events.html#eventinbox");
			this.eventList.HighlightColor = System.Drawing.SystemColors.Highlight;
			this.hints.SetHint(this.eventList, "Select events to categorize, watch, or email");
			this.eventList.ItemHeight = 17;
			this.eventList.Location = new System.Drawing.Point(132, 33);
			this.eventList.MultiSelect = true;
			this.eventList.Name = "eventList";
			this.eventList.PrimaryColor = System.Drawing.Color.LightGreen;
			this.eventList.SecondaryColor = System.Drawing.Color.White;
			this.eventList.Size = new System.Drawing.Size(503, 138);
			this.eventList.TabIndex = 0;
			this.eventList.VScrollPos = 0;
			this.eventList.PaintItem += new Selrefen.Controls.PaintItemEventHandler(this.eventList_PaintItem);
			this.eventList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.eventList_KeyDown);
			this.eventList.ItemSelectedChanged += new Selrefen.Controls.ListItemEventHandler(this.eventList_ItemSelectedChanged);
			this.eventList.DoubleClick += new System.EventHandler(this.eventList_DoubleClick);
			this.eventList.ItemCompare += new Selrefen.Controls.ListItemCompareEventHandler(this.eventList_ItemCompare);
			this.eventList.SelectedIndexChanged += new System.EventHandler(this.eventList_SelectedIndexChanged);
			// 
			// cameraColumn
			// 
			this.cameraColumn.ShowImages = true;
			this.cameraColumn.Text = "Camera";
			this.cameraColumn.Width = 150;
			// 
			// activityStartColumn
			// 
			this.activityStartColumn.Text = "Activity Start";
			this.activityStartColumn.Width = 150;
			// 
			// activityElapsedColumn
			// 
			this.activityElapsedColumn.Text = "Activity Elapsed Time";
			this.activityElapsedColumn.Width = 139;
			// 
			// categoryColumn
			// 
			this.categoryColumn.AutoSize = true;
			this.categoryColumn.Text = "Categories";
			this.categoryColumn.Width = 63;
			// 
			// eventMenu
			// 
			this.eventMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miSelectAll,
																					  this.miAssignCategories,
																					  this.miSendTo,
																					  this.menuItem2,
																					  this.miDelete,
																					  this.miRestore});
			this.eventMenu.Popup += new System.EventHandler(this.eventMenu_Popup);
			// 
			// miSelectAll
			// 
			this.miSelectAll.Index = 0;
			this.miSelectAll.Text = "Select All";
			this.miSelectAll.Click += new System.EventHandler(this.selectAll_Click);
			// 
			// miAssignCategories
			// 
			this.miAssignCategories.Index = 1;
			this.miAssignCategories.Text = "Assign Categories";
			// 
			// miSendTo
			// 
			this.miSendTo.Index = 2;
			this.miSendTo.Text = "Send To...";
			this.miSendTo.Click += new System.EventHandler(this.sendTo_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Text = "-";
			// 
			// miDelete
			// 
			this.miDelete.Index = 4;
			this.miDelete.Text = "Delete";
			this.miDelete.Click += new System.EventHandler(this.deleteEvents_Click);
			// 
			// miRestore
			// 
			this.miRestore.Index = 5;
			this.miRestore.Text = "Restore";
			this.miRestore.Visible = false;
			this.miRestore.Click += new System.EventHandler(this.miRestore_Click);
			// 
			// eventTags
			// 
			this.eventTags.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.eventTags.ImageSize = new System.Drawing.Size(16, 16);
			this.eventTags.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// viewEventTimer
			// 
			this.viewEventTimer.Interval = 2000;
			this.viewEventTimer.Tick += new System.EventHandler(this.viewEventTimer_Tick);
			// 
			// viewDetails
			// 
			this.viewDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.viewDetails.BaseColor = System.Drawing.Color.Beige;
			this.help.SetHelpUrl(this.viewDetails, "events.html#eventdetails");
			this.hints.SetHint(this.viewDetails, "Click to toggle viewing of event details");
			this.viewDetails.Location = new System.Drawing.Point(421, 4);
			this.viewDetails.Name = "viewDetails";
			this.viewDetails.PushedColor = System.Drawing.Color.CornflowerBlue;
			this.viewDetails.Size = new System.Drawing.Size(82, 23);
			this.viewDetails.TabIndex = 0;
			this.viewDetails.Text = "View Details";
			this.viewDetails.ToggleButton = true;
			this.viewDetails.Click += new System.EventHandler(this.viewDetails_Click);
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.lblUnread);
			this.panel4.Controls.Add(this.lblEventStatus);
			this.panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel4.DockPadding.Left = 8;
			this.help.SetHelpUrl(this.panel4, "events.html");
			this.panel4.Location = new System.Drawing.Point(132, 171);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(503, 21);
			this.panel4.TabIndex = 1;
			// 
			// eventViewPanel
			// 
			this.eventViewPanel.Controls.Add(this.commentList1);
			this.eventViewPanel.Controls.Add(this.currentCategories);
			this.eventViewPanel.Controls.Add(this.movieControl);
			this.eventViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.help.SetHelpUrl(this.eventViewPanel, "#eventview");
			this.eventViewPanel.Location = new System.Drawing.Point(0, 0);
			this.eventViewPanel.Name = "eventViewPanel";
			this.eventViewPanel.Size = new System.Drawing.Size(503, 381);
			this.eventViewPanel.TabIndex = 0;
			// 
			// lowerEventPanel
			// 
			this.lowerEventPanel.Controls.Add(this.eventViewPanel);
			this.lowerEventPanel.Controls.Add(this.eventDetailsPanel);
			this.lowerEventPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.help.SetHelpUrl(this.lowerEventPanel, "events.html");
			this.lowerEventPanel.Location = new System.Drawing.Point(132, 225);
			this.lowerEventPanel.Name = "lowerEventPanel";
			this.lowerEventPanel.Size = new System.Drawing.Size(503, 381);
			this.lowerEventPanel.TabIndex = 3;
			// 
			// eventDetailsPanel
			// 
			this.eventDetailsPanel.Controls.Add(this.lblClipSize);
			this.eventDetailsPanel.Controls.Add(this.label4);
			this.eventDetailsPanel.Controls.Add(this.lblFrameSize);
			this.eventDetailsPanel.Controls.Add(this.label1);
			this.eventDetailsPanel.Controls.Add(this.lblClipLocation);
			this.eventDetailsPanel.Controls.Add(this.label6);
			this.eventDetailsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eventDetailsPanel.Location = new System.Drawing.Point(0, 0);
			this.eventDetailsPanel.Name = "eventDetailsPanel";
			this.eventDetailsPanel.Size = new System.Drawing.Size(503, 381);
			this.eventDetailsPanel.TabIndex = 1;
			// 
			// eventInboxHeader
			// 
			this.eventInboxHeader.Angle = 60;
			this.eventInboxHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
			this.eventInboxHeader.Controls.Add(this.selectAll);
			this.eventInboxHeader.Controls.Add(this.deleteEvents);
			this.eventInboxHeader.Controls.Add(this.sendTo);
			this.eventInboxHeader.Controls.Add(this.autoPlay);
			this.eventInboxHeader.Controls.Add(this.trash);
			this.eventInboxHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.eventInboxHeader.FirstColor = System.Drawing.Color.White;
			this.help.SetHelpUrl(this.eventInboxHeader, "events.html");
			this.eventInboxHeader.Location = new System.Drawing.Point(132, 0);
			this.eventInboxHeader.Name = "eventInboxHeader";
			this.eventInboxHeader.SecondColor = System.Drawing.Color.LightGreen;
			this.eventInboxHeader.Size = new System.Drawing.Size(503, 33);
			this.eventInboxHeader.TabIndex = 6;
			this.eventInboxHeader.Text = "Event Inbox";
			// 
			// eventViewHeader
			// 
			this.eventViewHeader.Angle = 60;
			this.eventViewHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
			this.eventViewHeader.Controls.Add(this.viewDetails);
			this.eventViewHeader.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.eventViewHeader.FirstColor = System.Drawing.Color.White;
			this.help.SetHelpUrl(this.eventViewHeader, "events.html#eventview");
			this.eventViewHeader.Location = new System.Drawing.Point(132, 192);
			this.eventViewHeader.Name = "eventViewHeader";
			this.eventViewHeader.SecondColor = System.Drawing.Color.LightGreen;
			this.eventViewHeader.Size = new System.Drawing.Size(503, 33);
			this.eventViewHeader.TabIndex = 2;
			this.eventViewHeader.Text = "Event View";
			// 
			// MonitorPage
			// 
			this.Controls.Add(this.eventList);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.eventViewHeader);
			this.Controls.Add(this.lowerEventPanel);
			this.Controls.Add(this.eventInboxHeader);
			this.Controls.Add(this.panel5);
			this.Controls.Add(this.rightHandPanel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this, "monitoroverview.html");
			this.Name = "MonitorPage";
			this.Size = new System.Drawing.Size(833, 606);
			this.Text = "Monitor";
			this.panel5.ResumeLayout(false);
			this.mcategories.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.rightHandPanel.ResumeLayout(false);
			this.attachPanel.ResumeLayout(false);
			this.previewPanel.ResumeLayout(false);
			this.currentCategories.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.eventViewPanel.ResumeLayout(false);
			this.lowerEventPanel.ResumeLayout(false);
			this.eventDetailsPanel.ResumeLayout(false);
			this.eventInboxHeader.ResumeLayout(false);
			this.eventViewHeader.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public MovieControl MovieControl {
			get { return movieControl; }
		}

		/// <summary>
		/// Shows the focused event again, or clears the player when display is false.
		/// </summary>
		public void ResetEventDisplay(bool display) {
			if (display)
				movieControl.DisplayEvent = FocusedEvent;
			else
				movieControl.DisplayEvent = null;
		}

		/// <summary>
		/// The selector is populated before its device is set, so that the active camera can be
		/// found among its entries. The list is rebuilt before the last displayed event is
		/// restored.
		/// </summary>
		protected override void Showing() {
			cameraSelector1.Populate();
			cameraSelector1.SelectedDevice = StartupMain.CameraManager.ActiveCamera;
			StartupMain.CameraManager.ActiveCameraChanged += new EventHandler(OnActiveCameraChanged);

			StartupMain.CameraManager.ShowPreviewMask = false;
			StartupMain.CameraManager.AddPreviewBox(preview);

			RefreshEvents();

			// FindForm returns null when the page isn't hosted in a form, and then no key hook is
			// installed.
			_ParentFrm = FindForm();
			if (_ParentFrm != null)
				_ParentFrm.KeyDown += new KeyEventHandler(previewKeyDown);

			movieControl.DisplayEvent = _LastSelected;
			base.Showing();
		}

		/// <summary>
		/// Saves the displayed event, stops playback and releases the player's files before
		/// unhooking the handlers that Showing added.
		/// </summary>
		protected override void Hiding() {
			_LastSelected = movieControl.DisplayEvent;
			movieControl.Stop();
			movieControl.DisplayEvent = null;
			movieControl.ReleaseFiles();
			autoPlay.Pushed = false;

			if (_ParentFrm != null) {
				_ParentFrm.KeyDown -= new KeyEventHandler(previewKeyDown);
				_ParentFrm = null;
			}

			StartupMain.CameraManager.ActiveCameraChanged -= new EventHandler(OnActiveCameraChanged);
			StartupMain.CameraManager.RemovePreviewBox(preview);

			base.Hiding();
		}

		/// <summary>
		/// Returns the category buttons' selected tags only in Search mode, and NoFilter otherwise.
		/// </summary>
		private ICollection GetSelectedTags() {
			if (!filterEvents.Pushed)
				return NoFilter;
			return categories.SelectedTags;
		}

		private ICollection SelectedTags {
			get { return GetSelectedTags(); }
		}

		/// <summary>
		/// The upper bound is pushed one day past the last selected date, so a range of a single
		/// day D queries from D up to D plus one day.
		/// </summary>
		private ICollection GetFilteredEvents(ICollection tags) {
			return CameraEvent.FindEvents(dateSelector.FirstSelectedDate, dateSelector.LastSelectedDate.AddDays(1f), tags);
		}

		private ICollection FilteredEvents {
			get { return GetFilteredEvents(SelectedTags); }
		}

		/// <summary>
		/// Returns a new list of the selected events' CameraEvent objects, so callers such as
		/// sendTo_Click can trim it without touching the selection.
		/// </summary>
		private ArrayList SelectedEvents {
			get {
				ArrayList list = new ArrayList(eventList.SelectedItems.Count);
				for (int n = 0; n < eventList.SelectedItems.Count; n++)
					list.Add(eventList.SelectedItems[n].Tag);
				return list;
			}
		}

		/// <summary>
		/// Returns null when no row has focus.
		/// </summary>
		private CameraEvent FocusedEvent {
			get {
				if (eventList.FocusedItem != null)
					return (CameraEvent)eventList.FocusedItem.Tag;
				return null;
			}
		}
		
		private void PopulateTagButtons() {
			categories.LoadTags();
		}

		/// <summary>
		/// In Assign mode, applies the category buttons to every selected event, marks each one
		/// viewed and unbolds its row, then recounts the status. In Search mode, a change of
		/// category selection changes the filter, so the list is rebuilt.
		/// </summary>
		private void categoryClick(object sender, EventArgs e) {
			if (assignCategories.Pushed) {
				foreach (ListItem item in eventList.SelectedItems) {
					CameraEvent item_event = (CameraEvent)item.Tag;
					item_event.Viewed = true;
					// A null font returns the row to the list's default, undoing the bold used for
					// unviewed events.
					item.Font = null;
					eventList.Invalidate(item);
					
					categories.ApplyTo(item_event);
					UpdateImageForItem(item);
				}
				UpdateEventStatus();
				RefreshCategoriesForEvent();
			} else {
				RefreshEvents();
			}
			eventList.Focus();
		}

		/// <summary>
		/// Looks the event up by id, narrows the date range to its start day, then selects its row
		/// and reloads the preview.
		/// </summary>
		public void SelectEvent(int eventID) {
			CameraEvent evt = (CameraEvent)Selrefen.Objects.ObjectCache.CacheForType(typeof(CameraEvent)).Lookup(eventID);
			if (evt == null)
				return;
			dateSelector.SelectDates(evt.StartTime, evt.StartTime);

			ListItem eventItem = (ListItem)_ItemForEvent[evt];
			eventList.SelectedItems.Clear();
			eventList.SelectedIndex = eventList.Items.IndexOf(eventItem);

			RefreshPreview();
		}

		// Inserts an item into eventList for the specified event, based on whether eventList
		// is sorted already
		private ListItem InsertItemForEvent(CameraEvent evt, bool special) {
			// Check for item already in the list
			ListItem eventItem = (ListItem)_ItemForEvent[evt];
			// Returning the existing row keeps each event to at most one row while the map is
			// intact.
			if (eventItem != null)
				return eventItem;

			// Generate the new item
			string cameraName = "Unknown";
			// Falls back to "Unknown" when either link in the camera chain is null.
			if (evt.Camera != null && evt.Camera.Camera != null)
				cameraName = evt.Camera.Camera.Name;

			eventItem = new ListItem();
			eventItem.Text = cameraName;
			_ItemForEvent[evt] = eventItem;
			if (!evt.Viewed)
				eventItem.Font = _BoldFont;
			eventItem.SubItems.Add(ControlUtils.DateTimeToRelativeString(evt.StartTime));
			// An EndTime of DateTime.MinValue marks a recording still in progress.
			// CameraEventNotification overwrites this cell with the duration when the event
			// completes.
			if (evt.EndTime == DateTime.MinValue)
				eventItem.SubItems.Add("In progress");
			else
				eventItem.SubItems.Add(ControlUtils.DurationText(evt.Duration));

			UpdateImageForItem(eventItem, evt, special);
			eventItem.Tag = evt;

			// If the list is sorted, just add the item. If it's not, then add it at the top
			if (eventList.IsSorted)
				eventList.Items.Add(eventItem);
			else
				eventList.Items.Insert(0, eventItem);
			return eventItem;
		}

		/// <summary>
		/// Rebuilds the list: remembers the first selected event and the scroll offset, clears the
		/// rows, and adds every filtered event whose recycled state matches the trash toggle. The
		/// matching event is reselected. _Updating stays true throughout, so the reselection does
		/// not reload the preview.
		/// </summary>
		private void RefreshEvents() {
			_ItemForEvent = new Hashtable();
			_ShouldSelectAssign = false;
			try {
				// Find events
				ICollection eventCollection = FilteredEvents;
				CameraEvent selected_event = null;

				_Updating = true;
				int total = 0;
				int viewed = 0;
				try {
					if (eventList.SelectedItems.Count > 0)
						selected_event = (CameraEvent)eventList.SelectedItems[0].Tag;

					int scroll_pos = eventList.VScrollPos;
					eventList.Items.BeginUpdate();
					try {
						eventList.Items.Clear();
						// With no collection the list stays empty. The finally blocks still end
						// the update and reset both flags, but the status, preview and note steps
						// below are skipped.
						if (eventCollection == null)
							return;
						foreach(CameraEvent evt in eventCollection) {
							// Trash view shows only recycled events; the inbox shows only the
							// others.
							if (evt.IsRecycled != trash.Pushed)
								continue;
							ListItem item = InsertItemForEvent(evt, evt.Tags.Contains(EventTag.Special));
							total++;
							if (evt.Viewed)
								viewed++;
							// The remembered event is matched by reference.
							if (evt == selected_event)
								item.Selected = true;
						}
						UpdateEventStatus(viewed, total);
					} finally {
						eventList.Items.EndUpdate();
						// Scrolls the restored selection into view and makes it the current index.
						// With no selection, the old scroll offset is put back so the list doesn't
						// jump.
						if (eventList.SelectedItems.Count > 0) {
							eventList.ScrollInView(eventList.SelectedItems[0]);
							eventList.SelectedIndex = eventList.Items.IndexOf(eventList.SelectedItems[0]);
						} else
							eventList.VScrollPos = scroll_pos;
					}
				} finally {
					_Updating = false;
				}
				// The preview is reloaded only when nothing is selected, which clears it. A kept
				// selection still shows the same event.
				if (eventList.SelectedItems.Count == 0)
					RefreshPreview();

				// Re-evaluates whether Attach can be enabled, because the selection may have
				// changed. The handler ignores both arguments.
				newComment_TextChanged(null, null);
			} finally {
				_ShouldSelectAssign = true;
			}
		}

		/// <summary>
		/// With total 5 and viewed 3 this shows "5 events displayed." and " 2 new events."; with
		/// total 1 it shows "1 event displayed.". When everything is viewed, the unread label is
		/// cleared.
		/// </summary>
		private void UpdateEventStatus(int viewed, int total) {
			lblEventStatus.Text = string.Format("{0} event{1} displayed.", total, total == 1 ? "" : "s");
			if (viewed < total)
				lblUnread.Text = string.Format(" {0} new event{1}.", total - viewed, total - viewed == 1 ? "" : "s");
			else
				lblUnread.Text = "";
			StartupMain.UpdateIcon();
		}

		/// <summary>
		/// Recounts totals from the rows currently in the list rather than from the query.
		/// </summary>
		private void UpdateEventStatus() {
			int total = eventList.Items.Count;
			int viewed = 0;
			foreach (ListItem item in eventList.Items) {
				CameraEvent evt = (CameraEvent)item.Tag;
				if (evt.Viewed)
					viewed++;
			}
			UpdateEventStatus(viewed, total);
		}

		/// <summary>
		/// Acts only when the event's row is focused and the video panel is in front. Clearing
		/// DisplayEvent first makes RefreshPreview assign the event to an empty player instead of
		/// reassigning the same one.
		/// </summary>
		public void CameraMotionNotification(object sender, CameraEventEventArgs e) {
			ListItem eventItem = (ListItem)_ItemForEvent[e.CameraEvent];

			// Refresh the preview if this is the current item being displayed,
			// and if we are not displaying the event details instead of the video.
			if (eventItem != null && eventItem == eventList.FocusedItem && !viewDetails.Pushed) {
				movieControl.DisplayEvent = null;
				RefreshPreview();
			}
		}

		/// <summary>
		/// Ignores events that start before the first selected date or on a day after the last one,
		/// and ignores all updates in trash view. Deletions drop the row and its map entry, starts
		/// insert a new row, and completions finish the existing row.
		/// </summary>
		public void CameraEventNotification(object sender, CameraEventEventArgs e) {
			// Ignore events that aren't showing in our list
			if (dateSelector.FirstSelectedDate > e.CameraEvent.StartTime || dateSelector.LastSelectedDate < e.CameraEvent.StartTime.Date)
				return;

			// Ignore updates while we are viewing recycled events
			if (trash.Pushed)
				return;

			// Deletions:
			if (e.CameraEvent.IsDeleted) {
				ListItem listItem = (ListItem)_ItemForEvent[e.CameraEvent];
				if (listItem != null)
					eventList.Items.Remove(listItem);
				_ItemForEvent.Remove(e.CameraEvent);
				UpdateEventStatus();
				return;
			}

			// Event started:
			if (!e.Complete) {
				// Called when an event first starts
				dateSelector.EventInserted();
				InsertItemForEvent(e.CameraEvent, false);
				UpdateEventStatus();
				return;
			}

			// Event completed:
			ListItem eventItem = (ListItem)_ItemForEvent[e.CameraEvent];
			if (eventItem != null) {
				// A completed automatic event shorter than 2 seconds, for example 1.5 s, loses its
				// row and is deleted. Manual recordings are kept whatever their length.
				if (!e.CameraEvent.ManualRecord && e.CameraEvent.Duration < TimeSpan.FromSeconds(2)) {
					eventList.Items.Remove(eventItem);
					e.CameraEvent.Delete();
				} else {
					eventItem.SubItems[2].Text = ControlUtils.DurationText(e.CameraEvent.Duration);
					if (eventItem == eventList.FocusedItem) {
						movieControl.DisplayEvent = null;
						RefreshPreview();
					}
				}
			} else {
				// A completed event with no row, for example after the list was rebuilt
				// mid-recording, is added now without the special icon.
				InsertItemForEvent(e.CameraEvent, false);
			}
			UpdateEventStatus();
		}

		/// <summary>
		/// Points the category strip at the focused event, or clears it when none is focused, then
		/// repaints that row and updates its icon.
		/// </summary>
		private void RefreshCategoriesForEvent() {
			CameraEvent evt = FocusedEvent;
			categoryImageView1.Event = evt;
			if (evt == null)
				return;
			eventList.Invalidate(eventList.FocusedItem);
			UpdateImageForItem(eventList.FocusedItem);
		}

		private void UpdateImageForItem(ListItem item) {
			CameraEvent evt = (CameraEvent)item.Tag;
			UpdateImageForItem(item, evt, evt.Tags.Contains(EventTag.Special));
		}

		/// <summary>
		/// The recycled icon takes precedence over the special star; other events get no icon.
		/// </summary>
		private void UpdateImageForItem(ListItem item, CameraEvent evt, bool special) {
			if (evt.IsRecycled) {
				item.Image = _Recycled;
				return;
			}

			if (special) {
				item.Image = _Special;
				return;
			}

			item.Image = null;
		}

		/// <summary>
		/// Reloads the player and whichever lower panel is in front: file details in details view,
		/// notes otherwise. viewDetails_Click calls this again on toggle, so the panel brought
		/// forward catches up.
		/// </summary>
		private void RefreshPreview() {
			if (_Updating)
				return;
			_Updating = true;

			try {
				RefreshCategoriesForEvent();
				if (assignCategories.Pushed)
					categories.Populate(SelectedEvents);

				CameraEvent evt = FocusedEvent;
				movieControl.DisplayEvent = evt;
				
				if (viewDetails.Pushed) {
					// Read after DisplayEvent is assigned, so the size belongs to the newly
					// displayed event.
					Size frame_size = movieControl.VideoSize;
					if (evt == null) {
						lblFrameSize.Text = "No event selected.";
						lblClipSize.Text = "No event selected.";
						lblClipLocation.Enabled = false;
						lblClipLocation.Text = "No event selected.";
					} else if (!File.Exists(evt.VideoFileName)) {
						lblFrameSize.Text = "Video missing.";
						lblClipSize.Text = "Video missing.";
						lblClipLocation.Enabled = false;
						lblClipLocation.Text = "Video missing.";
					} else {
						// A zero width or height shows "??? x ???" instead of real dimensions.
						if (frame_size.Width > 0 && frame_size.Height > 0)
							lblFrameSize.Text = string.Format("{0} x {1}", frame_size.Width, frame_size.Height);
						else
							lblFrameSize.Text = "??? x ???";
						lblClipSize.Text = ControlUtils.FileSizeText(evt.VideoFileName);
						lblClipLocation.Enabled = true;
						lblClipLocation.Text = evt.VideoFileName;
					}
				} else {
					commentList1.Load(evt);
				}
			} finally {
				_Updating = false;
			}
		}

		private void dateSelector_DateSelectionChanged(object sender, EventArgs e) {
			RefreshEvents();
			eventList.Focus();
		}

		/// <summary>
		/// Turning the timer off and on restarts its 2-second countdown, so events count as viewed
		/// only once a selection has rested that long. A user selection in the focused list
		/// switches to Assign mode; selections restored during a rebuild do not.
		/// </summary>
		private void eventList_ItemSelectedChanged(object sender, ListItemEventArgs e) {
			if (e.Item.Selected) {
				viewEventTimer.Enabled = false;
				viewEventTimer.Enabled = true;

				if (eventList.Focused && _ShouldSelectAssign)
					assignCategories.PerformClick();
			}

			if (assignCategories.Pushed)
				categories.Populate(SelectedEvents);
		}

		private void eventList_SelectedIndexChanged(object sender, EventArgs e) {
			newComment_TextChanged(sender, e);
			RefreshPreview();
		}

		/// <summary>
		/// Column 1 sorts by start time and column 2 by EndTime minus StartTime; other columns
		/// leave CompareResult untouched. An in-progress event, whose EndTime is MinValue, gets a
		/// large negative duration and sorts before every finished event in ascending order.
		/// </summary>
		private void eventList_ItemCompare(object sender, ListItemCompareEventArgs e) {
			if (e.Column == 1) {
				// Date comparison:
				DateTime date1 = ((CameraEvent)e.Item1.Tag).StartTime;
				DateTime date2 = ((CameraEvent)e.Item2.Tag).StartTime;
				if (date1 == date2)
					e.CompareResult = 0;
				else if (date1 > date2)
					e.CompareResult = 1;
				else
					e.CompareResult = -1;
			} else if (e.Column == 2) {
				// Duration comparison:
				CameraEvent event1 = (CameraEvent)e.Item1.Tag;
				CameraEvent event2 = (CameraEvent)e.Item2.Tag;
				TimeSpan duration1 = event1.EndTime - event1.StartTime;
				TimeSpan duration2 = event2.EndTime - event2.StartTime;
				e.CompareResult = duration1.CompareTo(duration2);
			}
		}

		private void eventList_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete)
				DeleteSelectedEvents();
		}

		/// <summary>
		/// When a text box has focus, keys go straight to the base handling so typing works.
		/// Otherwise the movie control gets first claim on video shortcuts, and returning true
		/// consumes the key.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData) {
			if (LeaveKeysAlone)
				return base.ProcessDialogKey(keyData);

			if (movieControl.ProcessVideoKey(keyData))
				return true;

			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Uses the native focus handle; FromHandle yields null for windows that aren't managed
		/// controls, which counts as not a text box.
		/// </summary>
		private bool LeaveKeysAlone {
			get {
				Control control = GetFocus();
				return control is TextBoxBase || control is RichTextBox;
			}
		}

		private Control GetFocus() {
			return Control.FromHandle(Win32.Api.GetFocus());
		}

		/// <summary>
		/// Form-level hook installed in Showing; it hands keys to the player only while the video
		/// panel is in front.
		/// </summary>
		private void previewKeyDown(object sender, KeyEventArgs e) {
			if (LeaveKeysAlone)
				return;
			if (!viewDetails.Pushed)
				e.Handled = movieControl.ProcessVideoKey(e.KeyData);
		}

		/// <summary>
		/// In trash view, deleting means restoring. The selection is copied first because removing
		/// rows changes SelectedItems during the loop. Autoplay is switched off once the list is
		/// empty.
		/// </summary>
		private void DeleteSelectedEvents() {
			if (trash.Pushed) {
				RestoreSelectedEvents();
				return;
			}
			foreach (ListItem item in new ArrayList(eventList.SelectedItems)) {
				CameraEvent evt = (CameraEvent)item.Tag;
				evt.Viewed = true;
				evt.IsRecycled = true;
				eventList.Items.Remove(item);
			}
			dateSelector.EventsDeleted();
			UpdateEventStatus();
			if (autoPlay.Pushed && eventList.Items.Count == 0)
				movieControl.AutoPlay = false;
			StartupMain.UpdateIcon();
		}

		/// <summary>
		/// Mirror of DeleteSelectedEvents that clears the recycled flag; it is reached directly
		/// from the Restore menu and through DeleteSelectedEvents in trash view.
		/// </summary>
		private void RestoreSelectedEvents() {
			foreach (ListItem item in new ArrayList(eventList.SelectedItems)) {
				CameraEvent evt = (CameraEvent)item.Tag;
				evt.Viewed = true;
				evt.IsRecycled = false;
				eventList.Items.Remove(item);
			}
			dateSelector.EventsDeleted();
			UpdateEventStatus();
			if (autoPlay.Pushed && eventList.Items.Count == 0)
				movieControl.AutoPlay = false;
			StartupMain.UpdateIcon();
		}

		private void newCategory_Click(object sender, System.EventArgs e) {
			categories.CreateNewCategory();
		}

		/// <summary>
		/// Switches to Search mode and stops playback. Setting Pushed explicitly keeps the button
		/// pushed on a repeated click. Trash view is left only when the Search button itself was
		/// clicked.
		/// </summary>
		private void filterEvents_Click(object sender, System.EventArgs e) {
			autoPlay.Pushed = false;
			movieControl.Stop();
			filterEvents.Pushed = true;
			assignCategories.Pushed = false;
			if (sender == filterEvents)
				trash.Pushed = false;
			UpdateTrashState();

			categories.Reset();
		}

		/// <summary>
		/// Switches to Assign mode and loads the category buttons from the focused event's tags.
		/// </summary>
		private void assignCategories_Click(object sender, System.EventArgs e) {
			filterEvents.Pushed = false;
			assignCategories.Pushed = true;

			CameraEvent evt = FocusedEvent;
			categories.Populate(evt);
		}

		/// <summary>
		/// Runs only under autoplay. In Assign mode, with no selected tags and a tagged event, the
		/// row is greyed, and greyed rows above it are counted. With more than 4, the topmost
		/// greyed row is removed and the same index selected again, which now holds the next event.
		/// For example, at index 6 with greyed rows at 1, 3, 4 and 5, row 1 goes and the old index
		/// 7 becomes index 6.
		/// </summary>
		private void movieControl_PlaybackComplete(object sender, RepeatEventArgs e) {
			if (!autoPlay.Pushed)
				return;

			int selectIndex = eventList.SelectedIndex;
			CameraEvent evt = FocusedEvent;
			if (categories.SelectedTags == null && assignCategories.Pushed && evt.Tags.Count > 0) {
				eventList.Items[selectIndex].ForeColor = Color.Gray;
				int seenCount = 1;
				int seenIndex = -1;
				for (int n = selectIndex - 1; n >= 0; n--) {
					if (eventList.Items[n].ForeColor != Color.Empty) {
						seenCount++;
						seenIndex = n;
					}
				}
				if (seenCount > 4) {
					eventList.Items.RemoveAt(seenIndex);
					UpdateEventStatus();
					eventList.SelectedItems.Clear();
					eventList.SelectedIndex = selectIndex;
					movieControl.DisplayEvent = FocusedEvent;
					return;
				}
			}

			// After the last row, autoplay stops, repeat is cancelled and the first row is
			// selected. Otherwise the next row is selected; with no selection (-1), nothing
			// advances.
			if (selectIndex >= eventList.Items.Count - 1) {
				autoPlay.Pushed = false;
				e.Repeat = false;
				movieControl.Stop();
				eventList.SelectedIndex = 0;
			} else if (selectIndex >= 0)
				eventList.SelectedIndex = selectIndex + 1;

			// Keeps the current row four rows below the top: index 10 with ItemHeight 17 scrolls
			// to (10 - 4) × 17 = 102 pixels.
			eventList.VScrollPos = (eventList.SelectedIndex - 4) * eventList.ItemHeight;
		}

		/// <summary>
		/// An empty list un-pushes the toggle. With no selection, the first row is chosen before
		/// playing. Turning autoplay on also switches to Assign mode; turning it off pauses.
		/// </summary>
		private void autoPlay_Click(object sender, System.EventArgs e) {
			if (eventList.SelectedItems.Count == 0) {
				if (eventList.Items.Count == 0) {
					autoPlay.Pushed = false;
					return;
				}

				eventList.SelectedIndex = 0;
			}
			movieControl.AutoPlay = autoPlay.Pushed;
			if (autoPlay.Pushed) {
				assignCategories.PerformClick();
				if (eventList.Items.Count > 0 && eventList.SelectedItems.Count == 0)
					eventList.SelectedIndex = 0;
				movieControl.Play();
			} else {
				movieControl.Pause();
			}
		}

		private void deleteEvents_Click(object sender, System.EventArgs e) {
			DeleteSelectedEvents();
			eventList.Focus();
		}

		private void miRestore_Click(object sender, EventArgs e) {
			RestoreSelectedEvents();
			eventList.Focus();
		}

		/// <summary>
		/// One-shot: the timer disables itself, so it fires once per resting selection.
		/// </summary>
		private void viewEventTimer_Tick(object sender, System.EventArgs e) {
			viewEventTimer.Enabled = false;
			MarkAllSelectedEventsAsViewed();
		}

		private void movieControl_PlaybackStarted(object sender, EventArgs e) {
			MarkAllSelectedEventsAsViewed();
		}

		/// <summary>
		/// Only events not yet viewed are changed, and the status is recounted only if at least one
		/// was.
		/// </summary>
		private void MarkAllSelectedEventsAsViewed() {
			bool anyBolded = false;
			foreach (ListItem item in eventList.SelectedItems) {
				CameraEvent evt = (CameraEvent)item.Tag;
				if (!evt.Viewed) {
					evt.Viewed = true;
					item.Font = null;
					anyBolded = true;
				}
			}
			if (anyBolded)
				UpdateEventStatus();
		}

		/// <summary>
		/// In Search mode a category change may change the filter, so the list is rebuilt; the
		/// preview is refreshed in both modes.
		/// </summary>
		private void categories_CategoriesChanged(object sender, EventArgs e) {
			if (!assignCategories.Pushed)
				RefreshEvents();
			RefreshPreview();
		}

		private void trash_Click(object sender, EventArgs e) {
			UpdateTrashState();
			RefreshEvents();
		}

		/// <summary>
		/// Swaps the Delete and Restore labels and menu items for trash view; the movie control's
		/// delete button uses the same label.
		/// </summary>
		private void UpdateTrashState() {
			miDelete.Visible = !trash.Pushed;
			miRestore.Visible = trash.Pushed;
			deleteEvents.Text = trash.Pushed ? "Restore" : "Delete";
			eventInboxHeader.Text = trash.Pushed ? "Event Trash" : "Event Inbox";

			movieControl.DeleteText = deleteEvents.Text;
		}

		/// <summary>
		/// Acts only in Assign mode.
		/// </summary>
		private void categories_ShowRecycledChanged(object sender, EventArgs e) {
			if (!assignCategories.Pushed)
				return;

			if (trash.Pushed)
				DeleteSelectedEvents();
			else
				RestoreSelectedEvents();
		}

		/// <summary>
		/// The explorer /select switch opens the folder with the file highlighted. The quotes keep
		/// a path with spaces or commas as one argument.
		/// </summary>
		private void lblClipLocation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			LinkLabel label = (LinkLabel)sender;
			string filename = label.Text;
			Utils.Launch("explorer", string.Format("/select,\"{0}\"", filename));
		}

		/// <summary>
		/// Consumes an unmodified Enter so the note box doesn't act on it after KeyDown attached
		/// the note.
		/// </summary>
		private void stickyNote1_KeyUp(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return && e.Modifiers == Keys.None)
				e.Handled = true;
		}

		/// <summary>
		/// Drops every carriage return, with or without modifiers, so the note never gets a line
		/// break.
		/// </summary>
		private void stickyNote1_KeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '\r')
				e.Handled = true;
		}

		/// <summary>
		/// Plain Enter attaches the note to the selected events.
		/// </summary>
		private void stickyNote1_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return && e.Modifiers == Keys.None) {
				AttachNote();
				e.Handled = true;
			}
		}

		/// <summary>
		/// The note takes the space above the preview less the Attach row and 4 px, capped at 0.8
		/// of its width. For example, (418 - 329 - 23 - 4) = 62 versus 195 × 0.8 = 156 gives a
		/// height of 62.
		/// </summary>
		private void rightHandPanel_Resize(object sender, EventArgs e) {
			newComment.Height = Math.Min(previewPanel.Top - newComment.Top - attachPanel.Height - 4, (int)(newComment.Width * 0.8));
		}

		private void selectAll_Click(object sender, EventArgs e) {
			eventList.SelectAll();
			assignCategories.PerformClick();
		}

		/// <summary>
		/// Adds up the selected events' video sizes. The first time the total passes 5MB at the
		/// second or a later event, it asks once; Yes drops that event and all after it and
		/// reselects only the kept rows. For example, sizes of 3MB, 2.5MB and 1MB trigger the
		/// prompt at the second event, and Yes sends only the first. A single oversized first event
		/// never prompts.
		/// </summary>
		private void sendTo_Click(object sender, EventArgs e) {
			if (eventList.SelectedItems.Count == 0)
				return;

			ArrayList attachments = new ArrayList(eventList.SelectedItems.Count);
			long totalSize = 0;
			ArrayList events = SelectedEvents;
			bool alreadyAskedLimit = false;
			for (int n = 0; n < events.Count; n++) {
				CameraEvent evt = (CameraEvent)events[n];
				totalSize += evt.VideoSize;
				if (!alreadyAskedLimit && totalSize > MaximumAttachmentSize && events.Count > 1 && n > 0) {
					alreadyAskedLimit = true;
					if (MessageBox.Show("Many email servers do not allow email messages that exceed 5MB in size.\r\nDo you want to send a message with just the first 5MB of events that you selected?", "Email Attachment Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) {
						totalSize -= evt.VideoSize;
						// Removes every event from index n to the end.
						while (events.Count > n)
							events.RemoveAt(n);
						eventList.SelectedItems.Clear();
						foreach (CameraEvent selectedEvent in events)
							eventList.SelectedItems.Add((ListItem)_ItemForEvent[selectedEvent]);
						break;
					}
				}
				attachments.Add(new CameraEventAttachment(evt));
			}

			string from = "";
			string subject = "";
			string title = "";
			string message = "";
			if (attachments.Count == 1) {
				title = "An Garrilin video you might enjoy";
				message = "I thought you'd like to watch this video I recorded with Garrilin.";
			} else {
				title = "Some Garrilin videos you might enjoy";
				message = "I thought you'd like to watch these videos I recorded with Garrilin.";
			}
			// The dialog can edit the sender, subject, title and message through the ref
			// parameters. Any error from sending is shown as a notification instead of being
			// thrown.
			if (SendMailForm.ShowDialog(attachments, totalSize, ref from, ref subject, ref title, ref message) != DialogResult.OK)
				return;
			try {
				StartupMain.NotifyManager.SendEventEmail(from, subject, title, message, EmailAttachment.Video, attachments);
			} catch (Exception ex) {
				NotificationForm.ShowNotification(new NotificationMessage(ex.Message, MessageBoxIcon.Error));
			}
		}

		/// <summary>
		/// A null selection is ignored, so the active camera is never cleared from here.
		/// </summary>
		private void cameraSelector1_SelectedChanged(object sender, EventArgs e) {
			CameraDevice device = cameraSelector1.SelectedDevice;
			if (device == null)
				return;
			StartupMain.CameraManager.ActiveCamera = device;
		}

		/// <summary>
		/// A left click switches the parent tab strip to the configuration page; other buttons do
		/// nothing.
		/// </summary>
		private void preview_Click(object sender, EventArgs e) {
			if (!_PreviewLeftMouse)
				return;
			ConfigurationPage page = StartupMain.MainForm.ConfigurationPage;
			GelTabs tabs = Parent as GelTabs;
			tabs.ActiveTab = page;
		}

		private void preview_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			_PreviewLeftMouse = e.Button == MouseButtons.Left;
		}

		/// <summary>
		/// Ignored while hidden. A newly connected camera becomes the selection; on disconnect, the
		/// selector falls back to the manager's active camera.
		/// </summary>
		private void OnCameraConnection(object sender, CameraEventArgs e) {
			if (!Visible)
				return;
			cameraSelector1.Populate();
			if (e.IsConnected)
				cameraSelector1.SelectedDevice = e.Camera;
			else
				cameraSelector1.SelectedDevice = StartupMain.CameraManager.ActiveCamera;
		}

		private void eventList_DoubleClick(object sender, EventArgs e) {
			movieControl.Play();
		}

		private void movieControl_AutoPlayChanged(object sender, EventArgs e) {
			autoPlay.Pushed = movieControl.AutoPlay;
		}

		/// <summary>
		/// The playing state is captured before reselecting. _Updating suppresses preview reloads
		/// during Clear and SelectedIndex, so the preview loads once afterwards. Playback resumes
		/// only outside autoplay, which advances on its own. The first row is a no-op.
		/// </summary>
		private void movieControl_PreviousEventClick(object sender, EventArgs e) {
			bool playing = movieControl.IsPlaying;
			int newSelected = eventList.SelectedIndex - 1;
			if (newSelected < 0)
				return;
			_Updating = true;
			try {
				eventList.SelectedItems.Clear();
				eventList.SelectedIndex = newSelected;
			} finally {
				_Updating = false;
			}
			RefreshPreview();
			if (playing && !autoPlay.Pushed)
				movieControl.Play();
		}

		/// <summary>
		/// Same as the previous-event handler, moving forward; the last row is a no-op.
		/// </summary>
		private void movieControl_NextEventClick(object sender, EventArgs e) {
			bool playing = movieControl.IsPlaying;
			int newSelected = eventList.SelectedIndex + 1;
			if (newSelected >= eventList.Items.Count)
				return;
			_Updating = true;
			try {
				eventList.SelectedItems.Clear();
				eventList.SelectedIndex = newSelected;
			} finally {
				_Updating = false;
			}
			RefreshPreview();
			if (playing && !autoPlay.Pushed)
				movieControl.Play();
		}

		/// <summary>
		/// Flips the recycled state relative to the view: it recycles in the inbox and restores in
		/// trash view. The player is cleared before the row is removed, and playback restarts if it
		/// was running outside autoplay.
		/// </summary>
		private void movieControl_DeleteEventClick(object sender, EventArgs e) {
			if (eventList.FocusedItem == null)
				return;
			bool playing = movieControl.IsPlaying;
			CameraEvent evt = FocusedEvent;
			ListItem item = eventList.FocusedItem;
			evt.IsRecycled = !trash.Pushed;
			movieControl.DisplayEvent = null;
			eventList.Items.Remove(item);
			dateSelector.EventsDeleted();
			UpdateEventStatus();
			if (!autoPlay.Pushed) {
				if (playing)
					movieControl.Play();
			}
			StartupMain.UpdateIcon();
			eventList.Focus();
		}

		/// <summary>
		/// Needs a focused event and non-blank text. The note goes to every selected event, but
		/// only the focused event's notes are reloaded; then the box is emptied.
		/// </summary>
		private void AttachNote() {
			if (FocusedEvent != null && !Utils.IsEmpty(newComment.Text)) {
				foreach (CameraEvent evt in SelectedEvents) {
					evt.AddComment(newComment.Text);
				}
				commentList1.Load(FocusedEvent);
				newComment.Text = "";
			}
		}

		private void attachNote_Click(object sender, EventArgs e) {
			AttachNote();
		}

		/// <summary>
		/// Attach is enabled only with non-blank text and at least one selected row.
		/// </summary>
		private void newComment_TextChanged(object sender, EventArgs e) {
			bool valid = !Utils.IsEmpty(newComment.Text);
			attachNote.Enabled = valid && eventList.SelectedItems.Count > 0;
		}

		/// <summary>
		/// Paints only the Categories cell. Each non-special tag's icon is drawn as a square of
		/// side Height - 1, 1 px apart. The last icon is cropped to the remaining width: with
		/// Height 17 and width 40, icons start at 0, 17 and 34, and the third keeps 6 of 16 columns
		/// (proportion 0.375). Any exception silently ends painting for that cell.
		/// </summary>
		private void eventList_PaintItem(object sender, PaintItemEventArgs e) {
			if (e.Column != categoryColumn.Index)
				return;

			try {
				CameraEvent evt = (CameraEvent)e.Item.Tag;
				Rectangle image_bounds;

				Rectangle bounds = e.Area;
				image_bounds = new Rectangle(bounds.Left, e.Area.Top, e.Area.Height - 1, e.Area.Height - 1);
				foreach (EventTag tag in evt.Tags) {
					if (image_bounds.X >= e.Area.Right)
						break;
					if (tag == null)
						continue;
					if (tag.IsSpecial)
						continue;

					Bitmap image = _SmallCategories[tag.ImageFileName];
					if (image == null)
						continue;

					if (image_bounds.Right >= e.Area.Right) {
						int width = e.Area.Right - image_bounds.X;
						float proportion = width / (float)image_bounds.Width;
						image_bounds.Width = width;
						e.Graphics.DrawImage(image, image_bounds, 0, 0, (int)Math.Round(proportion * image.Width), image.Height, GraphicsUnit.Pixel);
						break;
					}
					e.Graphics.DrawImage(image, image_bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
					image_bounds.Offset(image_bounds.Width + 1, 0);
				}
			} catch {
			}
		}

		/// <summary>
		/// Forwards a menu choice to the matching category button, so it follows the same path as
		/// clicking that button.
		/// </summary>
		private void MenuAssignCategoryClick(object sender, EventArgs e) {
			GelButton button = (GelButton)_MenuItemsToTags[sender];
			button.PerformClick();
		}

		/// <summary>
		/// Rebuilds the submenu on each popup from the buttons in the category list's first child
		/// container. A button without an EventTag is labelled "Uncategorized", and each check mark
		/// mirrors its button's pushed state.
		/// </summary>
		private void eventMenu_Popup(object sender, EventArgs e) {
			_MenuItemsToTags = new Hashtable();
			miAssignCategories.MenuItems.Clear();

			EventHandler eh = new EventHandler(MenuAssignCategoryClick);
			foreach (GelButton b in categories.Controls[0].Controls) {
				EventTag c = b.Tag as EventTag;
				MenuItem m = new MenuItem((c == null) ? "Uncategorized" : c.Description, eh);
				_MenuItemsToTags[m] = b;
				m.Checked = b.Pushed;
				miAssignCategories.MenuItems.Add(m);
			}
		}

		/// <summary>
		/// After scaling, sizes the lower panel to the movie control's preferred height plus 8 px.
		/// </summary>
		protected override void ScaleCore(float dx, float dy) {
			base.ScaleCore (dx, dy);
			lowerEventPanel.Height = movieControl.PreferredSize.Height + 8;
		}

		private void OnActiveCameraChanged(object sender, EventArgs e) {
			cameraSelector1.SelectedDevice = StartupMain.CameraManager.ActiveCamera;
		}

		public override void ApplyColorSettings(ColorSettings settings) {
			ForeColor = settings.NormalTextColor;
			BackColor = settings.MonitoringPageColor;
		}

		private void movieControl_PlaybackStopped(object sender, EventArgs e) {
			eventList.Focus();
		}

		/// <summary>
		/// Brings the details panel or the video panel to the front and retitles the header, then
		/// refreshes so the panel now in front shows current data.
		/// </summary>
		private void viewDetails_Click(object sender, EventArgs e) {
			if (viewDetails.Pushed) {
				eventViewHeader.Text = "Event Details";
				eventDetailsPanel.BringToFront();
			} else {
				eventViewHeader.Text = "Event View";
				eventViewPanel.BringToFront();
			}
			RefreshPreview();
		}
	}
}
