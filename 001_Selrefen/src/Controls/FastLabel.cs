/*
 * Label control that paints all of itself in OnPaint over the parent's background, either through
 * GDI+ with a shadow or through a DrawText-style helper driven by Win32 flags. It remembers the
 * last width and height requested through SetBoundsCore, so scaling and size recalculation can
 * restore them. It also caches a preferred width and height measured from the text. Text, font and
 * handle changes clear the cached width and call AdjustSize, which resizes only when AutoSize is
 * on or both dimensions are free to change. A matching mnemonic moves focus to the next control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Selrefen.Common;

namespace Selrefen.Controls {
	[CreationDate("10/15/2004")]
	[Author(Authors.LorraRel)]
	public class FastLabel : ControlBase {
		/// <summary>
		/// Last sizes passed to SetBoundsCore for each dimension; they start at zero and ScaleCore
		/// scales them only when non-negative.
		/// </summary>
		private int _RequestedHeight, _RequestedWidth;
		
		private bool _AutoSize, _Multiline, _DrawShadow;
		
		private StringTrimming _Trimming = StringTrimming.EllipsisCharacter;
		
		private bool _UseMnemonic = true;
		
		/// <summary>
		/// -1 means not measured; the height stays -1 for empty text or a free width, and
		/// PreferredHeight then falls back to a font-based value.
		/// </summary>
		private int _PreferredHeight = -1;
		private int _PreferredWidth = -1;
		
		private ContentAlignment _TextAlign = ContentAlignment.MiddleLeft;
		
		public FastLabel() {
			// Opaque, together with the empty OnPaintBackground, means OnPaint must paint
			// everything, starting with the parent's background.
			SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.Opaque | ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.CacheText | ControlStyles.DoubleBuffer,
				true);
			SetStyle(ControlStyles.Selectable, false);
			TabStop = false;
		}
		
		#region painting
		private bool CanChangeWidth {
			get {
				// Dock None with Anchor Top|Left gives true; Anchor Left|Right or Dock Fill gives
				// false.
				return ((Anchor & (AnchorStyles.Left | AnchorStyles.Right)) != (AnchorStyles.Left | AnchorStyles.Right) && Dock == DockStyle.None) || Dock == DockStyle.Left || Dock == DockStyle.Right;
			}
		}

		private bool CanChangeHeight {
			get {
				return ((Anchor & (AnchorStyles.Top | AnchorStyles.Bottom)) != (AnchorStyles.Top | AnchorStyles.Bottom) && Dock == DockStyle.None) || Dock == DockStyle.Top || Dock == DockStyle.Bottom;
			}
		}

		protected override void ScaleCore(float dx, float dy) {
			if(_RequestedHeight >= 0) {
				// Keeps the request in step with scaling: a requested width of 100 with dx 1.25
				// becomes 125 before AdjustSize restores it.
				_RequestedHeight = (int)Math.Round(dy * _RequestedHeight);
			}
			if(_RequestedWidth >= 0) {
				_RequestedWidth = (int)Math.Round(dx * _RequestedWidth);
			}
			base.ScaleCore(dx, dy);
			AdjustSize();
		}

		private void AdjustSize() {
			// Does nothing before the handle exists; OnHandleCreated calls it again.
			if(IsDisposed || !IsHandleCreated) return;
			if(_AutoSize || (CanChangeWidth && CanChangeHeight)) {
				// Ask the control to recalculate its preferred width
				_PreferredWidth = -1;
				// Setting Size re-enters SetBoundsCore, which would overwrite the requested sizes,
				// so they are saved here and restored in finally.
				int requestedH = _RequestedHeight, requestedW = _RequestedWidth;
				try {
					if(_AutoSize) {
						// PreferredWidth is evaluated first, and its remeasure also refreshes the
						// cached height when the width is fixed.
						Size = new Size(PreferredWidth, PreferredHeight);
					} else {
						Size = new Size(requestedW, requestedH);
					}
				} finally {
					_RequestedHeight = requestedH;
					_RequestedWidth = requestedW;
				}
			}
		}
		
		private StringFormat CreateStringFormat() {
			// Used only on the shadow path; it carries the same mnemonic, wrapping and trimming
			// choices as GetFormatFlags.
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);
			ControlUtils.AlignText(format, _TextAlign);
			
			if(!_UseMnemonic) format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			else if(ShowKeyboardCues) format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			else format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Hide;
			
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			if(!_Multiline) format.FormatFlags |= StringFormatFlags.NoWrap;
			format.Trimming = _Trimming;

			return format;
		}

		/// <summary>
		/// With calc set, for measuring, no ellipsis flag is added, so the full text width is
		/// measured, and external leading is included.
		/// </summary>
		private Win32.DrawTextFlags GetFormatFlags(bool calc) {
			Win32.DrawTextFlags result = ControlUtils.AlignText(_TextAlign, true);
			
			if(!_UseMnemonic) result |= Win32.DrawTextFlags.DT_NOPREFIX;
			else if(!ShowKeyboardCues) result |= Win32.DrawTextFlags.DT_HIDEPREFIX;
			
			if(_Multiline) {
				result &= ~Win32.DrawTextFlags.DT_SINGLELINE;
				result |= Win32.DrawTextFlags.DT_WORDBREAK;
			} else if(!calc) switch(_Trimming) {
				case StringTrimming.EllipsisCharacter:
					result |= Win32.DrawTextFlags.DT_END_ELLIPSIS;
					break;
				case StringTrimming.EllipsisWord:
					result |= Win32.DrawTextFlags.DT_WORD_ELLIPSIS;
					break;
				case StringTrimming.EllipsisPath:
					result |= Win32.DrawTextFlags.DT_PATH_ELLIPSIS;
					break;
			}
			
			if(calc) result |= Win32.DrawTextFlags.DT_EXTERNALLEADING;
			
			return result;
		}

		protected override void OnPaintBackground(PaintEventArgs e) {
			// nop
		}

		protected override void OnPaint(PaintEventArgs e) {
			PaintParentBackground(e);
			if(_DrawShadow) {			
				// Disabled labels draw in ControlDark on both paths.
				using(SolidBrush b = new SolidBrush(Enabled ? ForeColor : SystemColors.ControlDark)) {
					using(StringFormat format = CreateStringFormat()) {
						ControlUtils.DrawStringWithShadow(e.Graphics, Text, Font, b, ClientRectangle, format, 2, false);
					}
				}
			} else {
				ControlUtils.DrawString(e.Graphics, 
					Text, Font, Enabled ? ForeColor : SystemColors.ControlDark,
					Color.Transparent, ClientRectangle,
					GetFormatFlags(false));
			}
		}
		#endregion

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified) {
			// Records a request only for the dimensions named in specified.
			if((specified & BoundsSpecified.Height) != 0) _RequestedHeight = height;
			if((specified & BoundsSpecified.Width) != 0) _RequestedWidth = width;

			Rectangle rect = Bounds;
			// With AutoSize on, a dimension that is changing and free to change is replaced by the
			// preferred value; one that equals the current size passes through.
			if(_AutoSize && height != rect.Height && CanChangeHeight) height = PreferredHeight;
			if(_AutoSize && width != rect.Width && CanChangeWidth) width = PreferredWidth;
			
			base.SetBoundsCore(x, y, width, height, specified);
		}

		protected override void OnTextChanged(EventArgs e) {
			// The cache is cleared before AdjustSize so the new text is what gets measured.
			_PreferredWidth = -1;
			AdjustSize();
			Invalidate();
			base.OnTextChanged(e);
		}

		protected override void OnFontChanged(EventArgs e) {
			_PreferredWidth = -1;
			AdjustSize();
			Invalidate();
			base.OnFontChanged(e);
		}

		protected override void OnHandleCreated(EventArgs e) {
			_PreferredWidth = -1;
			AdjustSize();
			Invalidate();
			base.OnHandleCreated(e);
		}

		#region Properties

		[DefaultValue(false)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool AutoSize {
			get {
				return _AutoSize;
			}
			set {
				if(value != _AutoSize) {
					_AutoSize = value;
					AdjustSize();
				}
			}
		}

		[DefaultValue(false)]
		public bool Multiline {
			get {
				return _Multiline;
			}
			set {
				if(value != _Multiline) {
					_Multiline = value;
					AdjustSize();
					Invalidate();
				}
			}
		}

		[DefaultValue(StringTrimming.EllipsisCharacter)]
		public StringTrimming Trimming {
			get {
				return _Trimming;
			}
			set {
				if(value != _Trimming) {
					_Trimming = value;
					AdjustSize();
					Invalidate();
				}
			}
		}

		[DefaultValue(true)]
		public bool UseMnemonic {
			get {
				return _UseMnemonic;
			}
			set {
				if(value != _UseMnemonic) {
					_UseMnemonic = value;
					Invalidate();
				}
			}
		}

		// focus next control
		protected override bool ProcessMnemonic(char charCode) {
			// Declines when mnemonics are off, the character is not the mnemonic in Text, or the
			// label is disabled or hidden.
			if(!_UseMnemonic || !Control.IsMnemonic(charCode, Text) || !Enabled || !Visible) return false;
			Control parent = Parent;
			// Selects the next control going forward, including controls that are not tab stops,
			// searching nested containers without wrapping.
			if(parent != null && parent.SelectNextControl(this, true, false, true, false)) {
				if(!parent.ContainsFocus) parent.Focus();
				else {
					Form f = parent.FindForm();
					if(f != null) {
						GelButton button = f.ActiveControl as GelButton;
						// When the parent already had focus and the control now active is a toggle
						// GelButton, the mnemonic also flips its pushed state.
						if(button != null && button.ToggleButton) button.Pushed = !button.Pushed;
					}
				}
			}
			// Returns true even when no control was selected, so the key counts as handled.
			return true;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual int PreferredHeight {
			get {
				// The measured height is used only when the width is fixed. Otherwise FontHeight
				// 13 gives 16, or 19 with a shadow.
				if(!CanChangeWidth) {
					if(_PreferredHeight == -1) RecalcPreferredSize();
					if(_PreferredHeight > -1) return _PreferredHeight;
				}
				return FontHeight + (_DrawShadow ? 6 : 3);
			}
		}

		private void RecalcPreferredSize() {
			if(IsDisposed) return;
			string text = Text;
			// Empty text gives width 0 and leaves height to the font-based fallback.
			if(text == "") {
				_PreferredWidth = 0;
				_PreferredHeight = -1;
				return;
			}
			using(Graphics g = CreateGraphics()) {
				// With a fixed width the text is wrapped at the current width to find its height;
				// with a free width it is measured unconstrained, plus 3 pixels for a shadow, and
				// the cached height is left as is.
				if(!CanChangeWidth) { // Only care about height in this case
					_PreferredWidth = Width;
					Size size = ControlUtils.MeasureString(g, text, Font, new Size(Width, Font.Height), GetFormatFlags(true) | Win32.DrawTextFlags.DT_WORDBREAK);
					_PreferredHeight = size.Height + (_DrawShadow ? 6 : 3);
				} else { // Calculate the size given infinite constraints
					Size size = ControlUtils.MeasureString(g, text, Font, Size.Empty, GetFormatFlags(true));
					_PreferredWidth = size.Width + (_DrawShadow ? 3 : 0);
				}
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int PreferredWidth {
			get {
				// Stays cached until text, font, handle creation or AdjustSize resets it to -1.
				if(_PreferredWidth > -1) return _PreferredWidth;
				RecalcPreferredSize();
				return _PreferredWidth;
			}
		}

		[DefaultValue(ContentAlignment.MiddleLeft)]
		public ContentAlignment TextAlign {
			get {
				return _TextAlign;
			}
			set {
				// Only repaints; alignment does not change the measured size.
				if(value != _TextAlign) {
					_TextAlign = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(false)]
		public bool DrawShadow {
			get {
				return _DrawShadow;
			}
			set {
				if(value != _DrawShadow) {
					_DrawShadow = value;
					AdjustSize();
					Invalidate();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(false)]
		[Browsable(false)]
		public new bool TabStop {
			get {
				return base.TabStop;
			}
			set {
				base.TabStop = value;
			}
		}
		#endregion

		public override void ApplyColorSettings(ColorSettings c) {
			// Only the foreground color is taken from the settings.
			ForeColor = c.NormalTextColor;
		}
	}
}
