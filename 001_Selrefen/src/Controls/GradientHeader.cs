/*
 * A header bar: a FastPanel whose gradient carries the header's text at its left and lines on the
 * sides named by Borders. ReservedWidth keeps the right part of the bar free for the buttons that
 * sit there, so the text is cut short with an ellipsis before it reaches them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class GradientHeader : FastPanel
	{
		private BorderSide _Borders = BorderSide.None;
		private int _ReservedWidth;

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public new string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

		/// <summary>
		/// The gradient's angle in degrees; the forms give it whole or as a float.
		/// </summary>
		[DefaultValue(90f)]
		public new float Angle
		{
			get { return base.Angle; }
			set { base.Angle = (int)Math.Round(value); }
		}

		[DefaultValue(BorderSide.None)]
		public BorderSide Borders
		{
			get { return _Borders; }
			set
			{
				if (value != _Borders)
				{
					_Borders = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(0)]
		public int ReservedWidth
		{
			get { return _ReservedWidth; }
			set
			{
				if (value != _ReservedWidth)
				{
					_ReservedWidth = value;
					Invalidate();
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Rectangle text = new Rectangle(8, 0, Width - 8 - _ReservedWidth, Height);
			if (text.Width > 0 && Text != null && Text.Length > 0)
			{
				TextRenderer.DrawText(e.Graphics, Text, Font, text, ForeColor,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
					TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			}

			Rectangle r = ClientRectangle;
			Pen pen = SystemPens.ControlDark;
			if ((_Borders & BorderSide.Left) != 0)
				e.Graphics.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom - 1);
			if ((_Borders & BorderSide.Top) != 0)
				e.Graphics.DrawLine(pen, r.Left, r.Top, r.Right - 1, r.Top);
			if ((_Borders & BorderSide.Right) != 0)
				e.Graphics.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
			if ((_Borders & BorderSide.Bottom) != 0)
				e.Graphics.DrawLine(pen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
		}

		public override void ApplyColorSettings(ColorSettings c)
		{
			ForeColor = c.NormalTextColor;
		}
	}
}
