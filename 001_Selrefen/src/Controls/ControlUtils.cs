/*
 * Static helpers for Windows Forms painting and display. They cover colour arithmetic and
 * colour/string conversion, readable text for dates, durations and byte sizes, and text drawing
 * either through GDI DrawText on a borrowed device context or through GDI+ with a drop shadow.
 * They also lay out button images and text, draw spin arrows, manage a bitmap cache, position
 * forms, find the control under a screen point, and build a noisy image of a string. The only
 * shared state is two static flags: _IsXP is set once by the static constructor, and _Alternate
 * selects how DrawImage shifts content for hover and press. For buttons, callers usually call
 * DrawImage first and pass the textRect it returns to the button DrawString overload.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Selrefen.Common;
using Win32;

namespace Selrefen.Controls
{
	[Author( Authors.NateObnolia )]	
	[CreationDate( "9/20/2004" )]
	public class ControlUtils
	{
		/// <summary>
		/// True when the OS version is 5.1 or later. For example, 5.1 and 6.0 give true, while 5.0
		/// gives false.
		/// </summary>
		private static bool _IsXP;
		/// <summary>
		/// Picks the hover/press offset style in DrawImage. When true, only a plain hover lifts
		/// content by one pixel. When false, press or down moves it by +1 and hover by -1.
		/// </summary>
		private static bool _Alternate = true;
		
		/// <summary>
		/// The private constructor stops instantiation, since every member is static.
		/// </summary>
		private ControlUtils()
		{
		}
		static ControlUtils()
		{
			// Compares major first and then minor. Version 5.2 passes through the second clause,
			// and 6.x passes through the first.
			_IsXP = System.Environment.OSVersion.Version.Major > 5 || (System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor >= 1);
		}

		public static bool IsXP
		{
			get{ return _IsXP; }
		}

		#region Colors
		/// <summary>
		/// Multiplies each RGB channel by amount and caps it at 255, keeping alpha. For example,
		/// R=200 with amount 1.5 gives 300, which is capped to 255, and amount 0.5 gives 100.
		/// </summary>
		public static Color Lighten( Color c, double amount )
		{
			return Color.FromArgb(c.A, Math.Min((int)Math.Round(c.R*amount), 255), Math.Min((int)Math.Round(c.G*amount), 255), Math.Min((int)Math.Round(c.B*amount), 255));
		}
		public static Color Desaturate(Color c, double amount)
		{
			// Clamps amount to 0..1, so 0 returns the colour unchanged and 1 returns pure grey.
			amount = Math.Min( 1, Math.Max( 0, amount ) );

			// GetBrightness returns HSL lightness from 0 to 1, so it is scaled to a channel value.
			// Pure red (255,0,0) has lightness 0.5, which becomes 127.5, and amount 1 rounds each
			// channel to 128.
			double brightness =  (c.GetBrightness() * 255.0f);
			double cAmt = 1.0 - amount;
			double r = ((double)c.R * cAmt) + (brightness * amount);
			double g = ((double)c.G * cAmt) + (brightness * amount);
			double b = ((double)c.B * cAmt) + (brightness * amount);
			return Color.FromArgb( c.A, (int)Math.Round(r), (int)Math.Round(g), (int)Math.Round(b) );
		}
		/// <summary>
		/// Linearly blends from cback toward cfore while keeping cback's alpha. For example, amount
		/// 0.25 with back R=0 and fore R=200 gives R=50. Amount is clamped to 0..1 first.
		/// </summary>
		public static Color Mix(Color cback, Color cfore, double amount)
		{
			amount = Math.Min( 1, Math.Max( 0, amount ) );

			double cAmt = 1.0 - amount;
			double r = ((double)cback.R * cAmt) + (cfore.R * amount);
			double g = ((double)cback.G * cAmt) + (cfore.G * amount);
			double b = ((double)cback.B * cAmt) + (cfore.B * amount);
			return Color.FromArgb( cback.A, (int)Math.Round(r), (int)Math.Round(g), (int)Math.Round(b) );
		}

		public static Color ParseColor(string s)
		{
			// An unknown name yields a colour with alpha 0, so a zero alpha means the text was not
			// a known name and the code falls through to hex parsing.
			Color c = Color.FromName(s);
			if (c.A != 0) return c;

			// The pattern is not anchored, so the first "#RRGGBB" anywhere in the string is used.
			// The result is always fully opaque. Text that matches neither a name nor the pattern
			// returns Color.Empty.
			Match m = Regex.Match(s, "#(?<r>[0-9A-Fa-f]{2})(?<g>[0-9A-Fa-f]{2})(?<b>[0-9A-Fa-f]{2})");
			if (!m.Success) return Color.Empty;

			return Color.FromArgb(int.Parse(m.Groups["r"].Value, System.Globalization.NumberStyles.HexNumber),
					int.Parse(m.Groups["g"].Value, System.Globalization.NumberStyles.HexNumber),
					int.Parse(m.Groups["b"].Value, System.Globalization.NumberStyles.HexNumber));
		}

		public static string ColorToString(Color c)
		{
			// Named colours round-trip through ParseColor by name. Color.Empty becomes "None",
			// which ParseColor turns back into Empty. Any other colour becomes #RRGGBB, and its
			// alpha is dropped.
			if (c.IsNamedColor) return c.Name;
			if (c == Color.Empty) return "None";
			return string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
		}
		#endregion

		#region Display
		public static string DateToRelativeString(DateTime date)
		{
			// Subtracts calendar dates only, so the times of day do not matter. 23:59 yesterday
			// and 00:01 today still differ by exactly one day.
			TimeSpan diff = DateTime.Now.Date - date.Date;
			int days = (int)diff.TotalDays;
			if (days == 0)
				return "today";
			if (days == 1)
				return "yesterday";
			// Dates from 2 to 6 days ago show the weekday. For example, Monday's date seen on a
			// Wednesday gives "Monday". Anything a week or more old falls through to the short
			// date format.
			if (days < 7)
				return date.Date.DayOfWeek.ToString();
			
			return date.ToShortDateString();
		}

		public static string DateTimeToRelativeString(DateTime time)
		{
			// Uses the same day arithmetic as DateToRelativeString, but appends the long time
			// pattern ("T"). Older values use the full default date-time string.
			TimeSpan diff = DateTime.Now.Date - time.Date;
			int days = (int)diff.TotalDays;
			if (days == 0)
				return "Today at " + time.ToString("T");
			if (days == 1)
				return "Yesterday at " + time.ToString("T");
			if (days < 7)
				return time.Date.DayOfWeek.ToString() + " at " + time.ToString("T");
			
			return time.ToString();
		}

		public static string TimeToRelativeString(TimeSpan time)
		{
			// A negative span reads as past ("2 hours ago") and a positive or zero span as future
			// ("in 2 hours"). DurationText itself works on absolute values.
			if (time.TotalDays < 0)
			{
				return string.Format("{0} ago", DurationText(time));
			}
			else
			{
				return string.Format("in {0}", DurationText(time));
			}
		}

		public static string PluralText(string fmt, double value)
		{
			// Rounds to one decimal before choosing singular or plural, so 1.04 becomes 1 and
			// gives "1 day", while 1.06 becomes 1.1 and gives "1.1 days". The format's {0} is the
			// value and {1} receives the "s" suffix or nothing.
			value = Math.Round(value, 1);
			if (value == 1)
				return string.Format(fmt, value, "");
			return string.Format(fmt, value, "s");
		}

		public static string DurationText(TimeSpan elapsed)
		{
			// Picks the largest unit whose absolute total reaches 1. For example, -90 minutes has
			// TotalHours of -1.5, which gives "1.5 hours". Only seconds are rounded to whole
			// numbers, so 59.6 s gives "60 seconds".
			if (Math.Abs(elapsed.TotalDays) >= 1)
				return PluralText("{0} day{1}", Math.Abs(elapsed.TotalDays));
			if (Math.Abs(elapsed.TotalHours) >= 1)
				return PluralText("{0} hour{1}", Math.Abs(elapsed.TotalHours));
			if (Math.Abs(elapsed.TotalMinutes) >= 1)
				return PluralText("{0} minute{1}", Math.Abs(elapsed.TotalMinutes));
			if (Math.Abs(elapsed.TotalSeconds) >= 1)
				return PluralText("{0} second{1}", Math.Round(Math.Abs(elapsed.TotalSeconds)));
			return "Less than 1 second";
		}

		/// <summary>
		/// Divides by 1024 per step and stops at the first unit under 1024. For example, 1536 gives
		/// "1.5 KB", and 1023 stays "1023 bytes". Values of 1024 GB or more are still shown in GB.
		/// </summary>
		public static string SizeText(long size)
		{
			double bytes;
			bytes = size;
			if (bytes < 1024)
				return string.Format("{0} bytes", size);
			bytes /= 1024;
			if (bytes < 1024)
				return string.Format("{0:F1} KB", bytes);
			bytes /= 1024;
			if (bytes < 1024)
				return string.Format("{0:F1} MB", bytes);
			bytes /= 1024;
			return string.Format("{0:F1} GB", bytes);
		}

		public static string FileSizeText(string fileName)
		{
			// Returns a message instead of throwing when the path does not exist.
			if (!File.Exists(fileName))
				return "File not found.";
			return SizeText(new FileInfo(fileName).Length);
		}
		#endregion

		#region Drawing
		#region Text
		public static Size MeasureString(Graphics g, string text, Font font, Size constraints, DrawTextFlags flags)
		{
			// Must be set before GetHdc, because the Graphics object cannot be used again until
			// ReleaseHdc.
			g.CompositingMode = CompositingMode.SourceOver;
			IntPtr hdc = g.GetHdc();
			try
			{
				RECT bounds = new RECT(0, 0, constraints.Width, constraints.Height);

				// ToHfont creates an unmanaged GDI font that this method owns and must delete,
				// which the finally below does.
				IntPtr hfont = font.ToHfont();
				try
				{
					IntPtr hGdiObj = Api.SelectObject(hdc, hfont);
					try
					{
						// DT_CALCRECT makes DrawText draw nothing and only grow or shrink bounds
						// to fit the text, so bounds.Size becomes the measured size within the
						// width constraint.
						Api.DrawText(hdc, text, text.Length, ref bounds, flags|DrawTextFlags.DT_CALCRECT);
					}
					finally
					{
						// Restores the previous font before the finally that deletes hfont, so the
						// device context no longer holds the font when it is deleted. The nested
						// finally blocks undo each step in reverse order.
						Api.SelectObject(hdc, hGdiObj);
					}

					return bounds.Size;
				}
				finally
				{
					Api.DeleteObject(hfont);
				}
			}
			finally
			{
				g.ReleaseHdc(hdc);
			}
		}

		/// <summary>
		/// Packs a GDI COLORREF as 0x00BBGGRR and drops alpha. For example, red (255,0,0) becomes
		/// 0x0000FF and blue becomes 0xFF0000.
		/// </summary>
		public static int NativeColor(Color c)
		{
			return ((int)c.B<<16)|((int)c.G<<8)|((int)c.R);;
		}

		public static void DrawString(Graphics g, string text, Font font, Color c, Color back, Rectangle bounds, DrawTextFlags flags)
		{
			g.CompositingMode = CompositingMode.SourceOver;
			
			// Vertical centering is done by hand below, by measuring the text and shifting the
			// rectangle, so it works whatever other flags are passed.
			bool center = (flags & DrawTextFlags.DT_VCENTER) != 0;

			IntPtr hdc = g.GetHdc();
			try
			{
				RECT nbounds = new RECT(bounds);
				IntPtr hfont = font.ToHfont();
				try
				{
					IntPtr hGdiObj = (IntPtr)Api.SelectObject(hdc, hfont);
					try
					{
						if (center)
						{
							RECT textBounds = nbounds;
							Api.DrawText(hdc, text, text.Length, ref textBounds, flags|DrawTextFlags.DT_CALCRECT);
							// Splits the spare height evenly. For example, bounds 30 high and text
							// 14 high give m=8, so the text box runs from top+8 to top+22.
							int m = (nbounds.Height - textBounds.Height)/2;
							nbounds.top += m;
							nbounds.bottom = nbounds.top + textBounds.Height;
						}

						// Color.Transparent leaves the background untouched. Any other colour
						// fills behind the glyphs using an opaque background mode.
						if (back != Color.Transparent)
						{
							int nback = NativeColor(back);
							Api.SetBkMode(hdc, BkMode.Opaque);
							Api.SetBkColor(hdc, nback);
						}
						else
						{
							Api.SetBkMode(hdc, BkMode.Transparent);
						}

						int nc = NativeColor(c);
						Api.SetTextColor(hdc, nc);
						Api.DrawText(hdc, text, text.Length, ref nbounds, flags);
					}
					finally
					{
						// Puts back the device context's previous font before hfont is deleted in
						// the outer finally. The HDC is released last.
						Api.SelectObject(hdc, hGdiObj);
					}
				}
				finally
				{
					Api.DeleteObject(hfont);
				}
			}
			finally
			{
				g.ReleaseHdc(hdc);
			}
		}

		/// <summary>
		/// Uses a default shadow opacity of 0.25, which gives alpha 64 (255 × 0.25 = 63.75,
		/// rounded).
		/// </summary>
		public static void DrawStringWithShadow(Graphics g, string text, Font font, Brush brush, RectangleF bounds, StringFormat fmt, int shadow, bool offscreen)
		{
			DrawStringWithShadow( g, text, font, brush, bounds, fmt, shadow, offscreen, .25f );
		}

		public static void DrawStringWithShadow(Graphics g, string text, Font font, Brush brush, RectangleF bounds, StringFormat fmt, int shadow, bool offscreen, float maxAlpha)
		{
			// Skips drawing when the box is narrower than 4 pixels or shorter than one line of the
			// font. In those cases nothing is drawn at all.
			if (bounds.Width < 4 || bounds.Height < Math.Abs(font.Height))
				return;

			RectangleF shadowBounds = bounds;
			// The shadow sits shadow-1 pixels right and down. For example, a shadow of 2 gives a
			// 1-pixel offset, and 1 puts the shadow directly under the text.
			shadowBounds.Offset(shadow - 1, shadow - 1);
			TextRenderingHint saveAA = g.TextRenderingHint;
			try
			{
				g.CompositingMode = CompositingMode.SourceOver;
				if (offscreen)
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				using (Brush sb = new SolidBrush(Color.FromArgb((byte)Math.Round(255.0f*maxAlpha), Color.Black)))
				{
					// The shadow is painted before the main text so the main text lies on top of
					// it.
					g.DrawString(text, font, sb, shadowBounds, fmt);
				}

				g.DrawString(text, font, brush, bounds, fmt);
			}
			finally
			{
				g.TextRenderingHint = saveAA;
			}
		}

		/// <summary>
		/// Uses a default shadow opacity of 0.5, which gives alpha 128 (127.5 rounded to even).
		/// </summary>
		public static void DrawStringWithShadow(Bitmap bmp, string text, Font font, Brush brush, RectangleF bounds, StringFormat fmt, int shadow)
		{
			DrawStringWithShadow( bmp, text, font, brush, bounds, fmt, shadow, .5f );
		}

		public static void DrawStringWithShadow(Bitmap bmp, string text, Font font, Brush brush, RectangleF bounds, StringFormat fmt, int shadow, float maxAlpha)
		{
			if (bounds.Width < 4 || bounds.Height < Math.Abs(font.Height))
				return;

			RectangleF shadowBounds = bounds;
			shadowBounds.Offset(shadow - 1, shadow - 1);
			// Creates and disposes its own Graphics on the bitmap, so the caller need not hold
			// one. Unlike the Graphics overload, it leaves the text rendering hint at the bitmap's
			// default.
			using (Brush sb = new SolidBrush(Color.FromArgb((byte)Math.Round(255.0f*maxAlpha), Color.Black)))
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.CompositingMode = CompositingMode.SourceOver;
					g.DrawString(text, font, sb, shadowBounds, fmt);
					g.DrawString(text, font, brush, bounds, fmt);
				}
		}
		#endregion

		#region Graphics
		public static void StretchCopy(Image dest, Image source, bool smooth)
		{
			using (Graphics g = Graphics.FromImage(dest))
			{
				// Clears to transparent first so areas of the source with alpha do not show the
				// destination's old pixels.
				g.Clear(Color.Transparent);
				StretchPaint(
					g,
					new Rectangle(0, 0, dest.Width, dest.Height),
					source,
					smooth
				);
			}
		}

		public static void StretchPaint(Graphics g, Rectangle area, Image source, bool smooth)
		{
			// These settings stay on g after the call returns. The smooth branch does not touch
			// CompositingMode, so it keeps whatever mode g already had.
			if (smooth)
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.CompositingQuality = CompositingQuality.HighQuality;
				g.SmoothingMode = SmoothingMode.AntiAlias;
			}
			else
			{
				g.InterpolationMode = InterpolationMode.Low;
				g.CompositingQuality = CompositingQuality.HighSpeed;
				// SourceCopy overwrites destination pixels, alpha included, instead of blending.
				// This is faster but replaces anything under the image.
				g.CompositingMode = CompositingMode.SourceCopy;
				g.SmoothingMode = SmoothingMode.HighSpeed;
			}
			// Scales the whole source image, in pixels, to fill area. The aspect ratio is not
			// preserved.
			g.DrawImage(source, area, 0, 0, source.Width, source.Height, GraphicsUnit.Pixel);
		}
		#endregion

		#region Buttons
		public static void DrawImage(Graphics g, RectangleF bounds, Image image, ImageList images, int imageIndex, ContentAlignment imageAlign, int margin, bool hovered, bool pushed, bool down, out RectangleF textRect)
		{
			// Falls back to the image list only when no image was passed and the index is in
			// range. Otherwise image stays null and only the text offset below applies.
			if (image == null && images != null && imageIndex >= 0 && imageIndex < images.Images.Count)
				image = images.Images[imageIndex];

			Rectangle imageRect = Rectangle.Empty;
			int offset;
			// Computes a small shift for visual feedback. In the alternate style, a plain hover
			// lifts content up and left by 1 pixel and everything else stays at 0.
			if (!_Alternate)
				offset = (down || pushed ? 1 : 0) + (hovered ? -1 : 0);
			else
				offset = hovered && !down && !pushed ? -1 : 0;

			textRect = bounds;
			// A negative margin is treated as 0. The default textRect is bounds inset by margin on
			// all sides.
			margin = Math.Max(0, margin);
			textRect.Inflate(-margin, -margin);
			if (image != null)
			{
				try
				{
					imageRect = new Rectangle(Rectangle.Round(bounds).Location, image.Size);
					// diff is the space left after the image and both margins. For example, bounds
					// 100x40, a 16x16 image and margin 4 give diff (76,16). With offset 0, center
					// is (42,12), so a MiddleCenter image starts 42 px right and 12 px down from
					// the bounds' rounded top-left.
					Point diff = new Point((int)bounds.Width-imageRect.Width-2*margin, (int)bounds.Height-imageRect.Height-2*margin);
					Point center = new Point(diff.X/2+margin+offset, diff.Y/2+margin+offset);
					switch (imageAlign)
					{
						// TopLeft and any other value put the image at the top-left inside the
						// margin, with the text filling the space below it.
						default:
							imageRect.Offset(margin+offset, margin+offset);
							textRect = new RectangleF(bounds.Left+margin+offset, imageRect.Bottom, bounds.Width-2*margin, bounds.Bottom-imageRect.Bottom);
							break;
						case ContentAlignment.BottomCenter:
							imageRect.Offset(center.X, diff.Y);
							textRect = new RectangleF(bounds.Left+margin+offset, bounds.Top+margin+offset, bounds.Width-2*margin, imageRect.Top-bounds.Top-margin);
							break;
						case ContentAlignment.BottomLeft:
							imageRect.Offset(margin+offset, diff.Y);
							textRect = new RectangleF(bounds.Left+margin+offset, bounds.Top+margin+offset, bounds.Width-2*margin, imageRect.Top-bounds.Top-margin);
							break;
						case ContentAlignment.BottomRight:
							imageRect.Offset(diff.X, diff.Y);
							textRect = new RectangleF(bounds.Left+margin+offset, bounds.Top+margin+offset, bounds.Width-2*margin, imageRect.Top-bounds.Top-margin);
							break;
						case ContentAlignment.MiddleCenter:
							imageRect.Offset(center.X, center.Y);
							textRect = new RectangleF(bounds.Left+margin+offset, imageRect.Bottom, bounds.Width-2*margin, bounds.Bottom-imageRect.Bottom);
							break;
						case ContentAlignment.MiddleLeft:
							imageRect.Offset(margin+offset, center.Y);
							// For MiddleLeft, the text starts one margin right of the image and
							// runs to one margin short of the right edge. In the example above,
							// the image right is 20, so the text starts at 24 and is 72 wide.
							textRect = new RectangleF(imageRect.Right+margin, bounds.Top+offset, bounds.Right-imageRect.Right-2*margin, bounds.Height);
							break;
						case ContentAlignment.MiddleRight:
							imageRect.Offset(diff.X, center.Y);
							textRect = new RectangleF(bounds.Left+margin+offset, bounds.Top+offset, imageRect.Left-bounds.Left-2*margin-offset, bounds.Height);
							break;
						case ContentAlignment.TopCenter:
							imageRect.Offset(center.X, margin+offset);
							textRect = new RectangleF(bounds.Left+margin+offset, imageRect.Bottom, bounds.Width-2*margin, bounds.Bottom-imageRect.Bottom);
							break;
						case ContentAlignment.TopRight:
							imageRect.Offset(diff.X, margin+offset);
							textRect = new RectangleF(bounds.Left+margin+offset, imageRect.Bottom, bounds.Width-2*margin, bounds.Bottom-imageRect.Bottom);
							break;
					}
					// The image is drawn at its natural pixel size. Any exception while placing or
					// drawing is discarded, and textRect keeps its last assigned value.
					g.DrawImage(image, imageRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
				}
				catch
				{
				}
			}
			else if (_Alternate)
			{
				// With no image, the text gets the same one-pixel hover lift the image would have
				// had.
				if (hovered && !pushed && !down)
					textRect.Offset(-1f, -1f);
			}
			else
			{
				if (pushed || down)
					textRect.Offset(1f, 1f);
				else if (hovered)
					textRect.Offset(-1f, -1f);
			}
		}

		public static void DrawString(Graphics g, RectangleF textRect, string text, Font font, ContentAlignment textAlign, int margin, bool hovered, bool pushed, bool down, bool hotkeys)
		{
			// Copies GenericTypographic so the shared format is not changed, and disposes the copy
			// afterwards.
			using (StringFormat fmt = new StringFormat(StringFormat.GenericTypographic))
			{
				// Show draws the character after an & as underlined. Hide drops the & but shows no
				// underline.
				if (hotkeys)
					fmt.HotkeyPrefix = HotkeyPrefix.Show;
				else
					fmt.HotkeyPrefix = HotkeyPrefix.Hide;
				AlignText(
					fmt,
					textAlign
				);

				// The pressed state draws white bold text over a fully opaque black shadow, offset
				// 1 pixel. The bold font is created per call and disposed.
				if (pushed)
				{
					using (Font bfont = new Font(font.FontFamily, font.SizeInPoints, FontStyle.Bold))
					{
						DrawStringWithShadow(
							g,
							text,
							bfont,
							Brushes.White,
							textRect,
							fmt,
							2,
							false,
							1.0f
						);
					}
				}
				else if (hovered)
				{
					// Hover draws black text with the default 25% shadow, offset 1 pixel.
					DrawStringWithShadow(
						g,
						text,
						font,
						Brushes.Black,
						textRect,
						fmt,
						2,
						false
					);
				}
				else
				{
					g.DrawString(
						text,
						font,
						pushed ? Brushes.White : Brushes.Black,
						textRect,
						fmt
					);
				}
			}
		}

		/// <summary>
		/// Maps ContentAlignment to horizontal Alignment and vertical LineAlignment. Any value not
		/// listed leaves fmt as it was.
		/// </summary>
		public static void AlignText(StringFormat fmt, ContentAlignment align)
		{
			switch (align)
			{
				case ContentAlignment.BottomCenter:
					fmt.Alignment = StringAlignment.Center;
					fmt.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomLeft:
					fmt.Alignment = StringAlignment.Near;
					fmt.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomRight:
					fmt.Alignment = StringAlignment.Far;
					fmt.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.MiddleCenter:
					fmt.Alignment = StringAlignment.Center;
					fmt.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleLeft:
					fmt.Alignment = StringAlignment.Near;
					fmt.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleRight:
					fmt.Alignment = StringAlignment.Far;
					fmt.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.TopCenter:
					fmt.Alignment = StringAlignment.Center;
					fmt.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopLeft:
					fmt.Alignment = StringAlignment.Near;
					fmt.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopRight:
					fmt.Alignment = StringAlignment.Far;
					fmt.LineAlignment = StringAlignment.Near;
					break;
			}
		}

		/// <summary>
		/// In GDI, left and top are the zero defaults, so those cases add nothing. An unrecognised
		/// value returns DT_LEFT alone and drops the single-line flag.
		/// </summary>
		public static DrawTextFlags AlignText(ContentAlignment align, bool singleLine)
		{
			DrawTextFlags flags = singleLine ? DrawTextFlags.DT_SINGLELINE : 0;
			switch (align)
			{
				case ContentAlignment.BottomCenter:
					return flags|DrawTextFlags.DT_BOTTOM|DrawTextFlags.DT_CENTER;
				case ContentAlignment.BottomLeft:
					return flags|DrawTextFlags.DT_BOTTOM;
				case ContentAlignment.BottomRight:
					return flags|DrawTextFlags.DT_BOTTOM|DrawTextFlags.DT_RIGHT;
				case ContentAlignment.MiddleCenter:
					return flags|DrawTextFlags.DT_VCENTER|DrawTextFlags.DT_CENTER;
				case ContentAlignment.MiddleLeft:
					return flags|DrawTextFlags.DT_VCENTER;
				case ContentAlignment.MiddleRight:
					return flags|DrawTextFlags.DT_VCENTER|DrawTextFlags.DT_RIGHT;
				case ContentAlignment.TopCenter:
					return flags|DrawTextFlags.DT_CENTER;
				case ContentAlignment.TopLeft:
					return flags;
				case ContentAlignment.TopRight:
					return flags|DrawTextFlags.DT_RIGHT;
				default:
					return DrawTextFlags.DT_LEFT;
			}
		}

		public static void DrawArrow(Graphics g, ArrowType arrow, RectangleF area, int margin, bool enabled, bool hovered, out RectangleF upArrow, out RectangleF downArrow)
		{
			// The colour shows state: grey when disabled, orange on hover, and cornflower blue
			// otherwise.
			Color arrColor = !enabled ? Color.Gray : hovered ? Color.Orange : Color.CornflowerBlue;
			using (Brush arrBrush = new SolidBrush(arrColor))
			{
				// Each arrow takes at most half of the height less 10, capped at 12. For example,
				// a height of 30 gives arrHeight 10, width 8.5, tip inset 4.25 and vertical gap
				// (30−20−2)/2 = 4.
				float arrHeight = Math.Min((area.Height-10)/2, 12);
				float arrWidth = arrHeight*.85f;
				float arrMargin = arrWidth*.5f;
				float amargin = Math.Max((area.Height-2*arrHeight-2)/2, 0);
				// When only one arrow is requested, the area shrinks by half an arrow height at
				// the top and bottom. This moves the single triangle toward the middle.
				if (arrow != ArrowType.UpDown)
					area.Inflate(0f, -arrHeight/2);
				if ((arrow&ArrowType.Up)==ArrowType.Up)
				{
					using (GraphicsPath upPath = new GraphicsPath())
					{
						// The up arrow has its tip at the top and its base arrHeight below,
						// right-aligned margin pixels from the area's right edge.
						upPath.AddLines(new PointF[] {
							new PointF(area.Right-margin-arrMargin, area.Top+amargin),
							new PointF(area.Right-margin, area.Top+amargin+arrHeight),
							new PointF(area.Right-margin-arrWidth, area.Top+amargin+arrHeight)
						});
						upPath.CloseAllFigures();
						// Reports where the triangle was drawn so the caller can tell which arrow
						// a point falls in. The rectangle is empty when that arrow is not
						// requested.
						upArrow = upPath.GetBounds();
						g.FillPath(arrBrush, upPath);
					}
				}
				else
				{
					upArrow = RectangleF.Empty;
				}

				if ((arrow&ArrowType.Down)==ArrowType.Down)
				{
					using (GraphicsPath downPath = new GraphicsPath())
					{
						downPath.AddLines(new PointF[] {
							new PointF(area.Right-margin-arrMargin, area.Bottom-amargin),
							new PointF(area.Right-margin, area.Bottom-amargin-arrHeight),
							new PointF(area.Right-margin-arrWidth, area.Bottom-amargin-arrHeight)
						});
						downPath.CloseAllFigures();
						downArrow = downPath.GetBounds();
						g.FillPath(arrBrush, downPath);
					}
				}
				else
				{
					downArrow = RectangleF.Empty;
				}
			}
		}
		#endregion

		#region Offscreen Handling
		public static Bitmap CreateCache(int width, int height, Graphics g)
		{
			// The new bitmap takes its resolution from g.
			return new Bitmap(width, height, g);
		}
		public static Bitmap CreateCache(int width, int height, PixelFormat format)
		{
			return new Bitmap(width, height, format);
		}

		/// <summary>
		/// Disposes the cache and sets it to null only when the new size exceeds it in either
		/// dimension. Shrinking keeps the larger bitmap. Callers must recreate the cache when they
		/// find it null.
		/// </summary>
		public static void CacheSizeChanged(int width, int height, ref Bitmap cache)
		{
			if (cache == null) return;
			Bitmap old = cache;
			if (width > old.Width || height > old.Height)
			{
				cache = null;
				old.Dispose();
			}
		}
		#endregion
		#endregion

		#region Windows
		public static void CenterForm(Form form)
		{
			CenterForm(form, Screen.PrimaryScreen);
		}

		public static void CenterForm(Form form, Screen screen)
		{
			// Uses the working area, which excludes taskbars and docked bars, so the form is
			// centred in usable space.
			Rectangle area = screen.WorkingArea;
			form.Location = new Point(
				area.X+(area.Width-form.Width)/2,
				area.Y+(area.Height-form.Height)/2);
		}

		public static void ForceOnScreen(ref Rectangle r)
		{
			//check where the box intersects, and just use the one with the greatest intersection.
			Screen screen = Screen.PrimaryScreen;
			// Starts from zero so that a rectangle overlapping no screen keeps the primary screen.
			// A non-overlapping Intersect leaves an empty rectangle with area 0.
			int area = 0;
			foreach (Screen s in Screen.AllScreens)
			{
				Rectangle cmp = r;
				cmp.Intersect(s.WorkingArea);
				int carea = cmp.Width*cmp.Height;
				if (carea > area)
				{
					screen = s;
					area = carea;
				}
			}
			Rectangle wa = screen.WorkingArea;

			//otherwise, let's try to account for overflow...
			if (r.X < wa.X)
			{
				// Slides the rectangle right to the left edge, and narrows it to the working width
				// if it is still too wide. For example, with a working area of 0..1024, X=-50 and
				// width 200 becomes X=0.
				r.Offset(wa.X - r.X, 0);
				if (r.Right > wa.Right)
					r.Width = wa.Width;
			}
			else if (r.Right > wa.Right)
			{
				// Slides the rectangle left so its right edge fits. If that pushes the left edge
				// off screen, the rectangle is pinned to the left and narrowed to the working
				// width.
				r.Offset(wa.Right - r.Right, 0);
				if (r.X < wa.X)
				{
					r.X = wa.X;
					r.Width = wa.Width;
				}
			}
			if (r.Y < wa.Y)
			{
				r.Offset(0, wa.Y - r.Y);
				if (r.Bottom > wa.Bottom)
					r.Height = wa.Height;
			}
			else if (r.Bottom > wa.Bottom)
			{
				r.Offset(0, wa.Bottom - r.Bottom);
				if (r.Y < wa.Y)
				{
					r.Y = wa.Y;
					r.Height = wa.Height;
				}
			}
		}

		/// <summary>
		/// Gets the control from a given screen point.
		/// </summary>
		/// <param name="screenPoint">Screen point to get control for.</param>
		/// <returns>Control at point.</returns>
		public static Control ControlFromPoint(Point screenPoint)
		{
			Control cntrl = null;

			// The top hit window must belong to this process's Windows Forms controls. A native
			// window under the point returns null.
			IntPtr cntrlWindow = Api.WindowFromPoint( screenPoint );
			cntrl = Control.FromHandle( cntrlWindow );
			if( cntrl == null ) return( null );

			Point clientPoint = cntrl.PointToClient( screenPoint );

			IntPtr lowerWindow = Api.ChildWindowFromPoint( cntrlWindow, clientPoint );
			// Walks down through child windows that are managed controls. It stops when there is
			// no child, when the child is the window itself, or when the child is not a Control.
			while( lowerWindow != IntPtr.Zero && lowerWindow != cntrlWindow )
			{
				Control lowerCntrl = Control.FromHandle( lowerWindow );
				if( lowerCntrl == null ) break;
				cntrlWindow = lowerWindow;
				// Converts back to screen coordinates through the parent before cntrl is
				// reassigned, because clientPoint is still relative to the parent.
				screenPoint = cntrl.PointToScreen( clientPoint );
				cntrl = lowerCntrl;

				clientPoint = cntrl.PointToClient( screenPoint );

				lowerWindow = Api.ChildWindowFromPoint( lowerWindow, clientPoint );
			}

			return( cntrl );
		}
		#endregion
		#region Textures
		public static Bitmap GeneratePasswordImage( string password )
		{
			Size measure = Size.Empty;
			using( Font f = new Font( "Georgia", 11.5f, FontStyle.Italic ) )
			{
				// A 1x1 scratch bitmap supplies a Graphics just for measuring the string.
				using( Bitmap tbmp = new Bitmap( 1, 1, PixelFormat.Format24bppRgb ) )
				{
					using( Graphics mg = Graphics.FromImage( tbmp ) )
					{
						SizeF s = mg.MeasureString( password, f );
						measure = Size.Ceiling( s );
					}
				}

				// The result is 8 pixels larger in each direction than the text, leaving room for
				// the 4-pixel inset and the slight rotation. The caller owns and must dispose it.
				Bitmap ret = new Bitmap( measure.Width + 8, measure.Height + 8 );

				// The text layer is 2 pixels larger so the dark grey copy, offset by one pixel
				// behind the black copy, is not clipped.
				using( Bitmap text = new Bitmap( measure.Width + 2, measure.Height + 2, PixelFormat.Format32bppArgb ) )
				{
					using( Graphics textg = Graphics.FromImage( text ) )
					{
						textg.TextRenderingHint = TextRenderingHint.AntiAlias;
						textg.DrawString( password, f, Brushes.DarkGray, 2, 2 );
						textg.DrawString( password, f, Brushes.Black, 1, 1 );
					}

					using( Graphics g = Graphics.FromImage( ret ) )
					{
						using( Brush dotBrush = new SolidBrush( Color.FromArgb( 64, Color.Black ) ) )
						{
							using( Brush dotBrush2 = new SolidBrush( Color.FromArgb( 64, Color.White ) ) )
							{
								using( Pen linePen = new Pen( Color.FromArgb( 64, Color.Black ), 1.5f ) )
								{
									g.Clear( Color.White );
									Random rand = new Random();
									// The number of dark dots equals the text width in pixels, and
									// the number of lines is half the text height, so wider or
									// taller text gets more noise.
									for (int i = 0; i < measure.Width; i++)
									{
										g.FillEllipse(dotBrush, rand.Next(ret.Width), rand.Next(ret.Height), 2, 2);
									}

									g.SmoothingMode = SmoothingMode.AntiAlias;
									for (int i = 0; i < measure.Height/2; i++)
									{
										g.DrawLine(linePen, rand.Next(ret.Width), rand.Next(ret.Height), rand.Next(ret.Width), rand.Next(ret.Height));
									}

									// Next's upper bound is exclusive, so rot ranges from -4.0 to
									// 3.6 degrees in steps of 0.4.
									float rot = rand.Next(-10, 10)/2.5f;
									// Translate, rotate and translate back turns the drawing about
									// the centre of the measured text instead of the bitmap's
									// corner.
									g.TranslateTransform((float)measure.Width/2, (float)measure.Height/2);
									g.RotateTransform(rot);
									g.TranslateTransform(-(float)measure.Width/2, -(float)measure.Height/2);
									g.InterpolationMode = InterpolationMode.HighQualityBicubic;
									g.DrawImage(text, new Rectangle(4, 4, text.Width, text.Height), 0, 0, text.Width, text.Height, GraphicsUnit.Pixel);
									g.RotateTransform(-rot);

									// Light dots are drawn last, on top of the text, to break up
									// its outline.
									for (int i = 0; i < measure.Width; i++)
									{
										g.FillEllipse(dotBrush2, rand.Next(ret.Width), rand.Next(ret.Height), 3, 3);
									}
								}
							}
						}
					}
				}

				return ret;
			}
		}
		#endregion
	}
}
