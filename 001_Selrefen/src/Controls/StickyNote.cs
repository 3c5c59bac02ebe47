 /*
  * A note-shaped container that hosts a TextBoxSample editor, draws a paper body with curved lower
  * corners over a bottom shadow, and can show a crimson close button in its top-right corner.
  * Mouse tracking over the close rectangle sets _MouseOnClose, which picks the button's hover or
  * pushed look and decides whether a click raises CloseClick or focuses the editor. The editor's
  * key, text, focus and mouse events are forwarded as the note's own. The editor switches between
  * single-line and multiline depending on whether it is empty and focused. Text, SampleText and
  * MaxLength read and write the editor directly.
  */
 using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	[
	CreationDate("11/2/2004"),
	Author(Authors.LorraRel)
	]
	public class StickyNote : ContainerControlBase
	{
		private System.ComponentModel.IContainer components;
		private Selrefen.Controls.TextBoxSample edit;
		private bool _MouseOnClose;
		private EventHandler _CloseClick;
		private GelPainter _Painter = new GelPainter();

		public StickyNote()
		{
			InitializeComponent();

			BackColor = SystemColors.Info;

			// With UserPaint and AllPaintingInWmPaint, and the empty OnPaintBackground, OnPaint
			// does all the drawing. The note itself is not selectable, so focus goes to the
			// editor.
			SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			SetStyle( ControlStyles.Selectable, false );
			BackgroundMode = BackgroundMode.PartiallyTransparent;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )				   
			{
				// Detaches the handlers that InitializeComponent attached, before the base class
				// disposes the child controls.
				edit.KeyDown -= new KeyEventHandler(edit_KeyDown);
				edit.Leave -= new EventHandler(edit_Leave);
				edit.MouseDown -= new MouseEventHandler(edit_MouseDown);
				edit.KeyPress -= new KeyPressEventHandler(edit_KeyPress);
				edit.TextChanged -= new EventHandler(edit_TextChanged);
				edit.MouseUp -= new MouseEventHandler(edit_MouseUp);
				edit.KeyUp -= new KeyEventHandler(edit_KeyUp);
				edit.Enter -= new EventHandler(edit_Enter);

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
			this.edit = new Selrefen.Controls.TextBoxSample();
			this.SuspendLayout();
			// 
			// edit
			// 
			this.edit.BackColor = System.Drawing.Color.LightYellow;
			this.edit.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edit.Location = new System.Drawing.Point(6, 6);
			this.edit.MaxLength = 256;
			this.edit.Name = "edit";
			this.edit.SampleText = null;
			this.edit.TabIndex = 1;
			this.edit.Text = "";
			this.edit.TextChanged += new System.EventHandler(this.edit_TextChanged);
			this.edit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edit_KeyDown);
			this.edit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edit_KeyPress);
			this.edit.KeyUp += new System.Windows.Forms.KeyEventHandler(this.edit_KeyUp);
			this.edit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.edit_MouseDown);
			this.edit.MouseUp += new System.Windows.Forms.MouseEventHandler(this.edit_MouseUp);
			this.edit.Leave += new System.EventHandler(this.edit_Leave);
			this.edit.Enter += new System.EventHandler(this.edit_Enter);
			// 
			// StickyNote
			// 
			this.BackColor = System.Drawing.Color.LightYellow;
			this.Controls.Add(this.edit);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "StickyNote";
			this.Size = new System.Drawing.Size(171, 148);
			this.ResumeLayout(false);

		}
		#endregion

		public string SampleText
		{
			get { return edit.SampleText; }
			set { edit.SampleText = value; }
		}

		public string Text
		{
			get { return edit.Text; }
			set { edit.Text = value; }
		}


		#region Layout

		/// <summary>
		/// Extra horizontal room kept free beside the editor and the body for the close button.
		/// </summary>
		private int CloseButtonMargin
		{
			get
			{	
				if (!_ShowCloseButton)
				{
					return 0;
				}
					return 10;
			}
		}

		void AlignEdit()
		{
			if (edit != null)
			{
				// At the designer size of 171x148 with the close button shown, the editor is
				// placed at 4,5 with size 145x132.
				edit.SetBounds( 4, 5, this.Width - 16 - CloseButtonMargin, this.Height - 16, BoundsSpecified.All);
			}
		}

		/// <summary>
		/// The base layout is not called, so placing the editor is the only layout the note does.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			AlignEdit();
		}


		public int MaxLength
		{
			get { return edit.MaxLength; }
			set { edit.MaxLength = value;}
		}

		#endregion

		#region red button

		private bool _ShowCloseButton = true;

		[DefaultValue(true)]
		public bool ShowCloseButton
		{
			get { return _ShowCloseButton; }
			set 
			{
				if (value!=_ShowCloseButton)
				{
					_ShowCloseButton = value;
					Invalidate();
				}
			}

		}

		private Rectangle CloseRect
		{
			get 
			{
				// A 16x16 square flush with the top-right corner. It does not depend on
				// ShowCloseButton; callers check that flag.
				return new Rectangle( Width-16, 0, 16, 16);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			bool newMouseOnClose = CloseRect.Contains(e.X, e.Y);
			// The button is repainted only when the pointer crosses its edge, not on every move.
			if ( this._ShowCloseButton && newMouseOnClose != _MouseOnClose )
			{
				Invalidate( CloseRect );
			}
			_MouseOnClose = newMouseOnClose;
			base.OnMouseMove (e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if ( _ShowCloseButton && _MouseOnClose )
			{
				Invalidate( CloseRect );
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if ( _ShowCloseButton && _MouseOnClose )
			{
				Invalidate( CloseRect );
				

			}
			// A right-button release opens the note's ContextMenu at the pointer.
			if (e.Button == MouseButtons.Right && this.ContextMenu != null)
			{
				this.ContextMenu.Show (this, new Point(e.X,e.Y));
			}

			base.OnMouseUp (e);
		}


		protected override void OnMouseLeave(EventArgs e)
		{
			if ( _ShowCloseButton && _MouseOnClose) 
			{
				Invalidate( CloseRect );	
			}
			_MouseOnClose = false;
			base.OnMouseLeave (e);
		}

		protected override void OnClick(EventArgs e)
		{
			// A click over the close button raises CloseClick only when there is a subscriber. Any
			// other click, including one on the button with no subscriber, moves focus to the
			// editor.
			if ( _ShowCloseButton && _MouseOnClose && _CloseClick != null)
			{
				_CloseClick( this, e );
			}
			else edit.Focus();
			base.OnClick (e);
		}


		public event EventHandler CloseClick 
		{
			add { _CloseClick = (System.EventHandler)System.Delegate.Combine(_CloseClick, value); }
			remove { _CloseClick = (System.EventHandler)System.Delegate.Remove(_CloseClick, value); }
		}

		protected virtual void OnPaintX(Graphics g, Rectangle area)
		{
			_Painter.GelColor = Color.Crimson;
			int buttonOffset = 0;
			// While the pointer is over the button, holding the left button gives the pushed look
			// with a 1-pixel shift, otherwise the hover look. Away from the button it gets the
			// normal look.
			if (_MouseOnClose) 
			{
				if (Control.MouseButtons == MouseButtons.Left)
				{
					buttonOffset = 1;
					_Painter.State = GelState.Pushed;
				}
				else _Painter.State = GelState.Hovered;
			}
			else _Painter.State = GelState.Normal;

			_Painter.FillRectangle(g, area, 2);

			// The white cross is drawn corner to corner, 3 pixels inside the button.
			area.Inflate(-3, -3);
			area.Offset(buttonOffset, buttonOffset);

			using (Pen p = new Pen(Brushes.White, 2.5f))
			{
				g.DrawLine(p, area.X, area.Y, area.Right-1, area.Bottom-1);
				g.DrawLine(p, area.Right-1, area.Y, area.X, area.Bottom-1);
			}

			_Painter.State = GelState.Pushed;

		}

		#endregion

		protected override void OnPaintBackground(PaintEventArgs e)
		{

		}

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintParentBackground(e);

			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			using( GraphicsPath path = new GraphicsPath())
			{


				using (Brush baseBrush = new SolidBrush( this.BackColor ))
				{


					// a is the angle in degrees whose sine is 0.75, about 48.6. It is the sweep of
					// each lower-corner arc.
					float a = (float)(180 * Math.Asin(0.75)/Math.PI);
					// A shadow strip along the bottom 16 pixels fades from translucent black to
					// transparent. It is painted first so the body is drawn over it.
					Rectangle br = new Rectangle(ClientRectangle.X, (this.Height - 16), (this.Width - 8 - CloseButtonMargin), 16);
					using (LinearGradientBrush b = new LinearGradientBrush(br, Color.FromArgb(80, Color.Black), Color.Transparent, 90))
					{
						e.Graphics.FillRectangle (b, br);
					}

					// The body has a straight top edge and straight sides, plus two arcs of
					// 16-pixel radius near the bottom that pull the lower corners inward. AddArc
					// joins segments with straight lines, and CloseAllFigures joins the end back
					// to the start.
					path.AddLine( ClientRectangle.X, ClientRectangle.Y, ClientRectangle.X + (this.Width - 8 - CloseButtonMargin), ClientRectangle.Y );

					path.AddArc ( ClientRectangle.X + (this.Width - 8 - CloseButtonMargin), ClientRectangle.Y + (this.Height - 33), 32, 32,  180, -a);
					path.AddArc ( ClientRectangle.X + 	0, ClientRectangle.Y +  (this.Height - 33), 32, 32, 180-a,  a);
					path.CloseAllFigures();

					e.Graphics.FillPath( baseBrush, path);
					e.Graphics.DrawPath( Pens.DarkGray, path );
				}
			}

			if (this._ShowCloseButton)
			{
				OnPaintX(e.Graphics, CloseRect);
			}
		}

		public void SelectAll()
		{
			edit.SelectAll();
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			edit.ForeColor = ForeColor;
			base.OnForeColorChanged (e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			edit.BackColor = BackColor;
			Invalidate();
			base.OnBackColorChanged (e);
		}


		// package our events


		void edit_TextChanged( object sender, EventArgs e )
		{
			// if the user backspaces/deletes until he has removed all the text, we need to restore the
			// edit box to single-line editing so that it is properly vertically aligned
			if (Utils.IsEmpty(edit.Text) && !edit.Focused)
			{
				edit.Multiline = false;
			}
			else if (!Utils.IsEmpty(edit.Text))
			{
				edit.Multiline = true;
			}

			// Raises the note's own TextChanged, so subscribers see the editor's edits as changes
			// to the note.
			this.OnTextChanged(e);
		}

		void edit_KeyDown( object sender, KeyEventArgs e )
		{
			this.OnKeyDown( e );
		}

		void edit_KeyPress( object sender, KeyPressEventArgs e )
		{
			this.OnKeyPress(e);
		}

		void edit_KeyUp( object sender, KeyEventArgs e )
		{
			this.OnKeyUp(e);
		}

		bool _HasFocus;

		/// <summary>
		/// The first mouse press after the editor gained focus by a click selects all its text.
		/// Later presses during the same focus leave the selection alone.
		/// </summary>
		void edit_MouseDown(object sender, MouseEventArgs e)
		{
			if (!_HasFocus)
			{
				_HasFocus = true;
				edit.SelectAll();
			}
		}

		private void edit_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && this.ContextMenu != null)
			{
				// Converts the point from editor coordinates to note coordinates through screen
				// coordinates before showing the menu.
				this.ContextMenu.Show (this, PointToClient (edit.PointToScreen( new Point( e.X, e.Y))));
			}
		}

		void edit_Leave(object sender, EventArgs e)
		{
			_HasFocus = false;
			if (Utils.IsEmpty( edit.Text ))
			{
				// Posted with BeginInvoke, so the switch back to single-line runs after the
				// current focus change has been handled.
				BeginInvoke( new MethodInvoker(AsyncResetEdit) );
			}

			this.OnLeave(e);
		}

		private void AsyncResetEdit()
		{
			edit.Multiline = false;
		}

		void edit_Enter(object sender, EventArgs e)
		{
			// Focus that arrives with no mouse button down, as from the keyboard, marks the editor
			// focused, so the next click will not select all. When focus arrives by a click,
			// edit_MouseDown selects all instead.
			if ( Control.MouseButtons == MouseButtons.None )
			{
				_HasFocus = true;
			}

			edit.Multiline = true;
			AlignEdit();

			this.OnEnter(e);
		}

		public override void ApplyColorSettings(ColorSettings c)
		{
			ForeColor = c.NormalTextColor;
			if (c.IsTwoColorScheme)
			{
				// Two-color schemes tint the note with ControlUtils.Mix of white and the accent
				// color at 0.125. Other schemes use the system tooltip background color.
				BackColor = ControlUtils.Mix(Color.White, c.AccentColor, 0.125);
			}
			else
			{
				BackColor = SystemColors.Info;
			}
		}

	}
}
