/*
 * A GelProgress the user sets by clicking or dragging along the bar, unless it is ReadOnly. Every
 * change of Value, by the user or by code, raises ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	[DefaultEvent("ValueChanged")]
	public class GelSlider : GelProgress
	{
		private bool _ReadOnly;

		public event EventHandler ValueChanged;

		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null)
				ValueChanged(this, e);
		}

		[DefaultValue(0L)]
		public new long Value
		{
			get { return base.Value; }
			set
			{
				long old = base.Value;
				base.Value = value;
				if (base.Value != old)
					OnValueChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return _ReadOnly; }
			set { _ReadOnly = value; }
		}

		/// <summary>
		/// The value at a point of the bar: Minimum at the left edge, Maximum at the right.
		/// </summary>
		private long ValueAt(int x)
		{
			if (Width <= 0)
				return Minimum;
			return Minimum + (long)Math.Round((double)x * (Maximum - Minimum) / Width);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!_ReadOnly && e.Button == MouseButtons.Left)
				Value = ValueAt(e.X);
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!_ReadOnly && Capture && e.Button == MouseButtons.Left)
				Value = ValueAt(e.X);
			base.OnMouseMove(e);
		}
	}
}
