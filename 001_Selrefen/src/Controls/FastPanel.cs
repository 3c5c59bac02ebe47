/*
 * Paints a container's background as a two-colour linear gradient or as a solid colour, depending
 * on UseBackColor and on whether the two colours differ. When the inherited BackgroundMode is not
 * Opaque, it first draws the parent's background. The gradient brush is built lazily from the
 * current client rectangle and cached in one field. Changes to colours, angle, size or
 * UseBackColor dispose that brush through BrushChanged, so the next paint rebuilds it.
 * OnPaintBackgroundForChild fills a rectangle shifted by the given offset, so that area matches
 * the panel's own gradient.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Selrefen.Common;

namespace Selrefen.Controls
{
	/// <summary>
	/// Represents a rectangular Windows control which can draw a background gradient.
	/// </summary>
	[Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	[Designer("System.Windows.Forms.Design.UserControlDocumentDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.ComponentModel.Design.IRootDesigner))]
	[Author(Authors.NateObnolia)]
	[CreationDate("10/15/2004")]
	public class FastPanel : ContainerControlBase
	{
		#region fields

		private bool _UseBackColor;
		/// <summary>
		/// Cached gradient brush, owned and disposed by this control; null means it is rebuilt on
		/// next access, or that a solid fill is used instead.
		/// </summary>
		private Brush _BackBrush;
		private Color _FirstColor = SystemColors.ControlDark;
		private Color _SecondColor = SystemColors.ControlLight;
		/// <summary>
		/// Gradient angle in degrees, passed unchanged to LinearGradientBrush; 90 runs from
		/// FirstColor at the top to SecondColor at the bottom.
		/// </summary>
		private int _Angle = 90;

		#endregion

		public FastPanel()
		{
			// Opaque together with the empty OnPaintBackground means the system never erases the
			// background, so OnPaint must cover the whole clip area; ResizeRedraw repaints
			// everything on resize because the gradient spans the client rectangle.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
		}

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				this.DisposeBrush();
			
			base.Dispose (disposing);
		}
		
		protected override Size DefaultSize
		{
			get
			{
				return new Size(100,100);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Text
		{
			get{ return base.Text; }
			set{ base.Text = value; }
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		#endregion

		#region Properties

		private void DisposeBrush()
		{
			if (this._BackBrush == null)
				return;
			this._BackBrush.Dispose ();
			this._BackBrush = null;
		}

		private Brush BackBrush
		{
			get 
			{
				if (this._BackBrush == null)
				{
					// UseBackColor or equal colours leave the field null, so OnPaint falls back to
					// a solid brush and this check runs again on every access.
					if (!_UseBackColor && _FirstColor != _SecondColor)
						this._BackBrush = new LinearGradientBrush(this.ClientRectangle, _FirstColor, _SecondColor, _Angle);
					else
						this._BackBrush = null;
				}
				return this._BackBrush;
			}
		}

		private void BrushChanged()
		{
			// In Transparent mode the cached brush is discarded but no notification is sent.
			DisposeBrush();
			if(this.BackgroundMode == BackgroundMode.Transparent)
				return;
			this.NotifyBackgroundChanged();
			
		}
	
		[DefaultValue(false)]
		public bool DoubleBuffer
		{
			get{ return this.GetStyle(ControlStyles.DoubleBuffer); }
			set{ this.SetStyle(ControlStyles.DoubleBuffer, value); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Every mode except Opaque draws the parent's background first; Transparent then skips
			// the panel's own fill and shows only the parent.
			if(this.BackgroundMode != BackgroundMode.Opaque)
				this.PaintParentBackground(e);

			if(this.BackgroundMode != BackgroundMode.Transparent)
			{
				Brush b = this.BackBrush;
				if (b != null)
				{
					e.Graphics.FillRectangle(this.BackBrush, e.ClipRectangle);
				}
				else
				{
					using(SolidBrush sb = new SolidBrush((this._UseBackColor) ? BackColor : _FirstColor))
						e.Graphics.FillRectangle(sb,e.ClipRectangle);				
				}
			}
			// Paint event handlers run only when the UserPaint style is set.
			if (this.GetStyle(ControlStyles.UserPaint))
				base.OnPaint(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The gradient is bound to the old client rectangle, so it is discarded on resize; a
			// UseBackColor solid fill needs no rebuild.
			if (!this._UseBackColor)
				if (this.BackgroundMode != BackgroundMode.Opaque || this._FirstColor != this._SecondColor)
					this.BrushChanged();
			base.OnSizeChanged (e);
		}
		#endregion

		#region Visible properties
		public Color FirstColor
		{
			get{ return this._FirstColor; }
			set
			{
				if (value != this._FirstColor)
				{
					this._FirstColor = value;
					this.BrushChanged();
				}
			}
		}
		protected bool ShouldSerializeFirstColor()
		{
			return (this._FirstColor != SystemColors.ControlDark);
		}
		protected void ResetFirstColor()
		{
			this.FirstColor = SystemColors.ControlDark;
		}

		public Color SecondColor
		{
			get{ return this._SecondColor; }
			set
			{
				if (value != this._SecondColor)
				{
					this._SecondColor = value;
					this.BrushChanged();
				}
			}
		}
		protected bool ShouldSerializeSecondColor()
		{
			return (this._SecondColor != SystemColors.ControlLight);
		}
		protected void ResetSecondColor()
		{
			this.SecondColor = SystemColors.ControlLight;
		}
		[DefaultValue(90)]
		public int Angle
		{
			get{ return this._Angle; }
			set
			{
				if (value != this._Angle)
				{
					this._Angle = value;
					if(!this._UseBackColor)
						this.BrushChanged();
				}
			}
		}
		[DefaultValue(false)]
		public bool UseBackColor
		{
			get{ return this._UseBackColor; }
			set
			{
				if (value != this._UseBackColor)
				{
					this._UseBackColor = value;
					// Switching forces Opaque mode, which also ensures that BrushChanged below
					// does not return early.
					this.BackgroundMode = BackgroundMode.Opaque;
					this.BrushChanged();
				}
			}
		}
		#endregion

		protected override void OnPaintBackgroundForChild(Selrefen.Controls.PaintBackgroundEventArgs e)
		{
			if(this.BackgroundMode == BackgroundMode.Transparent)
				return;
			if(this.BackgroundMode == BackgroundMode.PartiallyTransparent)
				this.PaintParentBackground(e);

			if (!this._UseBackColor && this._FirstColor != this._SecondColor)
			{
				// Example: with Offset (10,20) and DestinationRectangle (0,0,50,30), the fill lies
				// at (10,20,50,30) in panel space but is drawn at (0,0) after the shift. The area
				// therefore gets the gradient colours of panel position (10,20), and the second
				// transform restores the origin.
				e.Graphics.TranslateTransform(-e.Offset.X,-e.Offset.Y);
				
				Rectangle r = e.DestinationRectangle;
				r.Offset(e.Offset);
				e.Graphics.FillRectangle(this.BackBrush, r);
				e.Graphics.TranslateTransform(e.Offset.X,e.Offset.Y);
			}
			else
			{
				using(SolidBrush sb = new SolidBrush((this._UseBackColor) ? BackColor : _FirstColor))
					e.Graphics.FillRectangle(sb,e.DestinationRectangle);				
			}
		}
	}
}
