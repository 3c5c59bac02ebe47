using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

using Selrefen.Common;

namespace Selrefen.Controls {
    [Author(Authors.NateTerpstra)]
    [CreationDate("7/16/2005")]
    public class FastImageBox : ControlBase {

        /// <summary>
        /// The control draws everything into its own bitmap and copies that bitmap to the screen,
        /// so the built-in double buffering is switched off. UserPaint makes the OnPaint and
        /// OnPaintBackground overrides run. The control cannot take focus and is left out of tab
        /// order.
        /// </summary>
        public FastImageBox() {

            SetStyle(ControlStyles.AllPaintingInWmPaint, false);
            SetStyle(ControlStyles.DoubleBuffer, false);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            this.TabStop = false;
            this.TabIndex = 0;

        }

        /// <summary>
        /// The buffer is released under the same lock that ValidateBuffer and RecalcImageBounds
        /// hold while resizing or drawing into it. Releasing happens only on an explicit Dispose,
        /// not on finalization.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && _Buffer != null) {
                lock (this) {
                    _Buffer.Dispose();
                    _Buffer = null;
                }
            }
            base.Dispose(disposing);
        }

        #region "  Hide  "
        
        /// <summary>
        /// Text, TabIndex and TabStop are redeclared only to hide them from the designer, the
        /// property grid and code completion. Each one reads and writes the base value unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = value;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new int TabIndex {
            get {
                return base.TabIndex;
            }
            set {
                base.TabIndex = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool TabStop {
            get {
                return base.TabStop;
            }
            set {
                base.TabStop = value;
            }
        }
        #endregion

        #region "  Private Vars  "

        private Bitmap _Buffer;
        /// <summary>
        /// The buffer is created lazily at the current control size in 24-bit RGB, so it has no
        /// alpha channel. Transparency is imitated by painting the parent's background into it
        /// before the image.
        /// </summary>
        protected Bitmap Buffer {
            get {
                if (_Buffer == null) {
                    _Buffer = ControlUtils.CreateCache(this.Width, this.Height, PixelFormat.Format24bppRgb);
                }
                return _Buffer;
            }
        }

        private PictureBoxSizeMode _SizeMode = PictureBoxSizeMode.StretchImage;
        /// <summary>
        /// True when there is no image or the image reports alpha, which makes OnPaintBuffer fill
        /// the background before drawing.
        /// </summary>
        private bool _Transparent;

        /// <summary>
        /// Client-area rectangle the image is drawn into. RecalcImageBounds sets it from SizeMode
        /// and ImageSize.
        /// </summary>
        private Rectangle _ImageRect;
        public Rectangle ImageRectangle {
            get {
                return _ImageRect;
            }
        }

        #endregion

        #region "  Image Properties  "
        private Bitmap _Image;
        public Bitmap Image {
            get { return _Image; }
            set {
                // The comparison is by reference, so assigning the same Bitmap instance again does
                // nothing and does not repaint.
                if ((object)value != (object)_Image) {
                    _Image = value;
                    _BufferValid = false;
                    if (_Image == null) {
                        _Transparent = true;
                    } else {
                        // Only the pixel at (0,0) is sampled. A 32bppArgb image with an opaque
                        // top-left corner counts as opaque, so no background is drawn under it
                        // when it fills the client area.
                        _Transparent = SupportsTransparency(_Image.PixelFormat) && _Image.GetPixel(0, 0).A < 255;
                    }
                    // Invalidate also reaches OnInvalidated. ImageSizeChanged is raised even when
                    // the new image has the same size as the old one.
                    Invalidate();
                    OnImageChanged();
                    OnImageSizeChanged();
                }
            }
        }

        /// <summary>
        /// Only the four ARGB formats count. Indexed formats and other formats return false
        /// whatever their palette holds.
        /// </summary>
        public static bool SupportsTransparency(PixelFormat format) {
            return (format == PixelFormat.Format32bppArgb
                || format == PixelFormat.Format32bppPArgb
                || format == PixelFormat.Format64bppArgb
                || format == PixelFormat.Format64bppPArgb);
        }

        /// <summary>
        /// Any invalidation, even of a small region, marks the whole buffer stale, so the next
        /// paint redraws all of it.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e) {
            _BufferValid = false;
            base.OnInvalidated(e);
        }

        #endregion

        #region "  Events  "

        private EventHandler ImageChangedEvent;
        protected virtual void OnImageChanged() {
            if (ImageChangedEvent != null) {
                ImageChangedEvent.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The accessors combine and remove handlers by hand on the private delegate that
        /// OnImageChanged invokes.
        /// </summary>
        public event EventHandler ImageChanged {
            add { ImageChangedEvent = (EventHandler)Delegate.Combine(ImageChangedEvent, value); }
            remove { ImageChangedEvent = (EventHandler)Delegate.Remove(ImageChangedEvent, value); }
        }

        #endregion

        #region "  Size mode  "
        [DefaultValue(PictureBoxSizeMode.StretchImage)]
        public PictureBoxSizeMode SizeMode {
            get { return _SizeMode; }
            set {
                if (value != _SizeMode) {
                    _SizeMode = value;
                    // Bounds are recalculated before the fixed-size styles change. In AutoSize
                    // mode this resizes the control to the image size at once.
                    RecalcImageBounds();
                    // Only AutoSize sets FixedWidth and FixedHeight; switching to any other mode
                    // clears them.
                    bool enableSelfSizing = (_SizeMode == PictureBoxSizeMode.AutoSize);
                    SetStyle(ControlStyles.FixedWidth, enableSelfSizing);
                    SetStyle(ControlStyles.FixedHeight, enableSelfSizing);
                    Invalidate();
                }
            }
        }

        private bool _AutoCenter;
        [DefaultValue(false)]
        public bool AutoCenter {
            get { return _AutoCenter; }
            set {
                if (value != _AutoCenter) {
                    _AutoCenter = value;
                    RecalcBounds();
                }
            }
        }

        private bool _VirtualMode;
        [DefaultValue(false)]
        public bool VirtualMode {
            get { return _VirtualMode; }
            set {
                if (value != _VirtualMode) {
                    _VirtualMode = value;
                    Invalidate();
                }
            }
        }

        private Size _ImageSize;
        /// <summary>
        /// Outside virtual mode the getter returns the bitmap's size, or Size.Empty when there is
        /// none. The setter still stores the value and raises the event, but that value is read
        /// only in virtual mode.
        /// </summary>
        public Size ImageSize {
            get {
                if (!VirtualMode) {
                    if (_Image == null) {
                        return Size.Empty;
                    } else {
                        return _Image.Size;
                    }
                } else {
                    return _ImageSize;
                }
            }
            set {
                if (value != _ImageSize) {
                    _ImageSize = value;
                    if (VirtualMode) {
                        RecalcImageBounds();
                    }
                    if (_AutoCenter) {
                        RecalcBounds();
                    }
                    OnImageSizeChanged();
                }
            }
        }

        private EventHandler ImageSizeChangedEvent;
        public event EventHandler ImageSizeChanged {
            add { ImageSizeChangedEvent = (EventHandler)Delegate.Combine(ImageSizeChangedEvent, value); }
            remove { ImageSizeChangedEvent = (EventHandler)Delegate.Remove(ImageSizeChangedEvent, value); }
        }
        protected virtual void OnImageSizeChanged() {
            if (ImageSizeChangedEvent != null) {
                ImageSizeChangedEvent.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region "  Size  "
        /// <summary>
        /// Last bounds requested by the caller, before any aspect-ratio adjustment. RecalcBounds
        /// reuses it so the fit is computed from the original area rather than an already shrunk
        /// one.
        /// </summary>
        private Rectangle _DesiredBounds;
        private void RecalcBounds() {
            SetBoundsCore(_DesiredBounds.X, _DesiredBounds.Y, _DesiredBounds.Width, _DesiredBounds.Height, BoundsSpecified.All);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
            _DesiredBounds = new Rectangle(x, y, width, height);
            if (_AutoCenter) {
                // Work out the size for proper aspect ratio
                if (ImageSize.IsEmpty == false) {
                    // Example: a 200x100 request with a 400x100 image gives min(0.5, 1.0) = 0.5,
                    // so the new size is 200x50. Then y moves down by (100 - 50) / 2 = 25, and x
                    // stays the same.
                    double proportion = Math.Min(width / (double)ImageSize.Width, height / (double)ImageSize.Height);
                    int newHeight = (int)Math.Round((ImageSize.Height * proportion));
                    int newWidth = (int)Math.Round((ImageSize.Width * proportion));

                    // Tweak the bounds into place
                    y = y + (height - newHeight) / 2;
                    height = newHeight;

                    x = x + (width - newWidth) / 2;
                    width = newWidth;
                }
            }
            // With AutoCenter off or an empty ImageSize, the requested bounds pass through
            // unchanged.
            base.SetBoundsCore(x, y, width, height, specified);
        }

        /// <summary>
        /// A resize makes the buffer stale; RecalcImageBounds then resizes the bitmap to match.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            _BufferValid = false;
            base.OnResize(e);
        }
        #endregion

        #region "  OnPaint  "
        private void RecalcImageBounds() {
            // A zero or negative dimension returns early, so both _ImageRect and the buffer size
            // keep their previous values.
            Size size = ImageSize;
            if (size.Width < 1 || size.Height < 1) {
                return;
            }

            double proportion;
            int newWidth;
            int newHeight;

            lock (this) {
                ControlUtils.CacheSizeChanged(this.Width, this.Height, ref _Buffer);
            }

            switch (_SizeMode) {
                case PictureBoxSizeMode.AutoSize:
                    // Only the size is applied, so the zero location is ignored. The call goes
                    // through SetBoundsCore, where AutoCenter can still adjust it.
                    SetBounds(0, 0, size.Width, size.Height, BoundsSpecified.Size);
                    _ImageRect = ClientRectangle;
                    break;
                case PictureBoxSizeMode.Normal:
                    // The image is drawn unscaled from the top-left corner, and anything past the
                    // client area is clipped.
                    _ImageRect = new Rectangle(Point.Empty, size);
                    break;
                case PictureBoxSizeMode.CenterImage:
                    // The image is centred unscaled, and the offsets go negative when it is
                    // larger. Example: a 140-wide image in a 100-wide client gives x = -20,
                    // cropping 20 pixels from each side.
                    _ImageRect = new Rectangle((ClientSize.Width - size.Width) / 2, (ClientSize.Height - size.Height) / 2, size.Width, size.Height);
                    break;
                case PictureBoxSizeMode.Zoom:
                case PictureBoxSizeMode.StretchImage:
                    // Zoom and StretchImage both fit the image while keeping its aspect ratio and
                    // centre it. Example: a 600x300 image in a 300x200 client gives min(0.5,
                    // 0.667) = 0.5, so the image is 300x150 at y = 25. Rounding down keeps the
                    // rectangle inside the client area.
                    proportion = Math.Min(ClientSize.Width / (double)size.Width, ClientSize.Height / (double)size.Height);
                    newWidth = (int)Math.Floor(size.Width * proportion);
                    newHeight = (int)Math.Floor(size.Height * proportion);
                    _ImageRect = new Rectangle((ClientSize.Width - newWidth) / 2, (ClientSize.Height - newHeight) / 2, newWidth, newHeight);
                    break;
            }
        }

        /// <summary>
        /// Image changes, invalidation, resizing and parent background changes (when not opaque)
        /// all clear this flag.
        /// </summary>
        private bool _BufferValid;
        private void ValidateBuffer() {
            if (_BufferValid && _Buffer != null) {
                return;
            }

            // The flag is set before drawing, so an invalidation raised while drawing leaves it
            // false and the buffer is redrawn next time.
            _BufferValid = true;
            RecalcImageBounds();

            lock (this) {
                using (Graphics g = Graphics.FromImage(this.Buffer)) {
                    PaintEventArgs e = new PaintEventArgs(g, ClientRectangle);
                    OnPaintBuffer(e);
                    // The Paint event is raised against the buffer's Graphics, so handlers draw on
                    // top of the image inside the buffer rather than on screen.
                    if (GetStyle(ControlStyles.UserPaint)) {
                        base.OnPaint(e);
                    }
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            if (Width == 0 || Height == 0) {
                return;
            }
            // With an image or virtual mode, the background is painted into the buffer, so nothing
            // is drawn on screen here; only stale image bounds are recalculated.
            if ((_Image != null || VirtualMode)) {
                if (_BufferValid == false) {
                    RecalcImageBounds();
                }
            } else {
                if (this.Opaque) {
                    using (Brush b = new SolidBrush(this.BackColor)) {
                        e.Graphics.FillRectangle(b, ClientRectangle);
                    }

                } else {
                    ContainerControlBase.PaintParentBackground(this, e);
                }
            }

        }

        protected virtual void OnPaintBuffer(PaintEventArgs e) {
            if (VirtualMode && PaintImage != null) {
                // With AutoCenter the control itself already has the image's aspect, so handlers
                // get the whole client area instead of _ImageRect.
                Rectangle rect = this._AutoCenter ? ClientRectangle : _ImageRect;
                PaintImageEventArgs imageArgs = new PaintImageEventArgs(this, e.Graphics, e.ClipRectangle, rect);
                PaintImage(this, imageArgs);
                // One PaintImageEventArgs is shared by every handler, so any of them can set
                // Handled to skip the default background and bitmap drawing.
                if (imageArgs.Handled) {
                    return;
                }
            }

            // The background is filled only when the image leaves some of the client area
            // uncovered or may be see-through.
            if (this._ImageRect != this.ClientRectangle || _Transparent) {
                if (this.Opaque) {
                    using (Brush b = new SolidBrush(this.BackColor)) {
                        e.Graphics.FillRectangle(b, this.ClientRectangle);
                    }
                } else {
                    ContainerControlBase.PaintParentBackground(this, e);
                }
            }

            // In virtual mode without a bitmap, only the background is drawn.
            if (_Image == null) {
                return;
            }
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            e.Graphics.DrawImage(_Image, _ImageRect, 0, 0, _Image.Width, _Image.Height, GraphicsUnit.Pixel);
        }

        public event PaintImageEventHandler PaintImage;

        protected override void OnParentBackgroundChanged(System.ComponentModel.CancelEventArgs e) {
            // Only a non-opaque control copies the parent's background into its buffer, so only
            // then does the buffer go stale.
            if (this.Opaque == false) {
                _BufferValid = false;
            }
            base.OnParentBackgroundChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e) {
            // Without an image and outside virtual mode, there is no buffer to show, and the base
            // paint draws directly to the screen.
            if (_Image == null && VirtualMode == false) {
                base.OnPaint(e);
                return;
            }
            ValidateBuffer();
            // The buffer is copied at 1:1 scale, because CacheSizeChanged keeps it the same size
            // as the control.
            e.Graphics.DrawImage(Buffer, ClientRectangle, 0, 0, Width, Height, GraphicsUnit.Pixel);
        }

        #endregion

    }
}

namespace Selrefen.Controls {

using System;
using System.Drawing;
using System.Windows.Forms;

    /// <summary>
    /// Passed to PaintImage handlers in virtual mode. Its Graphics draws into the control's buffer,
    /// and its helpers draw and fill the background the same way the control does.
    /// </summary>
    public class PaintImageEventArgs : PaintEventArgs {
        private FastImageBox _Owner;

        public PaintImageEventArgs(FastImageBox owner, Graphics g, Rectangle clipRect, Rectangle imageRect) : base(g, clipRect) {
            _Owner = owner;
            _ImageRectangle = imageRect;
            _Handled = false;
        }

        private Rectangle _ImageRectangle;
        public Rectangle ImageRectangle {
            get { return _ImageRectangle; }
        }

        private bool _Handled;
        public bool Handled {
            get { return _Handled; }
            set { _Handled = value; }
        }

        /// <summary>
        /// The image is drawn into ImageRectangle, scaled from its full pixel size. A null image
        /// still lets the erase happen, and the previous interpolation mode is restored so later
        /// drawing by the handler keeps its own setting.
        /// </summary>
        public void DrawImage(bool eraseBackground, Image image) {
            if (eraseBackground) {
                FillBackground(_Owner.ClientRectangle);
            }
            if (image == null) {
                return;
            }
            System.Drawing.Drawing2D.InterpolationMode oldMode = this.Graphics.InterpolationMode;
            this.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            this.Graphics.DrawImage(image, _ImageRectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
            this.Graphics.InterpolationMode = oldMode;
        }

        /// <summary>
        /// An opaque owner fills only the given area. Otherwise the parent background is painted
        /// through these arguments, and area is not used.
        /// </summary>
        public void FillBackground(Rectangle area) {
            if (_Owner.Opaque) {
                using (Brush b = new SolidBrush(_Owner.BackColor)) {
                    this.Graphics.FillRectangle(b, area);
                }
            } else {
                ContainerControlBase.PaintParentBackground(_Owner, this);
            }
        }

    }
        
}
