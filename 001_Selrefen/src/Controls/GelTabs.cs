/*
 * A container control that shows one child page at a time and draws a strip of gel-styled headers,
 * one per page, along one edge. Pages live in GelTabCollection, which keeps its list and the
 * control's Controls collection in step and asks the owner to recompute header geometry and
 * repaint after each change. All header rectangles derive from FirstTabRect, which RecalcTabSizes
 * computes from page count, text width, TabSize and the corner radius. Inactive headers and the
 * active header are drawn into an off-screen bitmap that OnPaint copies, redrawn only after
 * InvalidateCache marks it stale. BeginInit/EndInit postpone activation and sizing until the
 * outermost EndInit, which sorts the pages and activates the stored index.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	/// <summary>
	/// Children must be GelTab pages; OnControlAdded throws for any other control type.
	/// </summary>
	[CreationDate("10/11/2004")]
	[Author(Authors.NateObnolia)]
	[Designer(typeof(GelTabsDesigner))]
	public class GelTabs : ContainerControlBase, System.ComponentModel.ISupportInitialize
	{
        #region Private Fields
        /// <summary>
        /// Must stay in line with the DefaultValue attribute on TabAlignment, or the designer will
        /// serialize the default or skip a real value.
        /// </summary>
        private TabAlignment _TabAlignment = TabAlignment.Left;
        /// <summary>
        /// Thickness in pixels of the header strip, measured across the edge it sits on;
        /// DisplayRectangle, TabArea and the header size all use it.
        /// </summary>
        private int _TabSize = 32;
        /// <summary>
        /// False means the bitmap's pixels are stale even though the bitmap may still exist;
        /// UpdateCache redraws when this is false or the bitmap is null.
        /// </summary>
        private bool _CacheValid = false;

        GelTabCollection _Tabs;
        GelTab _ActiveTab;
        /// <summary>
        /// During initialization this holds the requested index before any page is listed; EndInit
        /// reads it back to pick the first active page.
        /// </summary>
        int _ActiveTabIndex;
        /// <summary>
        /// Paints the active header joined to the page area, while _Painter paints inactive headers
        /// and the empty-control placeholder.
        /// </summary>
        TabPainter _TabPainter = new TabPainter();

        /// <summary>
        /// Used both as the gel corner radius and as the margin that insets the page area and
        /// offsets the first header.
        /// </summary>
        int _Radius = 8;
        GelPainter _Painter = new GelPainter();
        /// <summary>
        /// Empty means "not computed yet"; the FirstTabRect getter uses IsEmpty to trigger
        /// RecalcTabSizes.
        /// </summary>
        Rectangle _FirstTabRect = new Rectangle();
        Size _FirstTabSize = new Size();

        /// <summary>
        /// Sized to TabArea, not to the whole control; resized through
        /// ControlUtils.CacheSizeChanged when geometry changes.
        /// </summary>
        Bitmap _TabCache;

        /// <summary>
        /// Header under the mouse pointer; drawn with the hovered look and changed only through the
        /// Highlighted setter.
        /// </summary>
        GelTab _Highlighted;
        /// <summary>
        /// Header under the pointer at the last mouse press; OnClick activates it.
        /// </summary>
        GelTab _MouseDown;
        #endregion

        public GelTabs()
		{
			// Gives the empty-control placeholder in OnPaint a hovered look until UpdateCache sets
			// the state per header.
			_Painter.State = GelState.Hovered;
            _Tabs = new GelTabCollection(this);
            _TabPainter.TabAlignment = _TabAlignment;
            BackgroundMode = Selrefen.Controls.BackgroundMode.PartiallyTransparent;
		}

		/// <summary>
		/// Frees the cached bitmap and the tab painter along with the control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                ClearCache();
                if (_TabPainter != null) _TabPainter.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Only the active page is stretched over DisplayRectangle here; other pages get their
        /// bounds in the ActiveTab setter when they become active.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (_ActiveTab != null)
            {
                _ActiveTab.SetBounds(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, DisplayRectangle.Height, BoundsSpecified.All);
            }
        }

        #region Container Design Stuff

        /// <summary>
        /// Content visibility makes the designer write out each page in the collection rather than
        /// the collection reference.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GelTabCollection Tabs { get { return _Tabs; } }

        #endregion
        #region TabChange Events

        public event EventHandler ActiveTabChanged;
        protected virtual void OnActiveTabChanged(EventArgs e)
        {
            if (ActiveTabChanged != null) ActiveTabChanged(this, e);
        }

        public GelTab ActiveTab
        {
            get { return _ActiveTab; }
            set
            {
                // Ignored while initializing; EndInit applies the page from _ActiveTabIndex once
                // loading ends.
                if (value != _ActiveTab  && ! Initializing)
                {
                    InvalidateCache();
                    // Focus is checked before switching so that, if the old page held it, it can
                    // move to the new page afterwards.
                    bool WasFocused = (_ActiveTab != null) && _ActiveTab.ContainsFocus;

                    GelTab TempTab = _ActiveTab;
                    if (_ActiveTab != null  &&  _InitCount == 0)
                    {
                        _ActiveTab.Hiding();
                    }
                    _ActiveTab = value;
                    // Becomes -1 when value is null or not in the collection.
                    _ActiveTabIndex = _Tabs.IndexOf(_ActiveTab);
                    if (_ActiveTab != null)
                    {
                        _ActiveTab.SetBounds(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, DisplayRectangle.Height, BoundsSpecified.All);
                        if (_InitCount == 0)
                        {
                            _ActiveTab.Showing();
                        }
                        // The new page is brought forward and shown before the old one is hidden,
                        // so the page area is covered while the switch happens.
                        _ActiveTab.BringToFront();
                        _ActiveTab.Visible = true;
                        if (WasFocused) _ActiveTab.Select();
                    }
                    if (TempTab != null) TempTab.Visible = false;
                    // Invalidate(false) repaints only this control's headers and frame; Update
                    // then paints at once, after ActiveTabChanged handlers have run.
                    Invalidate(false);
                    OnActiveTabChanged(EventArgs.Empty);
                    Update();
                }
            }
        }

        /// <summary>
        /// The active page's color also tints the frame drawn by _TabPainter across the whole
        /// client, so the whole control is repainted; another page's color only affects its own
        /// header rectangle.
        /// </summary>
        internal protected void TabColorChanged(GelTab tab)
        {
            InvalidateCache();
            if (tab == _ActiveTab)
            {
                _TabPainter.GelColor = tab.BackColor;
                Invalidate();
            }

            else Invalidate(TabRect(tab));
        }

        // This is used to hide it from the designer.
        protected bool ShouldSerializeActiveTab() { return false; }

        /// <summary>
        /// While initializing the value is stored without a range check; afterwards an index
        /// outside 0..Count-1 is ignored, e.g. with 3 pages setting 5 changes nothing.
        /// </summary>
        public int ActiveTabIndex
        {
            get { return _ActiveTabIndex; }
            set
            {
                if (value != _ActiveTabIndex)
                {
                    if (Initializing)
                    {
                        _ActiveTabIndex = value;
                        return;
                    }
                    if (value >= 0  &&  value < _Tabs.Count)
                    {
                        ActiveTab = _Tabs[value];
                        _ActiveTabIndex = value;
                    }
                }
            }
        }

        // This is used to hide it from the designer.
        protected bool ShouldSerializeActiveTabIndex() { return false; }

        #endregion
        #region TabLayout

        [DefaultValue(System.Windows.Forms.TabAlignment.Left)]
        public TabAlignment TabAlignment
        {
            get { return _TabAlignment; }
            set
            {
                // The cache is cleared rather than just marked stale because TabArea, and so the
                // bitmap's size, changes with alignment.
                if (value != _TabAlignment)
                {
                    _TabPainter.TabAlignment = value;
                    _TabAlignment = value;
                    ClearCache();
                    PerformLayout();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Not range-checked; a new size clears the cache bitmap because its dimensions depend on
        /// this value.
        /// </summary>
        public int TabSize
        {
            get { return _TabSize; }
            set
            {
                if (value != _TabSize)
                {
                    _TabSize = value;
                    ClearCache();
                    PerformLayout();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Page area is the client rectangle inset by the radius on all sides, then minus the
        /// header strip. Example: client 200x150, radius 8, TabSize 32, Left gives (8,8,184,134)
        /// then X=40, Width=152. For Right and Bottom only the size shrinks, since the strip is at
        /// the far edge.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle rect = ClientRectangle;
                rect.Inflate(-_Radius, -_Radius);
                switch (_TabAlignment)
                {
                    case TabAlignment.Left:
                        rect.X += _TabSize;
                        rect.Width -= _TabSize;
                        break;
                    case TabAlignment.Top:
                        rect.Y += _TabSize;
                        rect.Height -= _TabSize;
                        break;
                    case TabAlignment.Right:
                        rect.Width -= _TabSize;
                        break;
                    case TabAlignment.Bottom:
                        rect.Height -= _TabSize;
                        break;
                }
                return rect;
            }
        }

        /// <summary>
        /// Before the handle exists no Graphics can be made, so sizing waits; afterwards the cache
        /// bitmap is resized to the new TabArea.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (IsHandleCreated)
            {
                RecalcTabSizes(null);
                Rectangle area = TabArea;
                ControlUtils.CacheSizeChanged(area.Width, TabArea.Height, ref _TabCache);
            }
            base.OnResize(e);
        }

        /// <summary>
        /// Computed lazily; it can still come back empty when the handle is not created or the
        /// control is initializing, because RecalcTabSizes then returns at once.
        /// </summary>
        internal Rectangle FirstTabRect
        {
            get
            {
                if (_FirstTabRect.IsEmpty)
                {
                    RecalcTabSizes(null);
                }
                return _FirstTabRect;
            }
        }

        /// <summary>
        /// Accepts a caller's Graphics or, when null, creates one and disposes it in the outer
        /// finally.
        /// </summary>
        internal void RecalcTabSizes(Graphics g)
        {
            if (! IsHandleCreated  ||  Initializing) return;

            bool freegraphics = g == null;
            if (freegraphics) g = CreateGraphics();
            try
            {
                StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
                try
                {
                    // Guards the divisions below, so an empty collection divides by 1.
                    int NonZeroCount = Math.Max(_Tabs.Count, 1);

                    // width needs max text extent, but height is based on window/tab count
                    Size size1 = Size.Empty;
                    foreach (GelTab Tab in _Tabs)
                    {
                        // Text is measured with a width limit equal to the client width, then
                        // padded by one radius on each side.
                        SizeF measure = g.MeasureString(Tab.Text, Font, ClientSize.Width, stringFormat);
                        measure.Width += _Radius * 2;
                        int measureWidth = (int) Math.Round(measure.Width);
                        if (measureWidth > size1.Width) size1.Width = measureWidth;
                    }
                    // Length along the edge minus two radii at each end, shared evenly. Example:
                    // Height 300, radius 8, 4 pages gives (300-32)/4 = 67, so Left headers are
                    // 32x67.
                    int num1 = (Width - _Radius * 4) / NonZeroCount;
                    int num2 = (Height - _Radius * 4) / NonZeroCount;
                    Size size2;
                    // Side headers share the height evenly whatever their text. Top and bottom
                    // headers take the widest text capped at the even share, e.g. text 60 plus
                    // padding 16 gives 76, against (400-32)/3 = 122 gives 76.
                    if ((_TabAlignment == TabAlignment.Left) || (_TabAlignment == TabAlignment.Right)) size2 = new Size(_TabSize, num2);
                    else size2 = new Size(Math.Min(size1.Width, num1), _TabSize);

                    Rectangle rectangle1 = Rectangle.Empty;
                    switch (_TabAlignment)
                    {
                        case TabAlignment.Left:
                            // The first header starts two radii from the corner, clear of the
                            // rounded frame.
                            rectangle1 = new Rectangle(0, _Radius * 2, size2.Width, size2.Height);
                            break;
                        case TabAlignment.Top:
                            rectangle1 = new Rectangle(_Radius * 2, 0, size2.Width, size2.Height);
                            break;
                        case TabAlignment.Right:
                            rectangle1 = new Rectangle(Width - size2.Width, _Radius * 2, size2.Width, size2.Height);
                            break;
                        case TabAlignment.Bottom:
                            rectangle1 = new Rectangle(_Radius * 2, Height - size2.Height, size2.Width, size2.Height);
                            break;
                    }
                    // The bitmap is resized only when the geometry actually moved, so repeated
                    // calls with equal results cost nothing extra.
                    if (rectangle1 != _FirstTabRect)
                    {
                        _FirstTabRect = rectangle1;
                        _FirstTabSize = _FirstTabRect.Size;
                        Rectangle area = TabArea;
                        ControlUtils.CacheSizeChanged(area.Width, TabArea.Height, ref _TabCache);
                    }
                }
                finally
                {
                    stringFormat.Dispose();
                }
            }
            finally
            {
                if (freegraphics) g.Dispose();
            }
        }

        /// <summary>
        /// Every header has the first header's size, so a header is the first rectangle shifted by
        /// whole header lengths. Example: Left first rect (0,16,32,67) and index 2 give Y = 16 +
        /// 134 = 150.
        /// </summary>
        internal Rectangle TabRect(GelTab tab)
        {
            if (tab == null) return Rectangle.Empty;
            int index = tab.ActualIndex;
            Rectangle rectangle1 = FirstTabRect;
            if (index == 0) return rectangle1;

            switch (_TabAlignment)
            {
                case TabAlignment.Left:
                case TabAlignment.Right:
                    rectangle1.Offset(0, rectangle1.Height * index);
                    break;
                case TabAlignment.Top:
                case TabAlignment.Bottom:
                    rectangle1.Offset(rectangle1.Width * index, 0);
                    break;
            }
            return rectangle1;
        }

        #endregion
        #region Painting

        /// <summary>
        /// Creates the bitmap on first use, computing header sizes first with the same Graphics so
        /// TabArea is current.
        /// </summary>
        private Bitmap TabCache
        {
            get
            {
                if (_TabCache == null)
                {
                    using (Graphics g = CreateGraphics())
                    {
                        RecalcTabSizes(g);
                        _TabCache = ControlUtils.CreateCache(TabArea.Width, TabArea.Height, g);
                    }
                }
                return _TabCache;
            }
        }

        /// <summary>
        /// The next paint redraws the header bitmap.
        /// </summary>
        protected override void OnParentBackgroundChanged(System.ComponentModel.CancelEventArgs e)
        {
            InvalidateCache();
            base.OnParentBackgroundChanged(e);
        }

        /// <summary>
        /// Disposes the bitmap so the next TabCache access builds one at the current TabArea size;
        /// InvalidateCache instead keeps the bitmap and only forces a redraw.
        /// </summary>
        private void ClearCache()
        {
            if (_TabCache != null)
            {
                _TabCache.Dispose();
                _TabCache = null;
            }
        }

        private void InvalidateCache()
        {
            _CacheValid = false;
        }

        /// <summary>
        /// Redraws the bitmap only when marked stale or missing. Order matters: background first,
        /// then inactive headers, then the active header last so it draws over its neighbours.
        /// </summary>
        private void UpdateCache()
        {
            if (_CacheValid  &&  _TabCache != null) return;

            StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic);
            using (stringFormat)
            {
                Graphics TempGraphics = Graphics.FromImage(TabCache);
                using (TempGraphics)
                {
                    // Clear the background first using the current backcolor
                    using (SolidBrush backGround = new SolidBrush(BackColor))
                    {
                        TempGraphics.FillRectangle(backGround, new Rectangle(Point.Empty, TabCache.Size));
                    }
                    TempGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    Rectangle TheTabRect = FirstTabRect;
                    stringFormat.Alignment = StringAlignment.Center;
                    stringFormat.LineAlignment = StringAlignment.Far;

                    switch (_TabAlignment)
                    {
                        case TabAlignment.Left:
                            TheTabRect.Offset(_Radius, 0);
                            break;
                        case TabAlignment.Right:
                            TheTabRect.Offset(-TheTabRect.X, 0);
                            TheTabRect.Offset(-_Radius, 0);
                            break;
                        case TabAlignment.Top:
                            TheTabRect.Offset(0, _Radius);
                            break;
                        case TabAlignment.Bottom:
                            TheTabRect.Offset(0, -TheTabRect.Y);
                            TheTabRect.Offset(0, -_Radius);
                            break;
                        // For any other alignment it returns before drawing and before _CacheValid
                        // is set, so the next paint tries again.
                        default:
                            return;
                    }
                    foreach (GelTab Tab in _Tabs)
                    {
                        if (Tab != _ActiveTab)
                        {
                            // Header rectangles are in control coordinates but the bitmap starts
                            // at TabArea's corner. For Right and Bottom the far coordinate is
                            // zeroed to land in the bitmap, e.g. Width 300 and TabSize 32 put a
                            // right header's X of 268 at 0.
                            TheTabRect = TabRect(Tab);
                            TheTabRect.Offset(_Radius, 0);
                            switch (_TabAlignment)
                            {
                                case TabAlignment.Right:
                                    TheTabRect.Offset(-TheTabRect.X, 0);
                                    break;
                                case TabAlignment.Bottom:
                                    TheTabRect.Offset(0, -TheTabRect.Y);
                                    break;
                            }
                            _Painter.GelColor = Tab.BackColor;

                            // A hovered inactive header adds the front-light stage; others get
                            // only background and outline.
                            if (Tab == _Highlighted)
                            {
                                _Painter.State = GelState.Hovered | GelState.Pushed;
                                _Painter.FillRectangle(TempGraphics, TheTabRect, _Radius, GelStage.Background | GelStage.FrontLight | GelStage.Outline);
                            }
                            else
                            {
                                _Painter.State = GelState.Pushed;
                                _Painter.FillRectangle(TempGraphics, TheTabRect, _Radius, (GelStage.Background | GelStage.Outline));
                            }

                            RectangleF result;
                            // DrawImage returns in result the space left after the image, which
                            // then places the text.
                            ControlUtils.DrawImage(TempGraphics, TheTabRect, Tab.Image, Tab.ImageList, Tab.ImageIndex, Tab.ImageAlign,
                                    _Radius, Tab == _Highlighted, false, false, out result);
                            ControlUtils.DrawString(TempGraphics, result, Tab.Text,
                                    Tab.Font, Tab.TextAlign, _Radius, Tab == _Highlighted, false, false, ShowKeyboardCues);
                        }
                    }
                    if (_ActiveTab != null)
                    {
                        // Mapped like the inactive headers but without the radius shift.
                        TheTabRect = TabRect(_ActiveTab);
                        switch (_TabAlignment)
                        {
                            case TabAlignment.Right:
                                TheTabRect.Offset(-TheTabRect.X, 0);
                                break;
                            case TabAlignment.Bottom:
                                TheTabRect.Offset(0, -TheTabRect.Y);
                                break;
                        }
                        _TabPainter.GelColor = _ActiveTab.BackColor;
                        // PaintTabOnly receives the header in control coordinates together with
                        // the client rectangle.
                        Rectangle TabContentRect = TabRect(_ActiveTab);
                        _TabPainter.PaintTabOnly(TempGraphics, TabContentRect, this.ClientRectangle);

                        // A hovered active header gets only a front-light overlay, inset one pixel
                        // so the outline stays visible.
                        if (_ActiveTab == _Highlighted)
                        {
                            _Painter.GelColor = _ActiveTab.BackColor;
                            _Painter.State = GelState.Hovered;
                            RectangleF inflated = TheTabRect;
                            inflated.Inflate(-1, -1);
                            _Painter.FillRectangle(TempGraphics, inflated, _Radius, GelStage.FrontLight);
                        }

                        RectangleF result;
                        ControlUtils.DrawImage(TempGraphics, TheTabRect, _ActiveTab.Image, _ActiveTab.ImageList, _ActiveTab.ImageIndex,
                                _ActiveTab.ImageAlign, _Radius, _ActiveTab == _Highlighted, false, false, out result);
                        ControlUtils.DrawString(TempGraphics, result, _ActiveTab.Text,
                                _ActiveTab.Font, _ActiveTab.TextAlign, _Radius, _ActiveTab == _Highlighted, false, false, ShowKeyboardCues);
                    }
                }
            }
            // Set only after a full redraw, so an early return leaves the cache stale.
            _CacheValid = true;
        }

        // Placed this in here to make sure nobody called it, not even from a derived class
        protected override void OnPaintBackground(PaintEventArgs e)
        {

        }

        /// <summary>
        /// With no pages a light green gel fills the whole client as a placeholder. Otherwise the
        /// bitmap is copied into TabArea, then TabArea is clipped out so PaintTab's frame cannot
        /// draw over the headers.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // If this isn't done, numerous errors crop up when Height or Width is 0.  Make sure the user 
            // doesn't have some false illusion of control.
            if ((Height <= 0) || (Width <= 0)) return;

            if (_Tabs.Count == 0)
            {
                PaintParentBackground(e);
                _Painter.GelColor = Color.LightGreen;
                _Painter.FillRectangle(e.Graphics, ClientRectangle, _Radius, (GelStage.Background | GelStage.Outline));
                return;
            }

            UpdateCache();
            e.Graphics.DrawImage(TabCache, TabArea, 0, 0, TabArea.Width, TabArea.Height, GraphicsUnit.Pixel);
            Rectangle TabContentRect;
            if (_ActiveTab != null)
            {
                e.Graphics.ExcludeClip(TabArea);
                TabContentRect = TabRect(_ActiveTab);
                _TabPainter.GelColor = _ActiveTab.BackColor;
                _TabPainter.PaintTab(e.Graphics, TabContentRect, this.ClientRectangle);
            }
        }

        #endregion

        /// <summary>
        /// The collection's Add ignores a page already listed and skips Controls.Add when the page
        /// is already a child, so the re-entrant Add from GelTabCollection stops here. Outside
        /// initialization the first page becomes active and later ones start hidden.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            GelTab t = e.Control as GelTab;
            if (t != null)
            {
                _Tabs.Add(t);
                if (Initializing)
                {
                    t.Visible = false;
                }
                else if (_ActiveTab == null)
                {
                    ActiveTab = t;
                }
                else if (t != _ActiveTab)
                {
                    t.Visible = false;
                }
                base.OnControlAdded(e);
            }
            else throw new Exception("Only GelTab controls are allowed.");
        }

        /// <summary>
        /// The setter redraws only on a change, so moving within one header does not repaint.
        /// </summary>
        [Browsable(false)]
        public GelTab Highlighted
        {
            get { return _Highlighted; }
            set
            {
                if (value != _Highlighted)
                {
                    _Highlighted = value;
                    RedrawTabs();
                }
            }
        }
        #region Mouse Stuff

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Highlighted = TabFromPoint(e.X, e.Y);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            Highlighted = null;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Remembers the pressed header, or null when the press is outside all headers.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            _MouseDown = TabFromPoint(e.X, e.Y);
            base.OnMouseDown(e);
        }

        /// <summary>
        /// A click whose press landed outside every header leaves the active page unchanged.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (null != _MouseDown) ActiveTab = _MouseDown;
            base.OnClick(e);
        }


        /// <summary>
        /// Checks pages in collection order and returns the first header containing the point, or
        /// null.
        /// </summary>
        public GelTab TabFromPoint(int x, int y)
        {
            foreach (GelTab Tab in _Tabs)
            {
                if (TabRect(Tab).Contains(x, y)) return Tab;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Spans the whole edge including the corners, TabSize thick; the cache bitmap has this
        /// size.
        /// </summary>
        protected Rectangle TabArea
        {
            get
            {
                switch (_TabAlignment)
                {
                    case TabAlignment.Left:
                        return new Rectangle(0, 0, TabSize, Height);
                    case TabAlignment.Right:
                        return new Rectangle(Width - TabSize, 0, TabSize, Height);
                    case TabAlignment.Top:
                        return new Rectangle(0, 0, Width, TabSize);
                    case TabAlignment.Bottom:
                        return new Rectangle(0, Height - TabSize, Width, TabSize);
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// For Left the area starts one pixel inside the strip, overlapping it by a pixel; other
        /// alignments abut the strip.
        /// </summary>
        protected Rectangle NonTabArea
        {
            get
            {
                switch (_TabAlignment)
                {
                    case TabAlignment.Left:
                        return new Rectangle(TabSize - 1, 0, Width - TabSize + 1, Height);
                    case TabAlignment.Right:
                        return new Rectangle(0, 0, Width - TabSize, Height);
                    case TabAlignment.Top:
                        return new Rectangle(0, TabSize, Width, Height - TabSize);
                    case TabAlignment.Bottom:
                        return new Rectangle(0, 0, Width, Height - TabSize);
                }
                return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Skipped during initialization; otherwise only the strip is marked for repaint, with a
        /// redraw of the bitmap on the next paint.
        /// </summary>
        internal protected void RedrawTabs()
        {
            if (Initializing) return;
            InvalidateCache();
            Invalidate(TabArea);
        }

        // begin/endinit May be a little overkill...
        protected bool Initializing
        {
            get { return _InitCount > 0; }
        }

        /// <summary>
        /// Nested BeginInit calls count up; only the EndInit that brings this back to zero finishes
        /// initialization.
        /// </summary>
        private int _InitCount;
		
		public void BeginInit()
		{
			_InitCount++;
		}

		/// <summary>
		/// Pages are sorted first, so the stored index refers to the sorted order. The page is
		/// activated only when the index is below Count, and geometry is computed once at the end
		/// instead of per page.
		/// </summary>
		public void EndInit()
		{
			if (--_InitCount == 0)
			{
				_Tabs.Sort();
				if (_Tabs.Count > _ActiveTabIndex)
				{
					ActiveTab = _Tabs[_ActiveTabIndex];
				}
				RecalcTabSizes(null);
                Invalidate();
			}
		}
		
		/// <summary>
		/// Child controls on the active page get the page's BackColor behind them; with no active
		/// page the base painting is used.
		/// </summary>
		protected override void OnPaintBackgroundForChild(PaintBackgroundEventArgs e)
		{
			if (_ActiveTab == null)
			{
				base.OnPaintBackgroundForChild(e);
				return;
			}
			Brush brush = new SolidBrush(_ActiveTab.BackColor);
			try
			{
				e.Graphics.FillRectangle(brush, e.ClipRectangle);
			}
			finally
			{
				if (brush != null) brush.Dispose();
			}
		}

        /// <summary>
        /// Passes the new color to the tab painter and marks the cache stale, since UpdateCache
        /// fills the bitmap with BackColor.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            _TabPainter.BackColor = this.BackColor;
            InvalidateCache();
            base.OnBackColorChanged(e);
        }

        private bool _TwoColorScheme;

        /// <summary>
        /// Sets the text color and stores the two-color flag from the settings.
        /// </summary>
        public override void ApplyColorSettings(ColorSettings c)
        {
            ForeColor = c.NormalTextColor;
            _TwoColorScheme = c.IsTwoColorScheme;
        }
    }

    /// <summary>
    /// Keeps the ordered page list and the owner's Controls collection in step; each change makes
    /// the owner recompute header sizes and redraw the strip.
    /// </summary>
    public class GelTabCollection : System.Collections.CollectionBase
    {
        GelTabs _Owner;
        internal GelTabCollection(GelTabs owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// A page already listed returns its index with no side effects. The page joins the list
        /// before Controls.Add, so the re-entrant call from OnControlAdded finds it and stops.
        /// </summary>
        public int Add(GelTab tab)
        {
            if (tab == null) throw new ArgumentNullException("tab", "Tab cannot be null.");
            int n = InnerList.IndexOf(tab);
            if (-1 != n) return n;
            n = InnerList.Add(tab);
            if (!_Owner.Controls.Contains(tab)) _Owner.Controls.Add(tab);
            _Owner.RecalcTabSizes(null);
            _Owner.RedrawTabs();
            return n;
        }

        /// <summary>
        /// A null page is ignored. Removing the active page activates the first remaining page, or
        /// none when the list is empty.
        /// </summary>
        public void Remove(GelTab tab)
        {
            if (tab == null) return;
            InnerList.Remove(tab);
            if (_Owner.ActiveTab == tab) _Owner.ActiveTab = Count > 0 ? this[0] : null;
            if (_Owner.Controls.Contains(tab)) _Owner.Controls.Remove(tab);
            _Owner.RecalcTabSizes(null);
            _Owner.RedrawTabs();
        }

        /// <summary>
        /// Runs for inserts made through CollectionBase's IList members; it puts the page into the
        /// owner's Controls and refreshes header geometry.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (InnerList.Contains(value)) return;
            base.OnInsert(index, value);
            GelTab tab = (GelTab) value;
            if (!_Owner.Controls.Contains(tab)) _Owner.Controls.Add(tab);
            _Owner.RecalcTabSizes(null);
            _Owner.RedrawTabs();
        }

        /// <summary>
        /// Lets only GelTab items in through the CollectionBase IList members.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is GelTab)) throw new Exception("Only GelTab controls are allowed in this collection.");
        }

        public int IndexOf(GelTab tab)
        {
            return InnerList.IndexOf(tab);
        }

        public GelTab this[int index]
        {
            get { return (GelTab) InnerList[index]; }
        }

        /// <summary>
        /// An index at or past the end appends, e.g. with 3 pages Move(tab, 10) puts it last and
        /// returns 2. Only the strip is redrawn, since header sizes do not depend on order.
        /// </summary>
        public int Move(GelTab tab, int index)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab", "A valid GelTab must be supplied to Move().");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "Index must be between 0 and Count-1.");
            }
            InnerList.Remove(tab);
            if (index >= Count)
            {
                InnerList.Add(tab);
            }
            else
            {
                InnerList.Insert(index, tab);
            }
            tab.GelTabIndex = InnerList.IndexOf(tab);
            _Owner.RedrawTabs();
            return tab.GelTabIndex;
        }

        #region TabCollection should be sorted

        /// <summary>
        /// ArrayList.Sort orders the pages through their own IComparable comparison.
        /// </summary>
        internal protected void Sort()
        {
            InnerList.Sort();
        }
        #endregion

    }
}
