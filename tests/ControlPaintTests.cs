using System;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Controls;
using Xunit;

namespace Garrilin.Tests
{
	public class ControlPaintTests
	{
		internal static int CountPixels(Control control, Func<Color, bool> match)
		{
			Rectangle r = control.RectangleToScreen(control.ClientRectangle);
			using (Bitmap shot = new Bitmap(r.Width, r.Height))
			{
				using (Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(r.Location, Point.Empty, r.Size);
				int count = 0;
				for (int x = 0; x < shot.Width; x++)
					for (int y = 0; y < shot.Height; y++)
						if (match(shot.GetPixel(x, y)))
							count++;
				return count;
			}
		}

		internal static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		[Fact]
		public void FastLabelPaintsItsTextThroughWmPaint()
		{
			using (Form form = new Form())
			{
				form.BackColor = Color.White;
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point(10, 10);
				form.ClientSize = new Size(300, 60);
				FastLabel label = new FastLabel();
				label.BackColor = Color.White;
				label.ForeColor = Color.Black;
				label.Font = new Font(FontFamily.GenericSansSerif, 20);
				label.Bounds = new Rectangle(0, 0, 300, 60);
				form.Controls.Add(label);
				form.Show();
				Pump(500);
				Assert.Equal(0, CountPixels(label, c => c.R < 100));

				label.Text = "Garrilin";
				label.Invalidate();
				Pump(500);
				Assert.True(CountPixels(label, c => c.R < 100 && c.G < 100 && c.B < 100) > 20);
			}
		}
	}
}
