/*
 * Hosts a sequence of Page controls in a central panel, with a painted header above and
 * Back/Next/Cancel/Help buttons below. Pages come in through PageCollection.Add, or as child
 * controls that OnControlAdded sends to the same Add. Either way they reach InsertPage, which
 * re-parents them into pageParent. Every page switch goes through the ActivePage setter, which
 * checks page vetoes and ActivePageChanging listeners before it swaps pages, refreshes the buttons
 * and raises ActivePageChanged. The header is drawn into a cached bitmap. WizardDesigner lets
 * design-time clicks on Back/Next flip pages and offers a verb to add pages.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using Selrefen.Controls.Wizards;

namespace Selrefen.Controls.Wizards {
	[Designer(typeof(WizardDesigner))]
	[Selrefen.Common.CreationDate("8/22/04")]
	public class Wizard : System.Windows.Forms.UserControl, IApplyColorSettings {
		/// <summary>
		/// Used both as initial header colors and as the reference for ShouldSerialize/Reset, so
		/// reassigning these static fields changes what counts as the default.
		/// </summary>
		public static Color DefaultHeaderBackColor = Color.CornflowerBlue;
		public static Color DefaultHeaderForeColor = Color.AliceBlue;

		private Panel pageParent;
		private Panel buttonPanel;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.Button back;
		private System.Windows.Forms.Button help;
		private System.Windows.Forms.Button next;

		private System.ComponentModel.Container components = null;

		private Page _ActivePage;
		private PageCollection _Pages;

		private Color _HeaderBackColor = DefaultHeaderBackColor;
		private Color _HeaderForeColor = DefaultHeaderForeColor;


		/// <summary>
		/// The ControlRemoved hook is attached after InitializeComponent because pageParent exists
		/// only from then on. With no pages, UpdateButtons already labels Next as Finish (index -1
		/// equals Count-1 = -1).
		/// </summary>
		public Wizard() {
			_Pages = new PageCollection(this);
			_ActivePage = null;

			InitializeComponent();
			pageParent.ControlRemoved += new ControlEventHandler(pageParent_ControlRemoved);

			UpdateButtons();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// The header bitmap cache is owned here and released with the control.
				if (_Buffer != null) {
					_Buffer.Dispose();
					_Buffer = null;
				}

				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	
		private void InitializeComponent() {
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.next = new System.Windows.Forms.Button();
			this.help = new System.Windows.Forms.Button();
			this.back = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.pageParent = new System.Windows.Forms.Panel();
			this.buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.next);
			this.buttonPanel.Controls.Add(this.help);
			this.buttonPanel.Controls.Add(this.back);
			this.buttonPanel.Controls.Add(this.cancel);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.Location = new System.Drawing.Point(0, 387);
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(575, 44);
			this.buttonPanel.TabIndex = 1;
			this.buttonPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.buttonPanel_Paint);
			// 
			// next
			// 
			this.next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.next.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.next.Location = new System.Drawing.Point(492, 13);
			this.next.Name = "next";
			this.next.TabIndex = 3;
			this.next.Text = "&Next >";
			this.next.Click += new System.EventHandler(this.next_Click);
			// 
			// help
			// 
			this.help.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.help.Location = new System.Drawing.Point(8, 13);
			this.help.Name = "help";
			this.help.TabIndex = 0;
			this.help.Text = "&Help";
			this.help.Click += new System.EventHandler(this.help_Click);
			// 
			// back
			// 
			this.back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.back.Enabled = false;
			this.back.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.back.Location = new System.Drawing.Point(410, 13);
			this.back.Name = "back";
			this.back.TabIndex = 2;
			this.back.Text = "< &Back";
			this.back.Click += new System.EventHandler(this.back_Click);
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(320, 13);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 1;
			this.cancel.Text = "&Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// pageParent
			// 
			this.pageParent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pageParent.Location = new System.Drawing.Point(0, 77);
			this.pageParent.Name = "pageParent";
			this.pageParent.Size = new System.Drawing.Size(575, 310);
			this.pageParent.TabIndex = 0;
			// 
			// Wizard
			// 
			this.Controls.Add(this.pageParent);
			this.Controls.Add(this.buttonPanel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "Wizard";
			this.Size = new System.Drawing.Size(575, 431);
			this.buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		[DefaultValue("&Cancel")]
		public string CancelText {
			get { return cancel.Text; }
			set { cancel.Text = value; }
		}

		/// <summary>
		/// Takes a screen point, since each button converts it with PointToClient. Only Back and
		/// Next are hit-tested, so the designer reacts to no other button.
		/// </summary>
		internal Button DesignHitTest(Point point) {
			Rectangle r = back.ClientRectangle;
			if (r.Contains(back.PointToClient(point)))
				return back;

			r = next.ClientRectangle;
			if (r.Contains(next.PointToClient(point)))
				return next;

			return null;
		}

		private void cancel_Click(object sender, System.EventArgs e) {
			if (Cancel != null) {
				Cancel(this, e);
			}
		}

		/// <summary>
		/// The guard keeps the wizard on the first page; stepping back goes through the ActivePage
		/// setter, so vetoes still apply.
		/// </summary>
		private void back_Click(object sender, System.EventArgs e) {
			if (ActivePageIndex == 0)
				return;

			ActivePage = Pages[ActivePageIndex - 1];
		}

		/// <summary>
		/// On the last page Next raises Finish instead of advancing. With an empty collection both
		/// sides are -1, so Finish is raised as well.
		/// </summary>
		private void next_Click(object sender, System.EventArgs e) {
			if (ActivePageIndex == Pages.Count - 1) {
				OnFinish(e);
				return;
			}

			ActivePage = Pages[ActivePageIndex + 1];
		}

		private void help_Click(object sender, System.EventArgs e) {
			if (Help != null) {
				Help(this, e);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int ActivePageIndex {
			// ArrayList.IndexOf returns -1 for a null or absent page, so -1 means no active page.
			get {
				return _Pages.IndexOf(ActivePage);
			}
			set {
				if (value < 0)
					ActivePage = null;
				else
					ActivePage = _Pages[value];
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public Page ActivePage {
			get {
				return _ActivePage;
			}
			// Order matters: the old page may veto hiding, listeners may cancel, the new page may
			// refuse loading, and only then is the new page activated, stored and the old one
			// deactivated. In design mode the page vetoes are skipped so every page can be shown
			// while editing. GoingForward compares indexes, e.g. index 1 to 2 gives true, and a
			// null target (-1) gives false.
			set {
				Page previous = _ActivePage;

				if (previous != null && !DesignMode && !previous.CanPageHide())
					return;

				PageChangingEventArgs newArgs = new PageChangingEventArgs(_ActivePage, value, (_Pages.IndexOf(value) > _Pages.IndexOf(_ActivePage)));
				OnActivePageChanging(newArgs);
				if (newArgs.Cancel)
					return;

				if (value != null) {
					if (!DesignMode && !value.CanPageLoad())
						return;

					value.Activate();
					Invalidate(HeaderRectangle);
				}

				// Stored before UpdateButtons so the button state is computed from the new index.
				_ActivePage = value;

				if (previous != null)
					previous.Deactivate();

				UpdateButtons();
				OnActivePageChanged(EventArgs.Empty);
			}
		}

		protected void UpdateButtons() {
			back.Enabled = ((ActivePageIndex > 0));
			if (OnLastPage)
				next.Text = "&Finish";
			else
				next.Text = "&Next >";
		}

		protected override void OnParentChanged(EventArgs e) {
			Form frm = ParentForm;
			if (frm != null) {
				frm.AcceptButton = next;
				frm.CancelButton = cancel;
			}

			base.OnParentChanged(e);
		}

		[Browsable(false)]
		public bool OnLastPage {
			get {
				return (ActivePageIndex == _Pages.Count - 1);
			}
		}

		/// <summary>
		/// The header band is a fixed 77 pixels and the page area fills what remains above the
		/// button panel, e.g. 431 - 44 - 77 = 310 for the designer size.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent) {
			int parentHeight = Height - buttonPanel.Height - 77;

			pageParent.SetBounds(0, 77, Width, parentHeight);

			Page p = ActivePage;
			if (p != null)
				p.SetBounds(0, 0, Width, parentHeight, BoundsSpecified.All);

			base.OnLayout(levent);
		}

		/// <summary>
		/// Runs after the page is already in _Pages, so _Pages[0] is valid here. Pages stay hidden
		/// outside design mode until activated, and the first page inserted into an empty wizard
		/// becomes active.
		/// </summary>
		internal void InsertPage(Page page) {
			page.ParentWizard = this;
			page.Visible = DesignMode;
			page.SetBounds(0, 0, pageParent.Width, pageParent.Height, BoundsSpecified.All);

			pageParent.Controls.Add(page);

			if (_ActivePage == null) {
				ActivePage = _Pages[0];
			} else {
				UpdateButtons();
			}
		}

		/// <summary>
		/// Re-entry from pageParent_ControlRemoved ends because PageCollection.Remove skips a page
		/// it no longer contains.
		/// </summary>
		internal void RemovePage(Page page) {
			if (page == null)
				return;

			page.ParentWizard = null;
			_Pages.Remove(page);
			pageParent.Controls.Remove(page);
		}

		/// <summary>
		/// Pages dropped onto the wizard itself are routed into the collection, which moves them
		/// into pageParent; other controls get normal handling.
		/// </summary>
		protected override void OnControlAdded(ControlEventArgs e) {
			Page page = e.Control as Page;
			if (page != null) {
				_Pages.Add(page);
			} else {
				base.OnControlAdded(e);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PageCollection Pages {
			get {
				return _Pages;
			}
		}


		public event EventHandler Cancel;
		public event EventHandler Help;
		public event EventHandler Finish;
		protected virtual void OnFinish(EventArgs e) {
			if (Finish != null)
				Finish(this, e);
		}

		public event EventHandler ActivePageChanged;
		protected virtual void OnActivePageChanged(EventArgs e) {
			if (ActivePageChanged != null)
				ActivePageChanged(this, e);
		}

		public event PageChangingEventHandler ActivePageChanging;
		protected virtual void OnActivePageChanging(PageChangingEventArgs e) {
			if (ActivePageChanging != null)
				ActivePageChanging(this, e);
		}

		public Color HeaderBackColor {
			get { return _HeaderBackColor; }
			set {
				if (value != _HeaderBackColor) {
					_HeaderBackColor = value;
					Invalidate(HeaderRectangle);
				}
			}
		}

		/// <summary>
		/// Designer convention: the color is written to code only when it differs from the static
		/// default, and Reset restores that default.
		/// </summary>
		public bool ShouldSerializeHeaderBackColor() {
			return _HeaderBackColor != DefaultHeaderBackColor;
		}

		public void ResetHeaderBackColor() {
			HeaderBackColor = DefaultHeaderBackColor;
		}

		public Color HeaderForeColor {
			get { return _HeaderForeColor; }
			set {
				if (value != _HeaderForeColor) {
					_HeaderForeColor = value;
					Invalidate(HeaderRectangle);
				}
			}
		}

		public bool ShouldSerializeHeaderForeColor() {
			return _HeaderForeColor != DefaultHeaderForeColor;
		}

		public void ResetHeaderForeColor() {
			HeaderForeColor = DefaultHeaderForeColor;
		}


		private object _State;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object State {
			get { return _State; }
			// The change test compares references; a changed state object is pushed to every page
			// currently in the collection.
			set {
				if (value != _State) {
					_State = value;
					foreach (Page page in _Pages)
						page.State = value;
				}
			}
		}

		public void RaiseStateChanged() {
			foreach (Page page in _Pages)
				page.RaiseStateChanged();
		}


		private Bitmap _Buffer;

		/// <summary>
		/// Static so any caller can draw the same header into its own graphics. Only the clip
		/// rectangle is filled and used as the layout area. Example: a 575x77 clip shrinks by 8 on
		/// each side to 8,8,559,61, so a 48x48 icon is drawn at top 8+(61-48)/2 = 14 and the text
		/// moves to left 64 with width 503.
		/// </summary>
		public static void PaintHeader(PaintEventArgs e, Color backColor, Color foreColor, System.Drawing.Font mainFont, Page forPage) {
			if (e.ClipRectangle.IsEmpty)
				return;

			Rectangle r = e.ClipRectangle;


			GelPainter gp = new GelPainter();
			gp.GelColor = backColor;
			gp.FillRectangle(e.Graphics, r, 0, GelStage.All);


			r.Inflate(-8, -8);
			if (forPage != null) {
				Image icon = forPage.Image;
				if (icon != null) {
					Rectangle iconArea = new Rectangle(r.Left, r.Top + (r.Height - icon.Height) / 2, icon.Width, icon.Height);
					e.Graphics.DrawImage(icon, iconArea, 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel);
					r = new Rectangle(r.Left + iconArea.Width + 8, r.Top, r.Width - iconArea.Width - 8, r.Height);
				}

				// The title is drawn at twice the control font size in bold, and the description
				// starts 4 pixels below the measured title height.
				Font titleFont = new Font(mainFont.FontFamily, mainFont.Size * 2, FontStyle.Bold);
				using (titleFont) {
					using (Brush brush = new SolidBrush(foreColor)) {
						SizeF titleSize = e.Graphics.MeasureString(forPage.Title, titleFont, r.Width, StringFormat.GenericTypographic);
						e.Graphics.DrawString(forPage.Title, titleFont, brush, new RectangleF(r.Left, r.Top, r.Width, titleSize.Height + 0.5F), StringFormat.GenericTypographic);

						r.Y += (int) titleSize.Height + 4;
						r.Height -= (int) titleSize.Height + 4;
						e.Graphics.DrawString(forPage.Description, mainFont, brush, new RectangleF(r.Left, r.Top, r.Width, r.Height), StringFormat.GenericTypographic);
					}
				}
			}
		}

		/// <summary>
		/// Pages report header edits here; only the active page's header is on screen, so other
		/// pages cause no repaint.
		/// </summary>
		protected internal void HeaderChanged(Page page) {
			if (page == _ActivePage)
				Invalidate(HeaderRectangle);
		}

		protected Rectangle HeaderRectangle {
			get { return new Rectangle(0, 0, Width, 77); }
		}

		protected override void OnPaint(PaintEventArgs e) {
			// The buffer is always 77 high, so only a width change forces a new bitmap.
			if (_Buffer != null && _Buffer.Width != Width) {
				_Buffer.Dispose();
				_Buffer = null;
			}

			if (_Buffer == null)
				_Buffer = new Bitmap(Width, 77, e.Graphics);

			using (Graphics gfx = Graphics.FromImage(_Buffer)) {
				PaintEventArgs pea = new PaintEventArgs(gfx, HeaderRectangle);
				PaintHeader(pea, HeaderBackColor, HeaderForeColor, Font, ActivePage);
			}
			e.Graphics.DrawImage(_Buffer, HeaderRectangle, 0, 0, _Buffer.Width, _Buffer.Height, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Left empty: the header is painted fully from the buffer, and OnLayout makes pageParent
		/// and the button panel cover the rest of the control.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
		}

		private void pageDescription_Paint(object sender, PaintEventArgs e) {
			PaintHeader(e, HeaderBackColor, HeaderForeColor, Font, ActivePage);
		}

		private void buttonPanel_Paint(object sender, PaintEventArgs e) {
			e.Graphics.DrawLine(SystemPens.ControlDark, new Point(8, 4), new Point(buttonPanel.Width - 8, 4));
		}

		/// <summary>
		/// Catches pages removed directly from pageParent.Controls so that the collection stays in
		/// step.
		/// </summary>
		private void pageParent_ControlRemoved(object sender, ControlEventArgs e) {
			RemovePage(e.Control as Page);
		}


		public void ApplyColorSettings(ColorSettings c) {
			BackColor = c.PrimaryBackColor;
			ForeColor = c.NormalTextColor;

			// A single-color scheme leaves the header background as it is and only makes the
			// header text follow the control's fore color.
			if (c.IsTwoColorScheme) {
				HeaderBackColor = c.AccentColor;
				HeaderForeColor = c.AccentTextColor;
			} else {
				HeaderForeColor = ForeColor;
			}
		}
	}


	public class PageChangingEventArgs : CancelEventArgs {
		private Page _PreviousPage;
		private Page _NewPage;
		private bool _GoingForward;

		public PageChangingEventArgs(Page previousPage, Page newPage, bool goingForward) {
			_PreviousPage = previousPage;
			_NewPage = newPage;
			_GoingForward = goingForward;
		}

		public Page PreviousPage {
			get { return _PreviousPage; }
		}

		public Page NewPage {
			get { return _NewPage; }
		}

		public bool GoingForward {
			get { return _GoingForward; }
		}
	}

	public class PageCollection : CollectionBase {
		private Wizard _Owner;

		internal PageCollection(Wizard owner) {
			_Owner = owner;
		}

		public Wizard Owner {
			get { return _Owner; }
		}

		public Page this[int index] {
			get { return (Page) InnerList[index]; }
		}

		/// <summary>
		/// The finally block runs InsertPage after the list insert, even if that insert throws, so
		/// the wizard sees the page at its new index.
		/// </summary>
		public int Add(Page page) {
			try {
				return InnerList.Add(page);
			} finally {
				_Owner.InsertPage(page);
			}
		}

		public void Remove(Page page) {
			if (Contains(page)) {
				InnerList.Remove(page);
				_Owner.RemovePage(page);
			}
		}

		public bool Contains(Page page) {
			return InnerList.Contains(page);
		}

		public int IndexOf(Page page) {
			return InnerList.IndexOf(page);
		}
	}


	public class WizardDesigner : ParentControlDesigner {
		public Wizard Wizard {
			get { return Control as Wizard; }
		}

		/// <summary>
		/// Returns a copy, so designer code iterating it is unaffected by later page changes.
		/// </summary>
		public override ICollection AssociatedComponents {
			get {
				return new ArrayList(Wizard.Pages);
			}
		}

		public override bool CanParent(Control control) {
			return control is Page;
		}

		/// <summary>
		/// Hides the Controls property once the wizard is parented, leaving Pages as the way pages
		/// are edited.
		/// </summary>
		protected override void PostFilterProperties(IDictionary properties) {
			base.PostFilterProperties(properties);
			if (Control.Parent != null)
				properties.Remove("Controls");
		}


		private Button _StartedClick;
		private Point _StartedClickPt;

		protected override void OnMouseDragBegin(int x, int y) {
			_StartedClickPt = new Point(x, y);
			_StartedClick = Wizard.DesignHitTest(_StartedClickPt);
			if (_StartedClick == null)
				base.OnMouseDragBegin(x, y);
		}

		/// <summary>
		/// Counts as a click only if the release lands on the same button the drag began on; then
		/// it navigates, releases mouse capture and selects the newly active page in the designer.
		/// </summary>
		protected override void OnMouseDragEnd(bool cancel) {
			base.OnMouseDragEnd(cancel);

			if (_StartedClick != null) {
				Button dest = Wizard.DesignHitTest(Cursor.Position);
				if (dest == _StartedClick) {
					dest.PerformClick();
					Wizard.Capture = false;

					ISelectionService svc = (ISelectionService) GetService(typeof(ISelectionService));
					ArrayList newSelection = new ArrayList();
					newSelection.Add(Wizard.ActivePage);
					svc.SetSelectedComponents(newSelection);
				}
			}
		}

		protected override void OnSetCursor() {
			if (Wizard.DesignHitTest(Cursor.Position) != null)
				Cursor.Current = Cursors.Hand;
			else
				base.OnSetCursor();
		}

		/// <summary>
		/// Removes all resize grips.
		/// </summary>
		public override SelectionRules SelectionRules {
			get { return base.SelectionRules & (~SelectionRules.AllSizeable); }
		}

		protected override bool EnableDragRect {
			get { return false; }
		}

		protected override Point DefaultControlLocation {
			get { return Point.Empty; }
		}


		private DesignerVerb _AddPage = null;
		private DesignerVerb AddPage {
			get {
				if (_AddPage == null)
					_AddPage = new DesignerVerb("Add &Page...", new EventHandler(OnAddPage));
				return _AddPage;
			}
		}

		/// <summary>
		/// Each chosen type is created through the designer host so that the page is sited, then
		/// the Pages change is reported so the designer records it.
		/// </summary>
		private void OnAddPage(object sender, EventArgs e) {
			Type[] pages = PageBrowser.Execute();

			IDesignerHost host = (IDesignerHost) GetService(typeof(IDesignerHost));
			foreach (Type type in pages) {
				Wizard.Pages.Add((Page) host.CreateComponent(type));
			}

			RaiseComponentChanged(TypeDescriptor.GetProperties(Wizard).Find("Pages", true), Wizard.Pages, Wizard.Pages);
		}

		public override DesignerVerbCollection Verbs {
			get {
				DesignerVerbCollection verbs = base.Verbs;
				// The check keeps the verb from being added twice when the same collection is
				// returned again.
				if (!verbs.Contains(AddPage))
					verbs.Add(AddPage);
				return verbs;
			}
		}
	}
}
