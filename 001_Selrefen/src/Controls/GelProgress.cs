/*
 * Draws a rounded gel-style progress bar with GelPainter in three layers: a full-width track, an
 * optional secondary fill for SecondaryValue, and a primary fill whose width is proportional to
 * Value within Minimum..Maximum. The Minimum, Maximum and Value setters keep Minimum <= Value <=
 * Maximum by clamping or pushing one another. Each effective change invalidates the control. The
 * parent's background is painted first, so the area outside the rounded corners shows what lies
 * beneath.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	[
		Author(Authors.LorraRel),
		CreationDate("9/27/2004")
	] 
	public class GelProgress : ControlBase
	{
		#region Constructors

		public GelProgress()
		{
			// Opaque, together with the empty OnPaintBackground, leaves all background drawing to
			// OnPaint. DoubleBuffer makes ControlBase.HandlePaint render through an off-screen
			// bitmap.
			SetStyle( ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );
			
			_Painter = new GelPainter();
			BackColor = SystemColors.Control;
			_GelBackColor = Color.Silver;
			_GelColor = Color.LightGreen;
			Size = new Size(100, 17);
		}

		/// <summary>
		/// Hidden from the property grid and not serialized by the designer.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		#endregion

		private GelPainter _Painter;

		#region Painting
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			// don't paint background
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintParentBackground( e );

			// The corner radius is a quarter of the smaller side, so the default 100x17 bar gets
			// 4.25.
			float buttonRadius = (float)Math.Min ( Height, Width ) * 0.25f;

			//	this is the full area of the progress bar
			RectangleF boundsRect = ClientRectangle;

			//	this is the part that represents the current value
			RectangleF buttonRect = ButtonRect;


			//	draw the background which represents the values outside of the current maximum
			//	minimum range
			_Painter.GelColor = _GelBackColor;
			_Painter.State = GelState.Normal;
			_Painter.FillRectangle( e.Graphics, boundsRect, buttonRadius, GelStage.Background | GelStage.BackLight | GelStage.Outline );

			//	draw the secondary color in if enabled
			if ( this._ShowSecondary ) 
			{
				// The secondary width is proportional to SecondaryValue: a bar 200 pixels wide
				// with range 0..100 and SecondaryValue 50 gives 100.
				boundsRect.Width = (int) Math.Round ( boundsRect.Width * ( _SecondaryValue - _Minimum ) / ( _Maximum - _Minimum) );
			
				// A secondary fill narrower than two corner radii is not drawn.
				if ( boundsRect.Width > buttonRadius * 2)
				{
					_Painter.GelColor = _SecondaryColor;
					_Painter.State = GelState.Normal;
					_Painter.FillRectangle( e.Graphics, boundsRect, buttonRadius, GelStage.All );
				}
			}

			// At Value == Minimum the fill would have zero width, so nothing is drawn.
			if ( _Value > _Minimum )
			{
				_Painter.GelColor = _GelColor;
				_Painter.State = GelState.Normal;

				_Painter.FillRectangle( e.Graphics, buttonRect, buttonRadius );
			}
		}
		#endregion
	
		#region Button geometry

		private RectangleF ButtonRect
		{
			// With width 200, range 0..100 and Value 30, the scale is 2 and the fill is 60 pixels
			// wide at full height.
			get { return new RectangleF( 0, 0, this.ButtonScale*(_Value - _Minimum), this.Height ); }
		}

		private float ButtonScale
		{
			get
			{
				//	can't scale if we have no room
				if ( Width == 0 || Height == 0 || _Minimum == _Maximum )
				{
					return 1.0f;
				}
				return (float)Width / (float)(_Maximum - _Minimum);
			}
		}
		#endregion

		#region Gel Color

		private Color _GelColor;

		public Color GelColor
		{
			set { if ( value!=_GelColor ) 
				  {
					  _GelColor = value;
					  Invalidate();
				  }
			}
			get { return _GelColor; }
		}

		#endregion

		#region GelBackColor

		private Color _GelBackColor;

		public Color GelBackColor
		{
			set 
			{ 
				if ( value!=_GelBackColor ) 
				{
					_GelBackColor = value;
					Invalidate();
				}
			}
			get { return _GelBackColor; }
		}

		#endregion

		#region SecondaryColor

		private Color _SecondaryColor;

		public Color SecondaryColor
		{
			set { if ( value!=_SecondaryColor ) 
				{
					_SecondaryColor = value;
					Invalidate();
				}
			}
			get { return _SecondaryColor; }
		}

		[DefaultValue(0d)]
		public double SecondaryValue
		{
			set 
			{
				// Clamped into Minimum..Maximum. A change repaints only while the secondary fill
				// is shown.
				if ( value < _Minimum )
				{
					value = _Minimum;
				}

				if ( value > _Maximum )
				{
					value = _Maximum;
				}

				if ( value != _SecondaryValue )
				{
					_SecondaryValue = value;

					if ( _ShowSecondary ) 
					{
						Invalidate();
					}
				}
			}

		
			get { return _SecondaryValue; }
		}

		private double _SecondaryValue;

		[DefaultValue(false)]
		public bool ShowSecondary
		{
			set 
			{
				if ( value != _ShowSecondary )
				{
					_ShowSecondary = value;
					Invalidate();
				}
			}
			
			get { return _ShowSecondary; }
		}

		private bool _ShowSecondary;
		#endregion

		#region Minimum

		private long _Minimum;

		[DefaultValue(0L)]
		public long Minimum
		{
			set 
			{ 
				if (value!=_Minimum ) 
				{
					_Minimum = value;
					// Raising Minimum above Maximum drags Maximum up with it. Value is then raised
					// through its own setter so it stays in range.
					if (value > _Maximum) 
					{
						_Maximum = value;
					}

					if ( Value < _Minimum) 
					{
						Value = _Minimum;
					}
					Invalidate();
				}
			}
			get { return _Minimum; }
		}

		#endregion

		#region Maximum

		private long _Maximum = 100;

		[DefaultValue(100L)]
		public long Maximum
		{
			set 
			{ 
				if (value!=_Maximum ) 
				{
					_Maximum = value;
					// Mirrors Minimum: lowering Maximum below Minimum drags Minimum down, and
					// Value is lowered through its setter.
					if (value < _Minimum )
					{
						_Minimum = value;
					}

					if ( Value > _Maximum )
					{
						Value = _Maximum;
					}


					Invalidate();
				}
			}
			get { return _Maximum; }
		}

		#endregion

		#region Value

		private long _Value;


		[DefaultValue(0L)]
		public long Value
		{
			set 
			{
				// Out-of-range values are clamped, not rejected: 150 with Maximum 100 becomes 100.
				if ( value < _Minimum )
				{
					value = _Minimum;
				}

				if ( value > _Maximum )
				{
					value = _Maximum;
				}

				if ( value != _Value )
				{
					_Value = value;
					Invalidate();
				}
			}
			get { return _Value; }
		}
		#endregion

		public override void ApplyColorSettings(ColorSettings c)
		{
			GelBackColor = c.SliderBaseColor;
			SecondaryColor = c.SliderBaseColor;
			// Two-color schemes fill with the accent color and others with the action button
			// color. The track and the secondary fill share the slider base color.
			GelColor = c.IsTwoColorScheme ? c.AccentColor : c.ActionButtonColor;
		}


	}
}
