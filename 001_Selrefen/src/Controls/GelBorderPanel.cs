using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	/// <summary>
	/// A container panel that paints a rounded gel border as its background.
	/// </summary>
	[Author(Authors.NateObnolia)]
	[CreationDate("9/20/2004")]
	[
	System.ComponentModel.Designer("System.Windows.Forms.Design.UserControlDocumentDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.ComponentModel.Design.IRootDesigner)), 
	System.ComponentModel.Designer(typeof(System.Windows.Forms.Design.ParentControlDesigner))
	]
	public class GelBorderPanel : ContainerControlBase
	{
		#region Members

		private GelPainter
			_Painter;
		private Color
			_BaseColor		=Color.LightGreen;
		private int
			_BorderWidth	=23;
		private int
			_Radius			=12;

		#endregion
		#region Lifetime Methods

		public GelBorderPanel()
		{
			SetStyle(
				ControlStyles.UserPaint | ControlStyles.Opaque |
				ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, true);
			_Painter = new GelPainter();
			_Painter.State = GelState.Normal;
			BackgroundMode = BackgroundMode.PartiallyTransparent;
		}

		#endregion
		#region Resizing

		protected override void OnResize(EventArgs e)
		{
			NotifyBackgroundChanged();
			base.OnResize (e);
		}

		#endregion
		#region Coloring

		/// <summary>
		/// Represents the color used to start the gelButtonStyle.
		/// </summary>
		public Color BaseColor
		{
			get
			{ return _BaseColor; }
			set
			{
				if (value == _BaseColor)
					return;
				_BaseColor = value;
				_Painter.GelColor = _BaseColor;
				NotifyBackgroundChanged();
			}
		}

		#endregion
		#region OnPaintBackground

		protected override void OnPaintBackgroundForChild(PaintBackgroundEventArgs e)
		{
			if (Width <= 0 || Height <= 0)
				return;
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle r = ClientRectangle;
			Point offset = e.Offset;
			r.Offset(-offset.X, -e.Offset.Y);
			_Painter.FillRectangle(e.Graphics, r, _Radius, GelStage.All);
		}
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// This countermands the base class's implementation of OnPaintBackground(). We don't want our background
			// to be repainted whenever our parent's background changes...
		}

		#endregion
		#region OnPaint

		protected override void OnPaint(PaintEventArgs e)
		{
			if (Width <= 0 || Height <= 0)
				return;
			if (BackgroundMode != BackgroundMode.Opaque)
				PaintParentBackground(e);
			
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			_Painter.FillRectangle(e.Graphics, ClientRectangle, _Radius, GelStage.All);
		}
		/// <summary>
		/// The width of your border (in pixels).
		/// </summary>
		[System.ComponentModel.DefaultValue(23)]
		public int BorderWidth
		{
			get { return _BorderWidth; }
			set
			{
				if (value < 1)
					return;
				if (value == _BorderWidth)
					return;
				_BorderWidth = value;
				_Radius = _BorderWidth / 2;
				NotifyBackgroundChanged();
			}
		}

		#endregion
		#region Color Settings

		public override void ApplyColorSettings(ColorSettings c)
		{
			ForeColor = c.NormalTextColor;
			if (c.IsTwoColorScheme || !(Parent is Selrefen.Notifications.NotificationForm))
				// Then the Notification color scheme doesn't apply to us.
				BaseColor = c.NormalButtonColor;
		}
		#endregion
	}
}
