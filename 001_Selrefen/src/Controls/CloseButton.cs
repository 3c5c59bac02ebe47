/*
 * Draws a fixed-size crimson gel button marked with a white X, with no text or image. The
 * constructor writes the color through the base property, so GelButton's painting uses it, and its
 * ApplyColorSettings keeps any Crimson base color. The stored size fields fix the bounds on every
 * change, and ScaleCore is the only path that alters them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
    [CreationDate("12/11/2005")]
    [Author(Authors.LorraRel)]
    public class CloseButton : GelButton
    {
        private int _SizeX = 16;
        private int _SizeY = 16;

        public CloseButton ( )
        {
            base.BaseColor = Color.Crimson;
            this.Size = new Size ( this._SizeX, this._SizeY );
            SetStyle ( ControlStyles.FixedWidth | ControlStyles.FixedHeight, true);
        }

        /// <summary>
        /// These members hide the base members from the designer: reads return constants and writes
        /// are dropped, though code holding a GelButton reference still reaches the base members.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool Pushed {
            get {
                return false;
            }
            set {
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool ToggleButton {
            get {
                return false;
            }
            set {
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Color BaseColor {
            get {
                return Color.Crimson;
            }
            set {
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Color PushedColor {
            get {
                return Color.Empty;
            }
            set {
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string Text {
            get {
                return null;
            }
            set {
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Image Image {
            get {
                return null;
            }
            set {
            }
        }

        protected override void ScaleCore(float dx, float dy)
        {
            // The fields are updated before base.ScaleCore, which resizes through SetBoundsCore,
            // so the new size survives; for example, a factor of 1.25 turns 16 into 20.
            this._SizeX = (int)Math.Round ( (double)(this._SizeX*dx));
            this._SizeY = (int)Math.Round ( (double)(this._SizeY*dy));
            
            base.ScaleCore(dx, dy);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            // The requested width and height are ignored in favor of the stored size.
            base.SetBoundsCore(x, y, this._SizeX, this._SizeY, specified);
        }

        protected override void OnPaintImage(PaintEventArgs e, out RectangleF textRectangle)
        {
            // Left empty, since OnPaintText below draws nothing.
            textRectangle = RectangleF.Empty;
            Rectangle r = ClientRectangle;
            // On a 16x16 client this leaves (3,3,10,10), so the strokes run from (3,3) to (12,12)
            // and from (12,3) to (3,12).
            r.Inflate( -3, -3 );
            using (Pen p = new Pen(Brushes.White, 2.5f)) {
                e.Graphics.DrawLine ( p, r.X, r.Y, r.Right-1, r.Bottom-1);
                e.Graphics.DrawLine ( p, r.Right-1, r.Y, r.X, r.Bottom-1);
            }
        }

        protected override void OnPaintText(PaintEventArgs e, RectangleF textRectangle) {
        }
    }
}
