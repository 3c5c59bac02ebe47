using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Selrefen.Common;

namespace Selrefen.Controls
{
	/// <summary>
	/// A GelButton is looks like a gel button, and behaves like a Win32 button.
	/// </summary>
    [CreationDate("9/19/2004")]
    [Author(Authors.LorraRel)]
    [DefaultEvent("Click")]
	public class GelButton : ControlBase
	{
		//****************************************//
		//            Private Variables           //
		//****************************************//
		#region Private Variables

        private bool                 _PushedColorSet   = false;
        private bool                 _ToggleButton     = false;
        private bool                 _Pushed           = false;
        private Image                _Image            = null;
        private ImageList            _ImageList        = null;
        private GelPainter           _Painter          = null;

        private Color                _BaseColor        = Color.LightGreen;
        private Color                _PushedColor      = Color.Empty;
        private int                  _Margin           = -1;
        private bool                 _FloatImage       = true;
        private int                  _ImageIndex       = -1;
        private ContentAlignment     _ImageAlign       = ContentAlignment.MiddleCenter;
        private ContentAlignment     _TextAlign        = ContentAlignment.MiddleCenter;

        private bool                 _Highlighted      = false;
        private bool                 _Down             = false;
        private bool                 _RightDown        = false;

		#endregion
		//****************************************//
		//            Internal Variables          //
		//****************************************//
		#region Internal Variables
		#endregion
		//****************************************//
		//             Protected Variables        //
		//****************************************//
		#region Protected Variables
		#endregion
		//****************************************//
		//               Public Variables         //
		//****************************************//
		#region Public Variables
		#endregion
		//****************************************//
		//            Disposal Implementation     //
		//****************************************//
		#region Disposal Implementation
		#endregion
		//****************************************//
		//           Component Init Code          //
		//****************************************//
		#region Component Init Code
		#endregion
		//****************************************//
		//                Event Hookups           //
		//****************************************//
		#region Event Hookups
		#endregion
		//****************************************//
		//              General Init Code         //
		//****************************************//
		#region General Init Code
        /// <summary>
        /// Creates a styled GelButton.
        /// </summary>
        public GelButton( )
		{
		    // Specify that certain things are ok.
            _Painter = new GelPainter( );
            SetStyle( ControlStyles.Opaque,            true);
            SetStyle( ControlStyles.ResizeRedraw,      true);
            SetStyle( ControlStyles.Selectable,        true);
            SetStyle( ControlStyles.DoubleBuffer,      true);
            SetStyle( ControlStyles.StandardDoubleClick, false);

            // Ensure we can contain decent sizes.
            this.Size  = new Size ( 75, 23 );
        }
        
		#endregion
		//****************************************//
		//           Protected Overridables       //
		//****************************************//
		#region Protected Overridables
        /// <summary>
        /// Called when the size is changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged ( EventArgs e ) {
		    this.Invalidate();
		    base.OnSizeChanged (e);
		}

        /// <summary>
        /// Called when the enabled state changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEnabledChanged ( EventArgs e ) {
		    this.Invalidate();
		    base.OnEnabledChanged (e);
		}

        /// <summary>
        /// Called when the control's font is changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnFontChanged ( EventArgs e ) {
        	this.Invalidate();
            base.OnFontChanged (e);
        }

        /// <summary>
        /// Invalidates when the parent's background color changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnParentBackColorChanged ( EventArgs e ) {
        	this.Invalidate();
            base.OnParentBackColorChanged (e);
        }
		#endregion
		//****************************************//
		//           Property Implementations     //
		//****************************************//
		#region Property Implementations

        /// <summary>
        /// Gets or sets the color of the gel button while it is up.
        /// </summary>
        public Color BaseColor {
            get {
                return _BaseColor;
            }
            set {
                if (value != _BaseColor) {
                    _BaseColor = value;
                    Invalidate();
                }
            }
        }

        protected bool ShouldSerializeBaseColor ( ) {
            return _BaseColor != Color.LightGreen;
        }

        protected void ResetBaseColor ( ) {
            BaseColor = Color.LightGreen;
        }

        protected bool ShouldSerializePushedColor ( ) {
            return _PushedColorSet;
        }
        protected void ResetPushedColor ( ) {
            _PushedColorSet = false;
            _PushedColor = Color.Empty;
            if ( _Pushed ) Invalidate();
        }
        /// <summary>
        /// Gets or sets the color of the gel button while it is in the down position.
        /// </summary>
        public Color PushedColor {
            get {
                return _PushedColor;
            }
            set {
                if (!_PushedColorSet || value != _PushedColor) {
                    _PushedColor = value;
                    _PushedColorSet = true;
                    if (_Pushed) Invalidate();
                }
            }
        }
 
        /// <summary>
        /// Gets or sets whether or not this button is a toggle button, meaning it
        /// retains its position once clicked.
        /// </summary>
        [DefaultValue(false)]
        public bool ToggleButton {
            get {
                return _ToggleButton;
            }
            set {
                _ToggleButton = value;
                if (!value || _Pushed) Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets whether this button is in the toggled position.
        /// </summary>
        [DefaultValue(false)]
        public bool Pushed {
            get {
                return _Pushed;
            }
            set {
                if (value != _Pushed) {
                    _Pushed = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the strict margin the text or image can't cross.
        /// </summary>
        [DefaultValue(-1)]
        public int Margin {
            get {
                return _Margin;
            }
            set {
                if (value != _Margin) {
                    _Margin = value;
                    Invalidate ( );
                }
            }
        }

        /// <summary>
        /// Gets or sets the image contained on the button.
        /// </summary>
        [DefaultValue(null)]
        public Image Image {
            get {
                return _Image;
            }
            set {
                if ( value != _Image ) {
                    _Image = value;
                    Invalidate();
                }
            }
        }
 
        /// <summary>
        /// Gets or sets whether or not the image floats when the mouse is over it.
        /// Only basic icons such as close and minimize should keep this true.
        /// </summary>
        [DefaultValue(true)]
        public bool FloatImage {
            get {
                return _FloatImage;
            }
            set {
                _FloatImage = value;
            }
        }

        /// <summary>
        /// Gets or sets the index in the image list to use.  This will not work unless
        /// the ImageList property is set.
        /// </summary>
        [DefaultValue(-1)]
        public int ImageIndex {
            get {
                return _ImageIndex;
            }
            set {
                if (value != _ImageIndex) {
                    _ImageIndex = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets an image list to use to supply images.
        /// </summary>
        [DefaultValue(null)]
        public ImageList ImageList {
            get {
                return _ImageList;
            }
            set {
                if ( _ImageList != value ) {
                    _ImageList = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the alignment of the image on the button.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleCenter)]
        public ContentAlignment ImageAlign {
            get {
                return _ImageAlign;
            }
            set {
                if (value != _ImageAlign) {
                    _ImageAlign = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the alignment of the text on the button.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleCenter)]
        public ContentAlignment TextAlign {
            get {
                return _TextAlign;
            }
            set {
                if (value != _TextAlign) {
                    _TextAlign = value;
                    Invalidate();
                }
            }
        }


		#endregion
		//****************************************//
		//            Event Implementations       //
		//****************************************//
		#region Event Implementations
        protected override void OnPaintBackground(PaintEventArgs e) {
            // Don't paint; this kills flicker.
        }

        /// <summary>
        /// Invalidates when the background color of the parent changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnParentBackgroundChanged (System.ComponentModel.CancelEventArgs e) {
            Invalidate();
            base.OnParentBackgroundChanged (e);
        }

        /// <summary>
        /// Called to paint the image on the button.
        /// </summary>
        /// <param name="e">The paint event arguments</param>
        /// <param name="textRectangle">The area where the text sits.</param>
        protected virtual void OnPaintImage ( PaintEventArgs e, out RectangleF textRectangle ) {
            // Have the image control do this.
            ControlUtils.DrawImage ( e.Graphics, this.ClientRectangle, _Image, _ImageList, _ImageIndex,
                                     _ImageAlign, _Margin, _Highlighted && _FloatImage,
                                     _Pushed, _Down, out textRectangle );
        }
        /// <summary>
        /// Called to paint the text on the button.
        /// </summary>
        /// <param name="e">The paint event arguments.</param>
        /// <param name="textRectangle">The text bounds.</param>
        protected virtual void OnPaintText ( PaintEventArgs e, RectangleF textRectangle ) {
            ControlUtils.DrawString ( e.Graphics, textRectangle, Text, Font, _TextAlign, _Margin,
                                      _Highlighted, _Pushed, _Down, this.ShowKeyboardCues );
        }

        /// <summary>
        /// Hooks up the paint routine to the OnPaint method.
        /// </summary>
        protected override void OnPaint( PaintEventArgs e )
        {
            // Paint our background.
            this.PaintParentBackground(e);

            // Calculate bubble size.
            float bubbleSize = Math.Max ( Math.Min ( Width, Height) * 0.125f, 4f );

            // Set the gel color
            if ((_Down || _Pushed) ) {
                _Painter.GelColor = (_PushedColorSet ? _PushedColor : _BaseColor);
            } else {
                _Painter.GelColor = _BaseColor;
            }

            // Figure out what we are.            
            _Painter.State = Enabled
                           ? ((_Highlighted ? GelState.Hovered : GelState.Normal)
                             | ((_Down || _Pushed) ? GelState.Pushed : GelState.Normal))
                           : GelState.Disabled;
            
            // Paint.
            _Painter.FillRectangle ( e.Graphics, this.ClientRectangle, bubbleSize, GelStage.All );

            // Paint the Imagery.
            RectangleF textRect;
            OnPaintImage ( e, out textRect );
            OnPaintText  ( e, textRect );

            // Boundary?
            if (this.ShowFocusCues && this.Focused) {
                Rectangle r = ClientRectangle;
                if (_Down || _Pushed)
                    r.Inflate(-1,-1);
                ControlPaint.DrawFocusRectangle ( e.Graphics, r, this.ForeColor, this.BaseColor );
            }
        }

		#region Void Event IO

		#endregion
		#region EventArgs Event IO
        protected override bool ProcessMnemonic( char charCode ) {
            if (!Enabled || !Visible) return false;
            bool rval = IsMnemonic ( charCode, Text );
            if ( rval ) {
                PerformClick();
            }
            return rval;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if ( Enabled && e.KeyData == Keys.Space) {
                _Down = true;
                Invalidate();
                e.Handled = true;
            }
            base.OnKeyDown (e);
        }

        protected override void OnKeyUp(KeyEventArgs e) {
            if ( Enabled && e.KeyData == Keys.Space) {
                _Down = false;
                Invalidate();
                this.PerformClick();
                e.Handled = true;
            }
            base.OnKeyUp (e);
        }

        protected override void OnEnter(EventArgs e) {
            if ( this.ShowFocusCues ) Invalidate();
            base.OnEnter (e);
        }
        protected override void OnLeave(EventArgs e) {
            if ( this.ShowFocusCues ) Invalidate();
            base.OnLeave (e);
        }
        protected override void OnChangeUICues ( UICuesEventArgs e ) {
            Invalidate();
            base.OnChangeUICues (e);
        }
        protected override void OnTextChanged(EventArgs e) {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnMouseEnter ( EventArgs e )
        {
            _Highlighted = true;
            Invalidate();
            base.OnMouseEnter (e);
        }

        protected override void OnMouseLeave ( EventArgs e )
        {
            _Highlighted = false;
            Invalidate();
            base.OnMouseLeave (e);
        }

        public bool RightButtonClick {
            get {
                return _RightDown;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            if ( e.Button == MouseButtons.Left ) {
                _Down = ClientRectangle.Contains(e.X, e.Y);
                _Highlighted = _Down;
                Invalidate();
            }
            base.OnMouseMove (e);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            Focus();
            _Down = e.Button == MouseButtons.Left;
            _RightDown = e.Button == MouseButtons.Right;
            Invalidate();
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            _Down = false;
            Invalidate();
            base.OnMouseUp (e);
        }
        
        protected override void OnClick(EventArgs e) {
            if (_ToggleButton && !_RightDown)
                Pushed = !_Pushed;
            base.OnClick(e);
            _RightDown = false;
        }

        public void PerformClick ( ) {
            this.OnClick ( EventArgs.Empty );
        }
        #endregion
		#endregion

        public override void ApplyColorSettings ( ColorSettings c ) {
            ForeColor = c.NormalTextColor;
            if ( _BaseColor == Color.Crimson ) {
                BaseColor = Color.Crimson;
                ResetPushedColor();
                return;
            }
            if ( _ToggleButton ) {
                BaseColor = c.NormalButtonColor;
                PushedColor = c.PushedButtonColor;
            } else {
                BaseColor = c.ActionButtonColor;
                ResetPushedColor();
            }
        }
	}
}
