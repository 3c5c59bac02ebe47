/*
 * Fills an owner-drawn drop-down list with one wrapped entry per public static property of Color,
 * sorted by hue, saturation and brightness. Each item is drawn as a color swatch followed by the
 * color's name with spaces inserted. SelectedColor converts between the selected wrapper and a
 * Color. The designer hides the properties that the constructor fixes.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using Selrefen.Common;

namespace Selrefen.Controls
{
	[CreationDate("12/13/2004")]
	[Author(Authors.NateObnolia)]
	[Designer(typeof(ColorComboBoxDesigner))]
	public class ColorComboBox : ComboBox
	{
		public ColorComboBox()
		{
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;

			ArrayList list = new ArrayList();

			foreach(PropertyInfo p in typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.Public))
				list.Add(new ColorWrapper((Color)p.GetValue(null, new object[] {})));

			// Sort relies on ColorWrapper.CompareTo, which scales each component by 10000 and
			// truncates it, so values closer than 1/10000 compare as equal.
			list.Sort();

			foreach(object o in list)
				Items.Add(o);

			// Starting on the first sorted item means SelectedColor does not begin as Color.Empty.
			SelectedIndex = 0;
		}

		public Color this[int index]
		{
			get { return ((ColorWrapper)this.Items[index]).Color; }
		}

		public Color SelectedColor
		{
			get
			{
				if(SelectedItem != null)
					return ((ColorWrapper)SelectedItem).Color;

				return Color.Empty;
			}
			set
			{
				// The first item with an equal color wins, and if none matches, the current
				// selection is left unchanged.
				foreach(ColorWrapper w in Items)
				{
					if(w.Color == value)
					{
						SelectedItem = w;
						break;
					}
				}
			}
		}

		protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
		{
			e.DrawBackground();

			Rectangle bounds = e.Bounds;

			// The swatch is inset 2 pixels and is 1.5 times the item height wide; for a 16-pixel
			// item, this gives a 24x12 box.
			Rectangle colorBox = new Rectangle(bounds.X + 2, e.Bounds.Y + 2, (int)Math.Round((double)e.Bounds.Height * 1.5), e.Bounds.Height - 4);

			if(e.Index >= 0)
			{
				ColorWrapper w = (ColorWrapper)(this.Items[e.Index]);

				using(SolidBrush b = new SolidBrush(w.Color))
					e.Graphics.FillRectangle(b, colorBox);
				// DrawRectangle covers width+1 by height+1 pixels, so shrinking the box keeps the
				// outline on the filled area.
				colorBox.Width -= 1;
				colorBox.Height -= 1;

				using(Pen p = new Pen(e.ForeColor))
					e.Graphics.DrawRectangle(p, colorBox);

				using(StringFormat f = new StringFormat(StringFormat.GenericTypographic))
				using(SolidBrush b = new SolidBrush(e.ForeColor))
				{
					f.LineAlignment = StringAlignment.Center;
					f.Trimming = StringTrimming.EllipsisCharacter;
					// The text starts 5 pixels right of the swatch and stops 2 pixels before the
					// item's right edge.
					e.Graphics.DrawString(w.Text, e.Font, b, new RectangleF(colorBox.Right + 5, e.Bounds.Y, e.Bounds.Right - colorBox.Right - 7, (float)e.Bounds.Height), f);
				}
			}

			e.DrawFocusRectangle();
		}

		private class ColorWrapper : IComparable
		{
			public readonly Color Color;
			public readonly string Text;

			public ColorWrapper(Color c)
			{
				Color = c;
				Text = ConvertName(c.Name);
			}

			/// <summary>
			/// Inserts a space before an uppercase letter that follows a non-space, so
			/// "LightSeaGreen" becomes "Light Sea Green"; wasSpace starts true so the first letter
			/// gets no space.
			/// </summary>
			private static string ConvertName(string name)
			{
				StringBuilder sb = new StringBuilder();
				bool wasSpace = true;

				foreach(char ch in name)
				{
					if(char.IsUpper(ch) && !wasSpace)
					{
						wasSpace = true;
						sb.Append(' ');
						sb.Append(ch);
					}
					else
					{
						wasSpace = false;
						sb.Append(ch);
					}
				}

				return sb.ToString();
			}

			public int CompareTo(object obj)
			{
				ColorWrapper o = obj as ColorWrapper;

				if(obj == null)
					return -1;

				Color a = this.Color;
				Color b = o.Color;

				int h1 = (int)(a.GetHue() * 10000);
				int h2 = (int)(b.GetHue() * 10000);

				if(h1 != h2)
					return h1 - h2;

				int s1 = (int)(a.GetSaturation() * 10000);
				int s2 = (int)(b.GetSaturation() * 10000);

				if(s1 != s2)
					return s1 - s2;

				int l1 = (int)(a.GetBrightness() * 10000);
				int l2 = (int)(b.GetBrightness() * 10000);

				return l1 - l2;
			}
		}
	}

	public class ColorComboBoxDesigner : System.Windows.Forms.Design.ControlDesigner
	{
		protected override void PostFilterProperties(System.Collections.IDictionary properties)
		{
			base.PostFilterProperties(properties);

			// These are removed because the constructor sets them, so editing them in the designer
			// would conflict with it.
			properties.Remove("Items");
			properties.Remove("DrawMode");
			properties.Remove("DropDownStyle");
			properties.Remove("Text");
		}
	}
}
