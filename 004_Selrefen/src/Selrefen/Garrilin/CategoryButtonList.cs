/*
 * Shows the known event categories as a vertical list of toggle buttons, with two fixed rows on
 * top: "Uncategorized" and the special category. Categories come in through LoadTags, which keeps
 * one button per category in a tag-to-button table and sorts the tag list that OnClientLayout uses
 * to place buttons in columns. When the columns are taller than the control, the user moves
 * between them with arrow clicks, the mouse wheel or keyboard focus; ScrollLeft and ScrollRight
 * animate the move with ScrollWindowEx and then re-layout. Populate copies an event's categories
 * into the button states, and ApplyTo writes the button states back onto an event. The context
 * menu edits, creates and deletes categories, and each of these raises CategoriesChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.Objects;
using Selrefen.Images;
using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
    /// <summary>Displays a button for each known Category which the user can select or deselect, as well as buttons for the two
    /// special entries [<see cref="EventTag.Special"/> and events which have no category].</summary>
    ///
    [Author(Authors.MikeS)]
    [CreationDate("11/25/2004")]
    public class CategoryButtonList : FastPanel
    {
        #region Constants

        /// <summary>
        /// Hint shown only on the Uncategorized button; SetProps gives every other button
        /// CategoryTip.
        /// </summary>
        private const string UnCategoryTip = "Click to clear all category selections";
        private const string CategoryTip = "Click to select this category";

        #endregion

        #region Variables

        /// <summary>
        /// Hint and help managers for the buttons. _Client is the docked panel that owns every
        /// button, so its Controls collection is what the selection and populate loops walk.
        /// </summary>
        private HintManager _Tips;
        private HelpManager _Help;
        private FastPanel _Client;
        private Bitmap _Left;
        private Bitmap _Right;

        /// <summary>
        /// Category images are looked up by file name and drawn at 32x32. The constructor sets a
        /// fallback image for names the cache cannot find.
        /// </summary>
        private ImageCache _Images = new ImageCache(new Size(32, 32));
        private bool _CanChangeCategories;
        /// <summary>
        /// Maps each EventTag to its GelButton. SetProps and Buttons add entries, and LoadTags and
        /// OnDeleteClick remove them.
        /// </summary>
        private Hashtable _Reverse = new Hashtable();
        /// <summary>
        /// The two fixed buttons are always children of _Client. RecalcScroll subtracts 2 from the
        /// child count to leave them out. _Special has no Tag until Buttons meets a tag whose
        /// IsSpecial is set.
        /// </summary>
        private GelButton _Special = new GelButton();
        private GelButton _Uncategorized = new GelButton();
        private Color _BaseColor = Color.Beige;
        private Color _PushedColor = Color.CornflowerBlue;
        /// <summary>
        /// An unpushed button with this base color means the category is on some, but not all, of
        /// the events given to Populate(ICollection). ApplyTo reads this color to leave such
        /// categories untouched.
        /// </summary>
        private Color _MixedColor = Color.Gray;

        private ContextMenu _CategoryMenu;
        private OpenFileDialog _CategoryImageDialog;

        /// <summary>
        /// Number of columns needed for the category buttons, and the column now shown (0-based,
        /// kept below _TotalColumns). _MouseDown holds the last press position so OnClick can tell
        /// whether the press hit the arrow strip.
        /// </summary>
        private int _TotalColumns = 1;
        private int _ShowingColumn;
        private Point _MouseDown;

        /// <summary>
        /// Sorted copy of the categories from the last LoadTags call. It is null until LoadTags
        /// runs, and layout, populate and editing depend on it.
        /// </summary>
        private ArrayList _Tags;
        /// <summary>
        /// Direction of the scroll now running. OnClientLayout uses it to place the next or
        /// previous column next to the visible one.
        /// </summary>
        private int _ButtonHeight;
        private bool _ScrollingRight;

        #endregion

        #region Constructors

        public CategoryButtonList() : this(true) { }

        public CategoryButtonList(bool canChangeCategories)
        {
            // Turning off standard double-click lets quick repeated presses on the arrow strip
            // each act as a click.
            base.SetStyle(ControlStyles.StandardDoubleClick, false);

            _Client = new FastPanel();
            _Client.Dock = DockStyle.Fill;
            _Client.Parent = this;
            // The buttons are placed by hand in OnClientLayout, not by docking, so every relayout
            // of _Client goes through that handler.
            _Client.Layout += new LayoutEventHandler(OnClientLayout);
            _Client.Click += new EventHandler(OnClientClick);

            _Tips = new HintManager();
            _Help = new HelpManager();
            _CanChangeCategories = canChangeCategories;

            // The fixed buttons are set up before any category exists, so SetProps gives them no
            // tag and the table gets no entry for them.
            _Images.NotFound = ImageManager.LoadImage("Garrilin-48");

            _Uncategorized.Image = ImageManager.LoadImage("Unknown32");
            SetProps(_Uncategorized, null);
            _Uncategorized.Text = "Uncategorized";
            _Help.SetHelpUrl(_Uncategorized, "#categoryunassign");

            _Special.Image = ImageManager.LoadImage(EventTag.Special.ImageFileName);
            SetProps(_Special, null);
            _Special.Text = EventTag.Special.Description;
            _Help.SetHelpUrl(_Special, "#categoryspecial");

            // The menu is built only when editing is allowed. The CanChangeCategories setter
            // builds it later if editing is turned on.
            if (_CanChangeCategories) {
                SetupContextMenu();
            }

            SetupFileDialog();

            _Left = ImageManager.LoadImage("ArrowLeft");
            _Right = ImageManager.LoadImage("ArrowRight");

            // One row is the image height plus 10, which is 42 pixels with the 32-pixel cache.
            _ButtonHeight = _Images.ImageSize.Height + 10;
        }

        #endregion

        #region Overrides

        public override Rectangle DisplayRectangle
        {
            get
            {
                // Reserves a 24-pixel strip at the bottom for the arrows, but only when there is
                // more than one column. The docked _Client shrinks by the same amount, and OnPaint
                // draws the arrows in that strip.
                Rectangle rectangle = base.DisplayRectangle;
                if (_TotalColumns > 1) {
                    rectangle.Height -= 24;
                }
                return rectangle;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // _Images is set to null below, so a second Dispose call does not dispose these
            // members again.
            if (disposing && _Images != null) {
                _Tips.Dispose();
                _Tips = null;

                _CategoryImageDialog.Dispose();
                _CategoryImageDialog = null;

                _Images.Dispose();
                _Images = null;
            }

            base.Dispose(disposing);
        }

        [DefaultValue(true)]
        public bool CanChangeCategories
        {
            get { return _CanChangeCategories; }
            set
            {
                if (value != _CanChangeCategories) {
                    _CanChangeCategories = value;
                    if (_CanChangeCategories) {
                        SetupContextMenu();
                    }
                    else {
                        // Turning editing off removes the menu from every child, including the two
                        // fixed buttons, which never had one.
                        foreach (GelButton button in _Client.Controls) {
                            button.ContextMenu = null;
                        }
                    }
                }
            }
        }

        #endregion

        #region Context Menu

        /// <summary>Initializes the user-interface context menu that lets the user modify the categories and their images.</summary>
        /// <remarks>The context menu is only enabled once <see cref="CanChangeCategories"/> is set to <see langword="true"/>.</remarks>
        ///
        private void SetupContextMenu()
        {
            // The menu is built only once. Each category button already in _Client then gets it,
            // while the two fixed buttons are skipped because their categories cannot be edited or
            // deleted.
            if (_CategoryMenu == null) {
                _CategoryMenu = new ContextMenu();
                _CategoryMenu.MenuItems.Add("Edit Category", new EventHandler(OnEditCategoryClick));
                _CategoryMenu.MenuItems.Add("Create Category", new EventHandler(OnCreateCategoryClick));
                _CategoryMenu.MenuItems.Add("Delete", new EventHandler(OnDeleteClick));
            }

            foreach (GelButton button in _Client.Controls) {
                if (button != _Uncategorized && button != _Special) {
                    button.ContextMenu = _CategoryMenu;
                }
            }
        }

        /// <summary>Initializes the category image selector dialog.</summary>
        ///
        private void SetupFileDialog()
        {
            _CategoryImageDialog = new OpenFileDialog();
            _CategoryImageDialog.Filter = "Image Files|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico;*.emf;*.wmf";
            _CategoryImageDialog.Title = "Select Category Image";
        }

        #endregion

        #region Buttons

        /// <summary>Initializes a button with predefined attributes.</summary>
        /// <param name="btn">The button to initialize.</param>
        /// <param name="tag">The Category linked to this button, or <see langword="null"/> if the button does not represent a Category (i.e. Uncategorized
        /// or Special.</param>
        ///
        private void SetProps(GelButton btn, EventTag tag)
        {
            // Setting Parent adds the button to _Client, which is why every button counts in
            // RecalcScroll and the selection loops. ToggleButton makes each button hold its pushed
            // state.
            btn.Tag = tag;
            btn.BaseColor = _BaseColor;
            btn.PushedColor = _PushedColor;
            btn.ToggleButton = true;
            btn.Parent = _Client;
            btn.Click += new EventHandler(OnButtonClick);
            btn.Enter += new EventHandler(OnButtonEnter);
            btn.ImageAlign = ContentAlignment.MiddleLeft;
            btn.Margin = 5;
            btn.TextAlign = ContentAlignment.MiddleLeft;

            if (_CanChangeCategories) {
                btn.ContextMenu = (btn == _Uncategorized || btn == _Special) ? null : _CategoryMenu;
            }
            else {
                btn.ContextMenu = null;
            }

            _Tips.SetHint(btn, (btn == _Uncategorized) ? UnCategoryTip : CategoryTip);

            if (tag != null) {
                btn.Text = tag.Description;
                if (btn != _Special) {
                    // The special button keeps the image set in the constructor, and other buttons
                    // take theirs from the cache by the tag's file name.
                    btn.Image = _Images[tag.ImageFileName];
                }
                // Registers the button so that Buttons(tag) finds it later instead of creating a
                // duplicate.
                _Reverse[tag] = btn;
            }
        }

        /// <summary>Recalculates how many rows and columns are required to display the given List.</summary>
        ///
        private void RecalcScroll()
        {
            // Counts only category buttons by leaving out the two fixed ones. With none, the
            // column count stays as it was.
            int count = _Client.Controls.Count - 2;

            if (count <= 0)
                return;

            // Works in pixels despite the name: the height left after the two fixed rows and a
            // 5-pixel gap. For example, a height of 300 with 42-pixel rows leaves 211, which gives
            // floor(211 / 42) = 5 buttons per column.
            double itemsPerColumn = Height - _ButtonHeight * 2 - 5;
            int itemsTall = (int) Math.Floor(itemsPerColumn / _ButtonHeight);

            if (itemsTall <= 0)
                return;

            int extra;
            // Rounds up, so 12 buttons at 5 per column give 2 remainder 2, which makes 3 columns.
            int totalColumns = Math.DivRem(count, itemsTall, out extra);
            if (extra > 0) {
                totalColumns++;
            }

            if (totalColumns != _TotalColumns) {
                // Keeps the shown column valid when the column count drops, for example column 2
                // of 3 becomes column 0 of 2.
                _ShowingColumn %= totalColumns;

                // A full layout is needed only when moving to or from a single column, because
                // only then does DisplayRectangle gain or lose the 24-pixel arrow strip.
                // Invalidate still repaints the arrows on every change.
                bool reLayout = (totalColumns == 1) || (_TotalColumns == 1);

                _TotalColumns = totalColumns;

                if (reLayout) {
                    PerformLayout();
                }

                Invalidate();
            }
        }

        /// <summary>Recalculates the number of rows and columns required to display the given list.</summary>
        ///
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            RecalcScroll();
        }

        /// <summary>Loads and displays all currently known Categories.</summary>
        ///
        public void LoadTags()
        {
            LoadTags(ObjectCache.FindAll(typeof(EventTag)));
        }

        /// <summary>Loads and displays all currently known Categories and also removes any existing buttons
        /// that no longer exist as Categories.</summary>
        ///
        /// <param name="tags">The set of categories to display.</param>
        ///
        public void LoadTags(ICollection tags)
        {
            _Client.SuspendLayout();
            try {
                // Copies the new set so that it can be sorted and kept without changing the
                // caller's collection.
                ArrayList keepTags = new ArrayList(tags);

                if (_Tags != null) {
                    GelButton button;

                    foreach (EventTag tag in _Tags) {
                        // Drops the buttons of categories that were loaded before but are not in
                        // the new set. Each one leaves the table and _Client and is disposed.
                        if (!keepTags.Contains(tag) && _Reverse.ContainsKey(tag)) {
                            button = Buttons(tag);

                            _Client.Controls.Remove(button);
                            _Reverse.Remove(tag);
                            button.Dispose();
                        }
                    }
                }

                // ArrayList.Sort orders the tags by their own comparison, and OnClientLayout
                // places buttons in this order.
                keepTags.Sort();
                _Tags = keepTags;

                // Buttons creates a button for each new tag and returns the existing one for tags
                // it already knows.
                foreach (EventTag tag in tags) {
                    Buttons(tag);
                }

                RecalcScroll();
            }
            finally {
                // Layout is suspended while buttons are added and removed, so all buttons are
                // placed in one pass here.
                _Client.ResumeLayout(true);
            }
        }

        /// <summary>Retrieves the <see cref="GelButton"/> associated with a given <see cref="EventTag"/>. If the button does not exist yet,
        /// a new button is created.</summary>
        ///
        /// <param name="tag">The Category to lookup.</param>
        ///
        /// <returns>An initialized <see cref="GelButton"/>.</returns>
        ///
        private GelButton Buttons(EventTag tag)
        {
            // A null tag stands for "no category", which maps to the fixed Uncategorized button.
            if (tag == null) {
                return _Uncategorized;
            }

            GelButton button;

            // Every tag marked special shares the one fixed special button. The tag is bound to
            // that button and entered in the table each time it is looked up.
            if (tag.IsSpecial) {
                _Special.Tag = tag;
                button = _Special;
                _Reverse[tag] = _Special;
            }
            else {
                button = (GelButton) _Reverse[tag];
            }

            if (button != null) {
                return button;
            }

            // Not found: SetProps parents the new button into _Client and adds it to the table.
            button = new GelButton();
            SetProps(button, tag);
            return button;
        }

        /// <summary>Saves the position of the mouse when the button is pressed, such that a following click can be
        /// matched against the scroll arrows.</summary>
        ///
        /// <param name="e">Standard <see cref="MouseEventArgs"/> reference.</param>
        ///
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Taking focus lets this control receive the mouse-wheel events that OnMouseWheel
            // handles.
            Focus();

            _MouseDown = new Point(e.X, e.Y);

            base.OnMouseDown(e);
        }

        /// <summary>Handles mouse scroll wheel events to scroll the list of categories left or right to match.</summary>
        ///
        /// <param name="e">Standard <see cref="MouseEventArgs"/> reference.</param>
        ///
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (_TotalColumns > 1) {
                // A negative delta (wheel turned toward the user) moves to the next column, and a
                // positive one to the previous column.
                if (e.Delta < 0) {
                    ScrollRight();
                }
                else {
                    ScrollLeft();
                }
            }

            base.OnMouseWheel(e);
        }

        /// <summary>Handles clicking on the left/right arrow buttons for list scrolling.</summary>
        ///
        /// <param name="e">Standard <see cref="EventArgs"/> reference.</param>
        ///
        protected override void OnClick(EventArgs e)
        {
            // Only presses within 24 pixels of the top or bottom edge count as arrow clicks. The
            // left half of the width scrolls left and the right half scrolls right, matching where
            // OnPaint draws the two arrows.
            if (_MouseDown.Y <= 24 || _MouseDown.Y >= Height - 24) {
                if (_MouseDown.X < (Width / 2)) {
                    ScrollLeft();
                }
                else {
                    ScrollRight();
                }
            }

            base.OnClick(e);
        }

        #endregion

        #region Up/Down Scrolling

        /// <summary>Scrolls to the previous column of buttons.</summary>
        ///
        private void ScrollLeft()
        {
            // The first layout uses the old column and the new direction, so the previous column
            // is placed just left of the visible one.
            _ScrollingRight = false;
            _Client.PerformLayout();

            // Wraps around, so with 3 columns, going left from column 0 shows column 2.
            if (_ShowingColumn == 0) {
                _ShowingColumn = _TotalColumns - 1;
            }
            else {
                _ShowingColumn--;
            }

            // Moves the contents right by one client width in four quarter steps to animate the
            // scroll. The second layout then sets the final positions for the new column.
            for (int i = 0; i < 4; i++) {
                ScrollBy(_Client.DisplayRectangle.Width / 4);
            }

            _Client.PerformLayout();
        }

        /// <summary>Scrolls to the next column of buttons.</summary>
        ///
        private void ScrollRight()
        {
            _ScrollingRight = true;
            _Client.PerformLayout();

            // With 3 columns, going right from column 2 wraps to column 0. The four quarter steps
            // below move the contents left by one width.
            _ShowingColumn = (_ShowingColumn + 1) % _TotalColumns;

            for (int i = 0; i < 4; i++) {
                ScrollBy(-_Client.DisplayRectangle.Width / 4);
            }

            _Client.PerformLayout();
        }

        /// <summary>Scrolls the contents of the scrollable area of this control horizontally by the specified amount.</summary>
        ///
        /// <param name="amount">The amount to scroll the content by.</param>
        ///
        private void ScrollBy(int amount)
        {
            // The scroll area runs from one client width left of the panel to two widths right of
            // it, and from the bottom of the special button down. The two fixed rows therefore
            // stay put, and columns placed off screen on either side move in with the rest.
            Win32.RECT scrollRect = new Win32.RECT(
                -_Client.Width,  _Special.Bottom,
                _Client.Width * 2, _Client.DisplayRectangle.Bottom);

            Win32.RECT invalidRect;
            // ScrollChildren moves the child buttons along with the pixels, and Invalidate marks
            // the uncovered area for repaint. Update then paints right away, so each of the four
            // steps shows as a frame.
            Win32.Api.ScrollWindowEx(_Client.Handle, amount, 0, ref scrollRect, IntPtr.Zero, IntPtr.Zero, out invalidRect,
                Win32.ScrollWindowFlags.ScrollChildren | Win32.ScrollWindowFlags.Invalidate);
            Update();
        }

        #endregion

        #region Layout

        /// <summary>Arranges and positions the category buttons within the container.</summary>
        ///
        private void OnClientLayout(object sender, LayoutEventArgs e)
        {
            int width = _Client.DisplayRectangle.Width;
            int x = _Client.DisplayRectangle.X;

            // The two fixed buttons always take the first two rows at full width, with a 4-pixel
            // gap between them. Only the buttons below them move between columns.
            _Uncategorized.SetBounds(x, 0, width, _ButtonHeight);
            _Special.SetBounds(x, _ButtonHeight + 4, width, _ButtonHeight);

            int startTop = _Special.Bottom + 4;
            int y = startTop;

            // Shifts the start so the shown column lands at the left edge. Columns before it start
            // off screen to the left.
            x -= _ShowingColumn * _Client.Width;

            // While scrolling right, the columns before the shown one move past the end instead.
            // For example, with 3 columns of width W and column 1 shown, x becomes 2W: column 0
            // sits at 2W, column 1 at 0 and column 2 at W, so the next column lies just to the
            // right.
            if (_ScrollingRight && x < 0) {
                x += _TotalColumns * width;
            }

            if (_Tags == null)
                return;

            int index = 0;

            foreach (EventTag tag in _Tags) {
                GelButton button = Buttons(tag);
                // The special tag is in _Tags too. It still takes a tab index, but it keeps its
                // fixed row and is skipped here.
                button.TabIndex = index++;
                if (button == _Special) {
                    continue;
                }

                button.SetBounds(x, y, width, _ButtonHeight);
                y += _ButtonHeight;
                // A new column starts when the next button would reach the bottom of the client
                // area.
                if (y + _ButtonHeight >= _Client.DisplayRectangle.Height) {
                    y = startTop;
                    x += width;

                    // Scrolling right: once x passes the last column it wraps to 0, which keeps
                    // the columns after the first one that was placed off screen to the left in
                    // order.
                    if (_ScrollingRight && x >= width * _TotalColumns) {
                        x = 0;
                    }
                    else if (!_ScrollingRight && x >= width) {
                        // Scrolling left: once x passes the first visible column, the remaining
                        // columns move one full set of columns to the left. With 3 columns and
                        // column 0 shown, columns 1 and 2 go to -2W and -W, so the previous column
                        // lies just to the left.
                        x -= _TotalColumns * width;
                    }
                }
            }
        }

        /// <summary>Scrolls the category list to make the control visible, if it is not already.</summary>
        ///
        /// <param name="button">The button to force into view.</param>
        ///
        public void ScrollInView(GelButton button)
        {
            if (_Tags == null)
                return;

            // Each scroll step lays the buttons out again, so the loop repeats until the button's
            // left edge lies inside the client width.
            while (button.Left < 0) {
                ScrollLeft();
            }

            while (button.Left >= _Client.Width) {
                ScrollRight();
            }
        }

        /// <summary>Renders the scroll left and right arrows for the category list.</summary>
        ///
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            RectangleF rectangle = new RectangleF();

            int halfWidth = Width / 2;
            int y = Height - 24;

            // The arrows share the 24-pixel strip that DisplayRectangle reserves. Each arrow is
            // centred in half of the width, matching the halves that OnClick tests.
            if (_TotalColumns > 1) {
                ControlUtils.DrawImage(e.Graphics, new Rectangle(0, y, halfWidth, 24), _Left, null, -1,
                    ContentAlignment.MiddleCenter, -1, false, false, false, out rectangle);

                ControlUtils.DrawImage(e.Graphics, new Rectangle(halfWidth, y, halfWidth, 24), _Right, null, -1,
                    ContentAlignment.MiddleCenter, -1, false, false, false, out rectangle);
            }
        }

        #endregion

        #region Getting Selection

        /// <summary>Gets or sets the currently selected Categories in this control as a collection of <see cref="EventTag"/> objects.</summary>
        ///
        public ICollection SelectedTags
        {
            get
            {
                // A pushed Uncategorized button means "events with no category", reported as null
                // rather than an empty list.
                if (_Uncategorized.Pushed)
                    return null;

                ArrayList tags = new ArrayList();
                // Collects the Tag of every pushed button. This can include the special tag, since
                // the special button carries it once it is bound.
                foreach (GelButton button in _Client.Controls) {
                    if (button.Pushed) {
                        tags.Add(button.Tag);
                    }
                }

                return tags;
            }

            set
            {
                // A null value selects only Uncategorized. Otherwise a button is pushed only when
                // its tag is in the given set, which leaves both fixed buttons unpushed unless the
                // special tag is listed. The setter raises no event.
                if (value == null) {
                    foreach (GelButton button in _Client.Controls) {
                        button.Pushed = (button == _Uncategorized);
                    }
                }
                else {
                    ArrayList tags = new ArrayList(value);

                    foreach (GelButton button in _Client.Controls) {
                        button.Pushed = (button.Tag != null && tags.Contains(button.Tag));
                    }
                }
            }
        }

        public ICollection GetSelectedTagsWithSpecial()
        {
            if (_Uncategorized.Pushed)
                return null;

            ArrayList tags = new ArrayList();
            foreach (GelButton button in _Client.Controls) {
                if (button.Pushed) {
                    tags.Add(button.Tag);
                }
            }

            // Adds the special button's tag when it is not already selected, so the result always
            // includes the special category unless Uncategorized is pushed.
            if (!tags.Contains(_Special.Tag))
                tags.Add(_Special.Tag);

            return tags;
        }

        public ICollection GetSpecialTags()
        {
            if (_Uncategorized.Pushed)
                return null;

            // The result does not depend on which category buttons are pushed, only on whether
            // Uncategorized is.
            return new EventTag[] { EventTag.Special };
        }

        /// <summary>Clears the selection of all buttons.</summary>
        ///
        public void Reset()
        {
            // Unpushes every button, Uncategorized included, and then raises
            // SelectedCategoriesChanged, which the SelectedTags setter does not do.
            foreach (GelButton button in _Client.Controls) {
                button.Pushed = false;
            }
            if (SelectedCategoriesChanged != null) {
                SelectedCategoriesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>Populates the category list with the category information for the given event.</summary>
        ///
        /// <param name="forEvent">The camera-related event to use to select the matching categories.</param>
        ///
        public void Populate(CameraEvent forEvent)
        {
            bool anySelected = false;

            foreach (GelButton button in _Client.Controls) {
                // Clears any gray "mixed" color left from an earlier multi-event Populate.
                button.BaseColor = _BaseColor;
                button.Pushed = (forEvent != null && button.Tag != null && forEvent.Tags.Contains((EventTag) button.Tag));

                if (button.Pushed) {
                    anySelected = true;
                }
            }

            // An event with no matching categories, or a null event, shows as Uncategorized.
            if (!anySelected) {
                _Uncategorized.Pushed = true;
            }
        }

        /// <summary>Populates the category list with the category information for each of the given events, highlighting those categories
        /// that are partially matched, in addition to ones which are fully matched.</summary>
        ///
        /// <param name="forEvents">The collection of events to look for the categories in.</param>
        ///
        public void Populate(ICollection forEvents)
        {
            if (forEvents == null || forEvents.Count == 0) {
                foreach (GelButton button in _Client.Controls) {
                    button.Pushed = (button == _Uncategorized);
                    button.BaseColor = _BaseColor;
                }
            }
            else {
                // Every loaded category starts at zero, so categories that no event uses are reset
                // to the base color below.
                Hashtable counts = new Hashtable();
                foreach (EventTag tag in _Tags) {
                    counts[tag] = 0;
                }

                int uncategorized = 0;

                foreach (CameraEvent camEvt in forEvents) {
                    // Events without tags are counted apart as uncategorized and add nothing to
                    // any category count.
                    if (camEvt.Tags.Count == 0) {
                        uncategorized++;
                        continue;
                    }
                    foreach (EventTag tag in camEvt.Tags) {
                        object value = counts[tag];
                        if (value == null) {
                            counts[tag] = 1;
                        }
                        else {
                            counts[tag] = (int) value + 1;
                        }
                    }
                }

                int totalEvents = forEvents.Count;
                bool anySelected = false;

                foreach (DictionaryEntry entry in counts) {
                    EventTag tag = (EventTag) entry.Key;
                    int count = (int) entry.Value;
                    GelButton button = (GelButton) _Reverse[tag];
                    if (button == _Uncategorized) {
                        count = uncategorized;
                    }
                    // For example, with 4 events, a tag on all 4 is pushed, a tag on 1 of them is
                    // shown gray and unpushed, and a tag on none is reset.
                    if (count == totalEvents) {
                        button.Pushed = true;
                        button.BaseColor = _BaseColor;
                        anySelected = true;
                    }
                    else {
                        button.Pushed = false;
                        if (count > 0) {
                            button.BaseColor = _MixedColor;
                            anySelected = true;
                        }
                        else {
                            button.BaseColor = _BaseColor;
                        }
                    }
                }

                // Uncategorized is pushed only when no category is on any event. It turns gray
                // when some events have no tags while others do.
                _Uncategorized.Pushed = !anySelected;

                if (uncategorized > 0 && anySelected)
                    _Uncategorized.BaseColor = _MixedColor;
                else
                    _Uncategorized.BaseColor = _BaseColor;
            }
        }

        /// <summary>Applies the current category selection in this control to the given camera event.</summary>
        ///
        /// <param name="toEvent">The camera-related event to update with the corresponding category information.</param>
        ///
        public void ApplyTo(CameraEvent toEvent)
        {
            ArrayList save = new ArrayList();

            foreach (GelButton button in _Client.Controls) {
                if (button.Tag == null)
                    continue;
                // Pushed categories are added to the event. Gray "mixed" categories are only
                // listed in save, so the event keeps them if it has them but does not gain them.
                if (button.Pushed) {
                    save.Add(button.Tag);
                    toEvent.AddTag((EventTag) button.Tag);
                }
                else if (button.BaseColor == _MixedColor) {
                    save.Add(button.Tag);
                }
            }

            //remove any missing tags
            foreach (EventTag tag in new ArrayList(toEvent.Tags)) {
                if (!save.Contains(tag)) {
                    toEvent.RemoveTag(tag);
                }
            }
        }

        public event EventHandler SelectedCategoriesChanged;

        private void OnButtonClick(object sender, EventArgs e)
        {
            GelButton button = sender as GelButton;
            if (button == null)
                return;

            // Right clicks open the context menu and must not change the selection or raise the
            // event.
            if (button.RightButtonClick)
                return;

            // Buttons without a tag (Uncategorized, or the special button before it is bound) act
            // as "none". Pushing one unpushes all the others and clears the mixed colors.
            if (button.Tag == null) {
                if (button.Pushed) {
                    foreach (GelButton otherButton in _Client.Controls) {
                        otherButton.BaseColor = _BaseColor;
                        otherButton.Pushed = (otherButton == button);
                    }
                }
            }
            else {
                _Uncategorized.BaseColor = _BaseColor;
                bool anySelected = false;
                // After a category button is toggled, Uncategorized becomes pushed when no button
                // is pushed. In that case the mixed colors are cleared, since nothing is selected.
                foreach (GelButton otherButton in _Client.Controls) {
                    if (otherButton.Pushed) {
                        anySelected = true;
                        break;
                    }
                }
                _Uncategorized.Pushed = !anySelected;

                if (_Uncategorized.Pushed) {
                    foreach (GelButton otherButton in _Client.Controls) {
                        otherButton.BaseColor = _BaseColor;
                    }
                }
            }

            if (SelectedCategoriesChanged != null) {
                SelectedCategoriesChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Category Editing

        private void OnValidateCategory(object sender, TextChangingEventArgs e)
        {
            // An empty name cancels. The loop below also cancels when the name matches another
            // category's description, ignoring case. e.State is the tag being edited, so keeping
            // its own name is allowed.
            if (e.Text == null || e.Text == "") {
                e.Cancel = true;
            }
            foreach (EventTag tag in _Tags) {
                if (tag != e.State && string.Compare(tag.Description, e.Text, true) == 0) {
                    e.Cancel = true;
                    break;
                }
            }
        }

        private void OnEditCategoryClick(object sender, EventArgs e)
        {
            // SourceControl is the button that opened the menu. Only category buttons get the
            // menu, so the button has a tag.
            GelButton button = _CategoryMenu.SourceControl as GelButton;
            EventTag tag = (EventTag) button.Tag;

            string categoryName = tag.Description;
            string localImage = tag.ImageFileName;

            if (CreateCategoryDialog.ShowDialog(ref categoryName, ref localImage, new TextChangingEventHandler(OnValidateCategory), false, tag) == DialogResult.OK) {
                tag.Description = categoryName;
                button.Text = categoryName;

                tag.ImageFileName = localImage;
                // The image is read again through the cache, which returns the fallback image when
                // the chosen file cannot be found.
                button.Image = _Images[tag.ImageFileName];

                OnCategoriesChanged(e);
            }
        }

        public void CreateNewCategory()
        {
            string categoryName = "";
            string localImage = "";
            // _Tags must already be set by LoadTags. The new tag gets a button through Buttons,
            // and sorting keeps the layout order by name.
            if (CreateCategoryDialog.ShowDialog(ref categoryName, ref localImage, new TextChangingEventHandler(ValidateCategory), true, null) == DialogResult.OK) {
                EventTag tag = new EventTag(categoryName, localImage);
                Buttons(tag);

                _Tags.Add(tag);
                _Tags.Sort();
                OnCategoriesChanged(EventArgs.Empty);
            }
        }

        /// <summary>Validates the Category Name when a new category is being created.</summary>
        ///
        private void ValidateCategory(object sender, TextChangingEventArgs e)
        {
            if (Utils.IsEmpty(e.Text)) {
                e.Cancel = true;
                e.HintMessage = "Enter a name for the new category";
                return;
            }

            // Compares against the text of every button, fixed ones included, so neither
            // "Uncategorized" nor the special description can be used as a new name.
            foreach (GelButton button in _Client.Controls) {
                if (string.Compare(button.Text, e.Text, true) == 0) {
                    e.Cancel = true;
                    e.HintMessage = "This category already exists; please enter a different name";
                    break;
                }
            }
        }

        private void OnCreateCategoryClick(object sender, EventArgs e)
        {
            CreateNewCategory();
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            GelButton button = _CategoryMenu.SourceControl as GelButton;
            EventTag tag = (EventTag) button.Tag;

            EventTag replacement;

            // The delete dialog can return a category that takes over the deleted one on every
            // cached event that had it.
            if (DeleteCategoryDialog.Execute(tag, out replacement) == DialogResult.Cancel)
                return;

            if (replacement != null) {
                new EventTagMapping(tag, replacement);
            }
            foreach (CameraEvent evt in ObjectCache.FindAll(typeof(CameraEvent))) {
                if (evt.Tags.Contains(tag)) {
                    evt.RemoveTag(tag);
                    evt.AddTag(replacement);
                }
            }

            _Tags.Remove(tag);
            tag.Delete();

            // The button is removed from the panel and the table before it is disposed, so later
            // layout and lookups no longer see it.
            _Client.Controls.Remove(button);
            _Reverse.Remove(tag);
            button.Dispose();

            OnCategoriesChanged(EventArgs.Empty);
        }

        #endregion

        #region Events

        public event EventHandler CategoriesChanged;

        protected virtual void OnCategoriesChanged(EventArgs e)
        {
            // Recalculates the column count before laying out again, because adding or deleting a
            // category can change it.
            RecalcScroll();
            _Client.PerformLayout();
            if (this.CategoriesChanged != null) {
                this.CategoriesChanged(this, e);
            }
        }

        #endregion

        #region Event Handlers

        private void OnButtonEnter(object sender, EventArgs e)
        {
            // Called when a button gains focus, for example by Tab. The button is scrolled into
            // view, then the panel and its children are repainted.
            ScrollInView((GelButton) sender);
            _Client.Invalidate(true);
        }

        private void OnClientClick(object sender, EventArgs e)
        {
            this.Focus();
        }

        #endregion

        #region Applying Color Settings

        /// <summary>Interprets the specified <see cref="ColorSettings"/> and applies them to this control and its children.</summary>
        ///
        public override void ApplyColorSettings(ColorSettings c)
        {
            ForeColor = c.NormalTextColor;
            // Only the stored colors change here. Existing buttons take the new base color the
            // next time Populate or a click resets it, while the pushed color is assigned only in
            // SetProps, so it applies to buttons created afterwards.
            _BaseColor = c.NormalButtonColor;
            _PushedColor = c.PushedButtonColor;

            base.ApplyColorSettings(c);
        }

        #endregion
    }
}
