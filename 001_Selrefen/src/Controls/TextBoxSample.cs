/*
 * A text box that shows a grey sample of what to enter while it is empty and does not have the
 * focus. The sample is drawn over the box after the box has painted itself; Text stays empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class TextBoxSample : TextBox
	{
		private string _SampleText;

		[DefaultValue(null)]
		public string SampleText
		{
			get { return _SampleText; }
			set
			{
				if (value != _SampleText)
				{
					_SampleText = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// True while the sample, rather than the text, is what the box shows.
		/// </summary>
		[Browsable(false)]
		public bool ShowingSample
		{
			get { return TextLength == 0 && !Focused && _SampleText != null && _SampleText.Length > 0; }
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if ((Win32.Message)m.Msg == Win32.Message.WM_PAINT && ShowingSample)
			{
				using (Graphics g = CreateGraphics())
				{
					TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis |
						(Multiline ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
					Rectangle r = ClientRectangle;
					r.Inflate(-1, 0);
					TextRenderer.DrawText(g, _SampleText, Font, r, SystemColors.GrayText, BackColor, flags);
				}
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}

		protected override void OnEnter(EventArgs e)
		{
			Invalidate();
			base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			Invalidate();
			base.OnLeave(e);
		}
	}
}
