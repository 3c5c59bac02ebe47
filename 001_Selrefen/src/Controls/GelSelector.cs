/*
 * Implements a compact owner-drawn selector that shows one item of a list at a time, with two
 * small triangles at the right edge for stepping backward and forward. GelItem holds one entry's
 * text, image and tag, and reports edits to the GelItemCollection that owns it. The collection
 * repaints the selector only when the edited item is the current selection. GelSelector keeps the
 * current item and moves it with SelectPrevious and SelectNext in response to arrow keys, the
 * wheel and clicks, raising SelectedChanged. The triangles' hit areas are computed during painting
 * and reused by the mouse handlers, so hit testing follows the last paint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Resources;
using System.Windows.Forms;

using Selrefen.Common;

namespace Selrefen.Controls
{
	public class GelItem : IComparable
	{
		/// <summary>
		/// Set by the collection on add or insert and cleared on remove or clear; while it is null,
		/// edits notify nobody.
		/// </summary>
		internal GelItemCollection _Owner;
		string _Text;
		Image _Image;
		object _Tag;

		public GelItem() {}
		public GelItem(string text, Image image)
		{
			_Text = text;
			_Image = image;
		}

		/// <summary>
		/// Forwards an edit to the owning collection, which repaints the selector only if this item
		/// is selected.
		/// </summary>
		protected void Changed()
		{
			if (_Owner != null) {
				_Owner.Changed(this);
			}
		}

		public string Text {
			get { return _Text; }
			set {
				if(value != _Text) {
					_Text = value;
					Changed();
				}
			}
		}

		public Image Image {
			get { return _Image; }
			set {
				// Compares references, so assigning a different Image object counts as a change
				// and repaints, even if it looks the same.
				if ((object)value != (object)_Image) {
					_Image = value;
					Changed();
				}
			}
		}

		/// <summary>
		/// Not routed through Changed, since the tag is never drawn.
		/// </summary>
		public object Tag {
			get { return _Tag; }
			set { _Tag = value; }
		}

		/// <summary>
		/// Used by Sort. Casting throws for a non-GelItem argument, and string.Compare orders a
		/// null text before any string.
		/// </summary>
		public int CompareTo(object obj)
		{
			return string.Compare(_Text, ((GelItem)obj)._Text);
		}
	}

	[DefaultEvent("SelectedChanged")]
	[DefaultProperty("PrimaryColor")]
	[Author( Authors.LorraRel )]
	[CreationDate( "1/14/2005" )]
	public class GelSelector : ControlBase
	{
		///////////////////////////
		// Data Members
		///////////////////////////

		private GelItemCollection _Items;
		/// <summary>
		/// Current item, or null when nothing is selected. The collection resets it when the
		/// selected member is removed or the list is cleared.
		/// </summary>
		private GelItem _Selected;

		private Color _PrimaryColor = Color.CornflowerBlue;
		private Color _HighlightColor = Color.Orange;
		private Color _BaseColor = Color.LightGreen;
		private int _RoundRadius = 8;
		private GelPainter _Painter = new GelPainter();
		private bool _InLeftArrow;
		private bool _InRightArrow;
		/// <summary>
		/// Bounds of the top and bottom triangles from the last paint. They stay empty until the
		/// first paint, so mouse hit testing finds nothing before then.
		/// </summary>
		private RectangleF _LeftArrow;
		private RectangleF _RightArrow;
		private float margin = 12;

		public GelSelector()
		{
			Size = new Size(50, 23);

			// ResizeRedraw matters because the triangle geometry depends on Width and Height, so
			// the whole control must repaint on resize.
			SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			// With standard double click off, a quick second click raises Click again, so rapid
			// clicks on a triangle keep stepping.
			SetStyle( ControlStyles.StandardDoubleClick, false );

			_Items = new GelItemCollection( this );
		}

		///////////////////////////
		// Public Properties
		///////////////////////////

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public string Text {
			// Redeclared so the designer shows and serializes Text, which is drawn when no item is
			// selected.
			get { return base.Text; }
			set { base.Text = value; }
		}

		public Color PrimaryColor {
			get { return _PrimaryColor; }
			set {
				if(value != _PrimaryColor) {
					_PrimaryColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// ShouldSerialize and Reset methods follow the designer naming convention: the value is
		/// written out only when it differs from the default.
		/// </summary>
		private bool ShouldSerializePrimaryColor()
		{
			return _PrimaryColor != Color.CornflowerBlue;
		}

		private void ResetPrimaryColor()
		{
			_PrimaryColor = Color.CornflowerBlue;
		}

		public Color HighlightColor {
			get { return _HighlightColor; }
			set {
				if(value != _HighlightColor) {
					_HighlightColor = value;
					Invalidate();
				}
			}
		}

		private bool ShouldSerializeHighlightColor()
		{
			return _HighlightColor != Color.Orange;
		}

		private void ResetHighlightColor()
		{
			_HighlightColor = Color.Orange;
		}

		public Color BaseColor {
			get { return _BaseColor; }
			set {
				// Unlike the other colors, this setter repaints even when the value is unchanged,
				// and it pushes the color into the painter used for the gel fill.
				_BaseColor = value;
				_Painter.GelColor = _BaseColor;
				Invalidate();
			}
		}

		protected bool ShouldSerializeBaseColor()
		{
			return _BaseColor != Color.LightGreen;
		}

		protected void ResetBaseColor()
		{
			// Goes through the property so the painter and the display both pick up the default.
			BaseColor = Color.LightGreen;
		}

		public GelItemCollection Items {
			get { return _Items; }
		}

		public int SelectedIndex {
			// IndexOf(null) returns -1, so no selection reads as -1.
			get { return _Items.IndexOf( _Selected ); }
			set {
				// Any out-of-range index other than -1 falls back to the first item. With three
				// items, setting 5 or -2 selects item 0, while -1 or an empty list clears the
				// selection.
				if( value == -1 || _Items.Count == 0 ) {
					Selected = null;
				}
				else if( value < 0 || value >= _Items.Count ) {
					Selected = _Items[ 0 ];
				}
				else {
					Selected = _Items[ value ];
				}
			}
		}

		public GelItem Selected {
			get { return _Selected; }
			set
			{
				if (value != _Selected)
				{
					// SelectedChanged is raised only on an actual change, before the repaint is
					// requested.
					_Selected = value;
					OnSelectedChanged( EventArgs.Empty );
					Invalidate();
				}
			}
		}

		public event EventHandler SelectedChanged;
		protected virtual void OnSelectedChanged( EventArgs e ) {
			if( SelectedChanged != null ) {
				SelectedChanged( this, e );
			}
		}

		///////////////////////////
		// Public Methods
		///////////////////////////

		public void SelectPrevious()
		{
			// Wraps from index 0 to the last item. With no selection, i is -1, so -2 is out of
			// range and the setter picks item 0, or null if the list is empty.
			int i = SelectedIndex;

			if( i == 0 ) {
				SelectedIndex = _Items.Count - 1;
			}
			else {
				SelectedIndex = i - 1;
			}
		}

		public void SelectNext()
		{
			// Wraps from the last item to 0. With an empty list, -1 equals Count - 1, so index 0
			// is requested and the setter clears the selection.
			int i = SelectedIndex;

			if( i == _Items.Count - 1 ) {
				SelectedIndex = 0;
			}
			else {
				SelectedIndex = i + 1;
			}
		}

		[DefaultValue(8)]
		public int RoundRadius {
			get { return _RoundRadius; }
			set {
				if(value != _RoundRadius) {
					_RoundRadius = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// The hover flags pick each triangle's highlight color and the direction a click steps.
		/// The setters repaint only on a change.
		/// </summary>
		private bool InLeftArrow {
			get { return _InLeftArrow; }
			set {
				if (value != _InLeftArrow)
				{
					_InLeftArrow = value;
					Invalidate();
				}
			}
		}

		private bool InRightArrow {
			get { return _InRightArrow; }
			set {
				if (value != _InRightArrow)
				{
					_InRightArrow = value;
					Invalidate();
				}
			}
		}

		protected override bool IsInputKey( Keys keyData )
		{
			// Up and Down must count as input keys; otherwise they go to focus navigation and
			// OnKeyDown never sees them.
			switch( keyData ) {
				case Keys.Up:
				case Keys.Down:
					return true;

				default:
					return base.IsInputKey( keyData );
			}

		}

		///////////////////////////
		// Protected Methods
		///////////////////////////

		protected override void OnKeyDown( KeyEventArgs e )
		{
			switch( e.KeyData ) {
				case Keys.Up:
					SelectPrevious();
					break;
				case Keys.Down:
					SelectNext();
					break;
			}

			base.OnKeyDown( e );
		}

		protected override void OnTextChanged( EventArgs e )
		{
			Invalidate();

			base.OnTextChanged( e );
		}

		protected override void OnMouseWheel( MouseEventArgs e )
		{
			// A positive delta (wheel turned away from the user) steps backward; a zero delta does
			// nothing.
			if( e.Delta > 0 ) {
				SelectPrevious();
			}
			else if( e.Delta < 0 ) {
				SelectNext();
			}

			base.OnMouseWheel( e );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			// Hit tests against the triangle bounds saved by the last OnPaint.
			InLeftArrow  = _LeftArrow.Contains((float) e.X,  (float) e.Y );
			InRightArrow = _RightArrow.Contains((float) e.X,  (float) e.Y);

			base.OnMouseMove( e );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			// Takes keyboard focus on mouse down, so the arrow keys and the focus cue work
			// afterward.
			Focus();

			base.OnMouseDown( e );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			InLeftArrow = InRightArrow = false;

			base.OnMouseLeave( e );
		}

		protected override void OnClick( EventArgs e )
		{
			// Relies on the hover flags from OnMouseMove. The top triangle wins if both flags are
			// set.
			if( _InLeftArrow ) {
				SelectPrevious();
			}
			else if( _InRightArrow ) {
				SelectNext();
			}

			base.OnClick( e );
		}

		protected override void OnEnter( EventArgs e )
		{
			// Focus changes alter the drawing only when focus cues are shown.
			if( ShowFocusCues ) {
				Invalidate();
			}

			base.OnEnter( e );
		}

		protected override void OnLeave( EventArgs e )
		{
			if( ShowFocusCues ) {
				Invalidate();
			}

			base.OnLeave( e );
		}

		protected override void OnChangeUICues( UICuesEventArgs e )
		{
			Invalidate();
			base.OnChangeUICues( e );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintParentBackground( e );

			// Caps rounding at half the shorter side less 1. At 50x23 the cap is 10.5, so the
			// default radius of 8 is used.
			float radius = Math.Min( Math.Min( Width, Height ) * 0.5f - 1, _RoundRadius );

			// Fill in base
			_Painter.GelColor = _BaseColor;
			_Painter.State = GelState.Normal;
			_Painter.FillRectangle( e.Graphics, ClientRectangle, radius );

			Graphics g = e.Graphics;

			Point p = PointToClient( Control.MousePosition );

			// The triangles are gray unless the control is enabled and there is more than one
			// item; hover highlighting also needs more than one item.
			bool enabled = _Items.Count > 1;

			using (Brush b = new SolidBrush(Enabled && enabled ? _PrimaryColor : Color.Gray))
			using (Brush hb = new SolidBrush(_HighlightColor))
			using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
			using (Brush strBrush = new SolidBrush(ForeColor))
			{
				float x, y;
				float th, tw;

				g.SmoothingMode = SmoothingMode.AntiAlias;

				// At the default height of 23: th = 6.5, tw = 5.525 and the half-width x = 2.7625.
				th = Math.Min((Height - 10) / 2f, 12f);
				tw = th * 0.85f;

				x = tw * 0.5f;
				// Centers both triangles plus a 2-pixel gap vertically. (23 - 13 - 2) / 2 = 4, so
				// the top triangle spans y 4 to 10.5 and the bottom one spans 12.5 to 19.
				y = (float)Math.Max((Height - 2 * th - 2) / 2, 0);

				int shift = 6;

				// Left arrow
				{
					using (GraphicsPath path = new GraphicsPath())
					{
						// Apex up, inset by shift from the right edge; the bottom path mirrors it
						// with the apex down.
						PointF[] pts =
						{
							new PointF(Width - shift - x, y),
							new PointF(Width - shift, y + th),
							new PointF(Width - shift - tw, y + th)
						};
						path.AddLines(pts);
						path.CloseAllFigures();

						// Hit testing uses the bounding box rather than the triangle itself, so
						// the corners beside the slanted edges also count.
						_LeftArrow = path.GetBounds();

						if (enabled && _LeftArrow.Contains(p))
							g.FillPath( hb, path );
						else
							g.FillPath(b, path);
					}

					margin = (shift * 2) + tw;
				}

				// Right arrow
				{
					using (GraphicsPath path = new GraphicsPath())
					{
						PointF[] pts =
						{
							new PointF(Width - shift - x, Height - y),
							new PointF(Width - shift, Height - y - th),
							new PointF(Width - shift - tw, Height - y - th)
						};
						path.AddLines(pts);
						path.CloseAllFigures();

						_RightArrow = path.GetBounds();

						if ( enabled && _RightArrow.Contains(p) )
							g.FillPath( hb, path );
						else
							g.FillPath( b, path);
					}
				}

				// Point in small text area in the center between the arrows
				RectangleF r = new RectangleF(0,0,Width - shift * 3 - tw - 2, Height);

				// The text area lies left of the triangle column, Width - 3 * shift - tw - 2 wide.
				// A selected item's text replaces the control's own Text.
				string text = (_Selected == null) ? Text : _Selected.Text;
				if(_Selected != null && _Selected.Image != null) {
					// Any exception while drawing the image is swallowed, so the text and focus
					// cue still paint.
					try {
						Image image = _Selected.Image;

						// An image more than 8 pixels shorter than the control is drawn at its
						// natural size; otherwise it is scaled into a square of side Height - 8.
						if (Height > image.Height + 8)
						{
							if (Utils.IsEmpty(text))
							{
								Rectangle ir = new Rectangle(shift, 0,
									image.Width, image.Height);

								// Without text, the image is centered in the area left of the
								// triangles.
								ir.Offset((Width - shift * 3 - (int)tw - ir.Width) / 2, (Height - ir.Height) / 2);
								e.Graphics.DrawImage(image, ir, 0,0,image.Width,image.Height, GraphicsUnit.Pixel);
							}
							else
							{
								// The helper receives the text area and returns it through the out
								// parameter as r, which the text drawing below then uses.
								ControlUtils.DrawImage(e.Graphics, r, image, null, 0,
									ContentAlignment.MiddleLeft, shift, false, false, false, out r);
							}
						}
						else
						{
							// Example: at height 23 with text, the image is a 15-pixel square at
							// (10, 4), and the text area then starts at x = 23.
							int size = Height - 8;
							if (size > 4)
							{
								Rectangle ir = new Rectangle(shift, 4, size, size);
								if (Utils.IsEmpty(text))
									ir.Offset((Width - shift * 3 - (int)tw - size) / 2, 0);
								else
									ir.Offset(4, 0);

								e.Graphics.DrawImage(image, ir, 0,0,image.Width,image.Height, GraphicsUnit.Pixel);

								r.X += size + 8;
								r.Width -= (size + 8);
							}
						}
					}
					catch {}
				}

				// Now printany text
				if (!Utils.IsEmpty(text))
				{
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					format.Trimming = StringTrimming.EllipsisCharacter;

					// Single-line mode, which vertical centering needs, is used only when the text
					// contains no CR or LF.
					Win32.DrawTextFlags newLine = (
						( text.IndexOfAny( new char[] { '\r', '\n' } ) >= 0 ) ?
							0 : Win32.DrawTextFlags.DT_SINGLELINE );

					ControlUtils.DrawString(e.Graphics,
						text, Font, ForeColor, Color.Transparent, Rectangle.Round(r),
						Win32.DrawTextFlags.DT_CENTER | Win32.DrawTextFlags.DT_END_ELLIPSIS |
						Win32.DrawTextFlags.DT_VCENTER | newLine);
				}

				// The focus rectangle covers the whole client area.
				if (Focused && ShowFocusCues)
				{
					Rectangle rr = ClientRectangle;
					ControlPaint.DrawFocusRectangle(e.Graphics, rr, ForeColor, PrimaryColor);
				}
			}
		}

		/// <summary>
		/// Goes through the property setters, so each change requests a repaint.
		/// </summary>
		public override void ApplyColorSettings( ColorSettings c )
		{
			ForeColor = c.NormalTextColor;
			BaseColor = c.NormalButtonColor;
			PrimaryColor = c.SelectionColor;
			HighlightColor = c.HighlightColor;
		}
	}

	///////////////////////////
	// GelItemCollection
	///////////////////////////

	public class GelItemCollection : System.Collections.CollectionBase
	{
		private GelSelector _Owner;

		internal GelItemCollection( GelSelector owner )
		{
			_Owner = owner;
		}

		/// <summary>
		/// Returns the new item, while the other overload returns an index.
		/// </summary>
		public GelItem Add( string text )
		{
			GelItem i = new GelItem( text, null );
			Add( i );
			return i;
		}

		public int Add( GelItem item )
		{
			// Adding the same instance twice returns its existing index instead of storing a
			// duplicate.
			int i = IndexOf(item);
			if(i >= 0) {
				return i;
			}

			// InnerList.Add skips the CollectionBase hooks, so the owner is set here, and
			// OnValidate and OnInsert do not run.
			item._Owner = this;
			return InnerList.Add( item );
		}

		public void Remove( GelItem item )
		{
			item._Owner = null;
			// InnerList.Remove skips OnRemoveComplete, so the selection is repaired directly.
			InnerList.Remove( item );
			SelectValid( item );
		}

		public void Sort()
		{
			// Orders by GelItem.CompareTo. The selection is held by reference, so SelectedIndex
			// follows the item to its new position.
			InnerList.Sort();
		}

		public GelItem this[ int index ]
		{
			get { return ( GelItem )InnerList[ index ]; }
		}

		public bool Contains( GelItem item )
		{
			return InnerList.Contains( item );
		}

		public int IndexOf( GelItem item )
		{
			return InnerList.IndexOf( item );
		}

		private void SelectValid( object value )
		{
			// Acts only when the departed item was selected: it selects the first remaining item
			// or clears the selection.
			if( value == _Owner.Selected ) {
				if( Count > 0 ) {
					_Owner.SelectedIndex = 0;
				}
				else {
					_Owner.Selected = null;
				}
			}
		}

		protected override void OnInsert( int index, object value )
		{
			((GelItem)value)._Owner = this;
			// Reached by Insert and the IList paths, which bypass Add, so no duplicate check
			// applies here.
			base.OnInsert( index, value );
		}

		protected override void OnClear()
		{
			// Owner links are cut before the list empties, so later edits to former items notify
			// nobody.
			foreach( GelItem i in InnerList ) {
				i._Owner = null;
			}

			base.OnClear();
		}

		protected override void OnClearComplete()
		{
			// Clearing drops the selection and raises SelectedChanged if an item was selected.
			_Owner.Selected = null;

			base.OnClearComplete();
		}

		protected override void OnRemoveComplete( int index, object value )
		{
			// Reached by RemoveAt and IList.Remove, which do not pass through Remove above.
			SelectValid( value );

			base.OnRemoveComplete( index, value );
		}

		protected override void OnValidate( object value )
		{
			// Guards the IList paths, where any object can be passed in.
			if( value is GelItem == false ) {
				throw new Exception("Only GelItems allowed in this collection.");
			}

			base.OnValidate( value );
		}

		internal void Changed( GelItem item )
		{
			// Only the displayed item needs a repaint.
			if( item == (GelItem)_Owner.Selected ) {
				_Owner.Invalidate();
			}
		}

	}

}
