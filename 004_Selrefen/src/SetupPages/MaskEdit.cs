/*
 * Lets the user draw, select, move, resize and delete half-transparent rectangle and ellipse masks
 * over a camera preview image, and converts them to and from a camera's mask items. LoadFrom
 * scales stored mask areas from the camera's mask space into control pixels, building one
 * GraphicsPath shape per mask. SaveTo writes shape bounds back in control pixels and records the
 * control size as the new mask space. The mouse handlers share _Shapes, _Selected, _Drawing,
 * _MouseDown and _MouseDownOn: mouse-down acts according to the mode, mouse-move reshapes, and
 * mouse-up commits a drawn shape. _Shapes is kept topmost-first, so painting walks it backward and
 * hit testing walks it forward.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using Selrefen.Common;
using Selrefen.Garrilin;
using Selrefen.Controls;
using Selrefen.ObjectData;
using System.Windows.Forms;

namespace SetupPages
{
    /// <summary>
    /// Clear and DeleteSelected dispose the paths of the shapes they remove.
    /// </summary>
    [Author(Authors.Quametor), CreationDate("12/2/2004")]
    public class MaskEdit : FastImageBox
    {
        private CameraManager _Manager;
        /// <summary>
        /// Starts in Select mode, so clicks pick existing shapes until a draw mode is chosen.
        /// </summary>
        private MaskEditMode _EditMode = MaskEditMode.Select;

        public MaskEdit()
        {
            this.Size = new Size(200, 150);
            // Double buffering keeps the frequent Invalidate calls during drags from flickering.
            this.SetStyle(ControlStyles.DoubleBuffer, true);
        }

        public void Register(CameraManager manager)
        {
            _Manager = manager;
        }

        /// <summary>
        /// Clears the manager reference whatever manager is passed; unlike Reset, it does not
        /// remove the preview box.
        /// </summary>
        public void Unregister(CameraManager manager)
        {
            _Manager = null;
        }

        public MaskEditMode EditMode
        {
            get
            {
                return _EditMode;
            }
            set
            {
                // Only a real change repaints and raises EditModeChanged; OnMouseUp uses this
                // setter to switch back to Select after a shape is drawn.
                if (value != _EditMode)
                {
                    _EditMode = value;
                    Invalidate();
                    OnEditModeChanged(EventArgs.Empty);
                }
            }
        }

        public event EventHandler EditModeChanged;
        protected void OnEditModeChanged(EventArgs e)
        {
            if (this.EditModeChanged != null)
            {
                EditModeChanged(this, e);
            }
        }

        /// <summary>
        /// Disposes each shape's path before dropping the shapes, and clears the selection and any
        /// shape in progress so neither still refers to a disposed path.
        /// </summary>
        public void Clear()
        {
            _Selected = null;
            _Drawing = null;
            foreach (Shape s in _Shapes)
            {
                s.Path.Dispose();
            }
            _Shapes.Clear();
            Invalidate();
        }

        /// <summary>
        /// Camera last loaded by LoadFrom; Reset clears it.
        /// </summary>
        private CameraDevice _Camera;
        /// <summary>
        /// Registers this control as a preview box with the manager when one is given, then
        /// rebuilds all shapes from device.Camera; device itself must not be null, because its
        /// Camera is read without a check.
        /// </summary>
        public void LoadFrom(CameraManager manager, CameraDevice device)
        {
            _Manager = manager;

            if (_Manager != null) _Manager.AddPreviewBox(this, device, true);
            _Camera = device;

            // Scale factors map mask space to control pixels: a 200-pixel-wide control with
            // MaskWidth 400 gives xFactor 0.5, so a mask at X 100 with width 80 becomes X 50 with
            // width 40.
            double xFactor = (double)Width / device.Camera.MaskWidth;
            double yFactor = (double)Height / device.Camera.MaskHeight;
            this.Clear();
            foreach (CameraMask mask in device.Camera.MaskItems)
            {
                Rectangle area = mask.MaskArea;
                Rectangle normalized = new Rectangle(
                    (int)Math.Round(area.X * xFactor),
                    (int)Math.Round(mask.MaskArea.Y * yFactor),
                    (int)Math.Round(mask.MaskArea.Width * xFactor),
                    (int)Math.Round(mask.MaskArea.Height * yFactor)
                    );
                // Mask styles other than Ellipse and Rectangle produce no shape.
                switch (mask.Style)
                {
                    case CameraMaskStyle.Ellipse:
                        EllipseShape ep = new EllipseShape();
                        ep.Path.AddEllipse(normalized);
                        this._Shapes.Add(ep);
                        break;
                    case CameraMaskStyle.Rectangle:
                        RectangleShape rp = new RectangleShape();
                        rp.Path.AddRectangle(normalized);
                        this._Shapes.Add(rp);
                        break;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Undoes LoadFrom: it removes the preview box from the manager before forgetting the
        /// manager and the camera, then drops all shapes.
        /// </summary>
        public void Reset()
        {
            if (_Manager != null) _Manager.RemovePreviewBox(this);
            _Manager = null;
            _Camera = null;
            this.Clear();
        }

        /// <summary>
        /// Saves shapes in list order, so the topmost shape fills the first mask item. Areas are
        /// stored in control pixels, and MaskWidth and MaskHeight are set to the control size so
        /// LoadFrom can rescale them later.
        /// </summary>
        public void SaveTo(CameraDevice device)
        {
            int used = 0;
            CameraInformation cam = device.Camera;
            foreach (Shape s in _Shapes)
            {
                Rectangle boundsi = Rectangle.Round(s.Path.GetBounds());
                
                // Shapes whose rounded bounds have no width or height are not saved and use up no
                // mask item.
                if (boundsi.Width == 0 || boundsi.Height == 0) continue;
                
                CameraMaskStyle style;
                if (s is RectangleShape)
                {
                    style = CameraMaskStyle.Rectangle;
                }
                else
                {
                    style = CameraMaskStyle.Ellipse;
                }

                CameraMask mask;
                // Existing mask items are reused in place by index; a new CameraMask is
                // constructed for the camera only when they run out.
                if (used < cam.MaskItems.Count)
                {
                    mask = (CameraMask)cam.MaskItems[used];
                    mask.Style = style;
                    mask.MaskArea = boundsi;
                }
                else
                {
                    mask = new CameraMask(cam, style, boundsi);
                }
                used++;
            }
            // Items left over from earlier saves are deleted from the last index down to used;
            // with 3 stored items and 2 saved shapes, only index 2 is deleted.
            for (int i = cam.MaskItems.Count-1; i >= used; i--)
            {
                cam.MaskItems[i].Delete();
            }
            cam.MaskWidth = this.Width;
            cam.MaskHeight = this.Height;
        }

        /// <summary>
        /// Ordered topmost first: index 0 is painted last and hit-tested first.
        /// </summary>
        private ArrayList _Shapes = new ArrayList();
        /// <summary>
        /// Pointer position at the press, advanced on each move in Select mode.
        /// </summary>
        private Point _MouseDown;
        /// <summary>
        /// Handle or body grabbed at mouse-down; OnMouseMove uses it to choose how bounds change.
        /// </summary>
        private HitTestType _MouseDownOn;
        /// <summary>
        /// Set at mouse-down only when the left button was pressed.
        /// </summary>
        private bool _Dragging;

        /// <summary>
        /// Tests one shape against a point and reports which resize handle or the body was hit. The
        /// bounds are first grown by 4 pixels so that handles sticking out past the shape still
        /// count.
        /// </summary>
        public bool HitTest(Shape shape, int x, int y, out HitTestType hit)
        {
            RectangleF bounds;
            try
            {
                bounds = shape.Path.GetBounds();
            }
            catch
            {
                // A path whose bounds cannot be read counts as not hit.
                hit = HitTestType.Nowhere;
                return false;
            }
            bounds.Inflate(4, 4);
            if (bounds.Contains(x, y))
            {
                bounds.Inflate(-4, -4);
                // Every enum value is tried, but values without a handle get an empty rectangle
                // that contains no point, so only the eight handles can match here. A point inside
                // the grown bounds but on no handle is a body hit.
                foreach (HitTestType type in Enum.GetValues(typeof(HitTestType)))
                {
                    if (HandleArea(bounds, type).Contains(x, y))
                    {
                        hit = type;
                        return true;
                    }
                }
                hit = HitTestType.Shape;
                return true;
            }
            hit = HitTestType.Nowhere;
            return false;
        }

        /// <summary>
        /// Picks the shape under a point in priority order: handles of the selected shape first,
        /// then the other shapes topmost-first, then the selected shape's body. So a click on an
        /// overlapping shape inside the selection switches to it, while the selection's handles
        /// stay grabbable.
        /// </summary>
        public SetupPages.Shape HitTest(int x, int y, out HitTestType hit)
        {
            if (_Selected != null && HitTest(_Selected, x, y, out hit) && hit != HitTestType.Shape) return _Selected;
            foreach (Shape shape in _Shapes)
            {
                if (shape != _Selected && HitTest(shape, x, y, out hit))
                {
                    return shape;
                }
            }
            if (_Selected != null && HitTest(_Selected, x, y, out hit)) return _Selected;
            hit = HitTestType.Nowhere;
            return null;
        }

        /// <summary>
        /// Shape being drawn; it is not in _Shapes until OnMouseUp commits it.
        /// </summary>
        private Shape _Drawing;
        /// <summary>
        /// Selected shape, normally also held in _Shapes; painted green and outlined with handles.
        /// </summary>
        private Shape _Selected;

        /// <summary>
        /// The draw modes start a zero-size shape at the pointer, which OnMouseMove then grows.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            _Dragging = e.Button == MouseButtons.Left;
            _MouseDown = new Point(e.X, e.Y);
            if (_EditMode == MaskEditMode.DrawEllipse)
            {
                _Selected = null;
                _Drawing = new EllipseShape();
                _Drawing.Path.AddEllipse(e.X, e.Y, 0, 0);
            }
            else if (_EditMode == MaskEditMode.DrawRectangle)
            {
                _Selected = null;
                _Drawing = new RectangleShape();
                _Drawing.Path.AddRectangle(new Rectangle(e.X, e.Y, 0, 0));
            }
            else if (_EditMode == MaskEditMode.Select)
            {
                _Drawing = null;
                // Select mode stores the grabbed handle in _MouseDownOn for OnMouseMove.
                _Selected = HitTest(e.X, e.Y, out _MouseDownOn);
                if (_Selected != null)
                {
                    // Moving the hit shape to index 0 makes it topmost for painting and for later
                    // hit tests.
                    _Shapes.Remove(_Selected);
                    _Shapes.Insert(0, _Selected);
                }
            }
            else
            {
                _Selected = null;
                _Drawing = null;
            }
            Invalidate();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Does nothing without a selection; otherwise it removes the shape and disposes its path.
        /// </summary>
        public void DeleteSelected()
        {
            if (_Selected == null) return;
            _Shapes.Remove(_Selected);
            _Selected.Path.Dispose();
            _Selected = null;
            Invalidate();
        }

        /// <summary>
        /// Turns a rectangle with negative width or height into the same area with positive size; X
        /// 50 with width -20 becomes X 30 with width 20. Drags up or to the left produce such
        /// negative sizes.
        /// </summary>
        public static RectangleF Normalize(RectangleF rect)
        {
            if (rect.Width < 0)
            {
                rect.X += rect.Width;
                rect.Width = - rect.Width;
            }
            if (rect.Height < 0)
            {
                rect.Y += rect.Height;
                rect.Height = - rect.Height;
            }
            return rect;
        }

        /// <summary>
        /// Integer counterpart of the RectangleF overload, used while drawing rectangles.
        /// </summary>
        public static Rectangle Normalize(Rectangle rect)
        {
            if (rect.Width < 0)
            {
                rect.X += rect.Width;
                rect.Width = -rect.Width;
            }
            if (rect.Height < 0)
            {
                rect.Y += rect.Height;
                rect.Height = -rect.Height;
            }
            return rect;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // Acts only while the left button is still held.
            if (_Dragging && e.Button == MouseButtons.Left)
            {
                if (_EditMode == MaskEditMode.DrawEllipse)
                {
                    _Drawing.Path.Reset();
                    // Each move rebuilds the path from the fixed mouse-down corner to the current
                    // pointer.
                    _Drawing.Path.AddEllipse(_MouseDown.X, _MouseDown.Y, e.X - _MouseDown.X, e.Y - _MouseDown.Y);
                    Invalidate();
                }
                else if (_EditMode == MaskEditMode.DrawRectangle)
                {
                    _Drawing.Path.Reset();
                    _Drawing.Path.AddRectangle(Normalize(new Rectangle(_MouseDown.X, _MouseDown.Y, e.X - _MouseDown.X, e.Y - _MouseDown.Y)));
                    Invalidate();
                }
                else if (_EditMode == MaskEditMode.Select)
                {
                    if (_Selected != null)
                    {
                        // The new bounds start from the current path bounds and apply only the
                        // movement since the last event, because _MouseDown is advanced below.
                        RectangleF rect = _Selected.Path.GetBounds();
                        switch (_MouseDownOn)
                        {
                            // Corner and edge cases keep the opposite sides fixed: dragging the
                            // upper-left handle by (5, 3) on bounds (10, 10, 40, 30) gives (15,
                            // 13, 35, 27), so right and bottom stay at 50 and 40.
                            case HitTestType.UpperLeft:
                                {
                                    float left = rect.X + (e.X - _MouseDown.X);
                                    float top = rect.Y + (e.Y - _MouseDown.Y);
                                    rect = new RectangleF(left, top, rect.Width - (left - rect.X), rect.Height - (top - rect.Y));
                                    break;
                                }
                            case HitTestType.Top:
                                {
                                    float top = rect.Y + (e.Y - _MouseDown.Y);
                                    rect = new RectangleF(rect.X, top, rect.Width, rect.Height - (top - rect.Y));
                                    break;
                                }
                            case HitTestType.UpperRight:
                                {
                                    float top = rect.Y + (e.Y - _MouseDown.Y);
                                    rect = new RectangleF(rect.X, top, rect.Width + (e.X - _MouseDown.X), rect.Height - (top - rect.Y));
                                    break;
                                }
                            case HitTestType.Right:
                                {
                                    rect = new RectangleF(rect.X, rect.Y, rect.Width + (e.X - _MouseDown.X), rect.Height);
                                    break;
                                }
                            case HitTestType.LowerRight:
                                {
                                    rect = new RectangleF(rect.X, rect.Y, rect.Width + (e.X - _MouseDown.X), rect.Height + (e.Y - _MouseDown.Y));
                                    break;
                                }
                            case HitTestType.Bottom:
                                {
                                    rect = new RectangleF(rect.X, rect.Y, rect.Width, rect.Height + (e.Y - _MouseDown.Y));
                                    break;
                                }
                            case HitTestType.LowerLeft:
                                {
                                    float left = rect.X + (e.X - _MouseDown.X);
                                    rect = new RectangleF(left, rect.Y, rect.Width - (left - rect.X), rect.Height + (e.Y - _MouseDown.Y));
                                    break;
                                }
                            case HitTestType.Left:
                                {
                                    float left = rect.X + (e.X - _MouseDown.X);
                                    rect = new RectangleF(left, rect.Y, rect.Width - (left - rect.X), rect.Height);
                                    break;
                                }
                            // A body hit moves the whole rectangle without resizing it.
                            case HitTestType.Shape:
                                {
                                    rect.Offset(e.X - _MouseDown.X, e.Y - _MouseDown.Y);
                                    break;
                                }
                        }
                        // Advancing _MouseDown makes the next move's offsets relative to this
                        // event rather than to the original press.
                        _MouseDown = new Point(e.X, e.Y);
                        // When a handle is dragged past the opposite side, normalizing flips the
                        // shape instead of leaving a negative size.
                        rect = Normalize(rect);
                        // The path is rebuilt from the new bounds according to the shape's type.
                        if (_Selected is RectangleShape)
                        {
                            _Selected.Path.Reset();
                            _Selected.Path.AddRectangle(rect);
                            Invalidate();
                        }
                        else if (_Selected is EllipseShape)
                        {
                            _Selected.Path.Reset();
                            _Selected.Path.AddEllipse(rect);
                            Invalidate();
                        }
                    }
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            if (_Drawing != null)
            {
                // A click without a drag leaves zero-size bounds and adds nothing. A committed
                // shape goes on top, becomes selected and switches the control back to Select
                // mode.
                if (!_Drawing.Path.GetBounds().IsEmpty)
                {
                    _Shapes.Insert(0, _Drawing);
                    _Selected = _Drawing;
                    this.EditMode = MaskEditMode.Select;
                }
            }
            // Cleared in every case, so an uncommitted shape is dropped.
            _Drawing = null;
            Invalidate();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Draws the base image first, then each shape with a half-transparent fill: green for the
        /// selected shape and the one being drawn, crimson for the others.
        /// </summary>
        protected override void OnPaintBuffer(PaintEventArgs e)
        {
            base.OnPaintBuffer(e);
           
            using (Brush selected = new SolidBrush(Color.FromArgb(128, Color.LightGreen)))
            {
                using (Brush unselected = new SolidBrush(Color.FromArgb(128, Color.Crimson)))
                {
                    // Walking from the end paints index 0 last, so the shape hit-tested first is
                    // also drawn on top.
                    for (int i = _Shapes.Count - 1; i >= 0; i--)
                    {
                        Shape shape = (Shape)_Shapes[i];
                        if (shape == _Selected)
                        {
                            // The outline and handles are drawn before the fill, so the
                            // translucent fill covers them inside the shape.
                            DrawDecorations(e, shape);
                            e.Graphics.FillPath(selected, shape.Path);
                        }
                        else
                        {
                            e.Graphics.FillPath(unselected, shape.Path);
                        }
                    }
                    if (_Drawing != null)
                    {
                        DrawDecorations(e, _Drawing);
                        e.Graphics.FillPath(selected, _Drawing.Path);
                    }
                }
            }
        }

        /// <summary>
        /// Draws an 8-pixel square centred on the handle point, the same square HandleArea uses for
        /// hit testing.
        /// </summary>
        private void DrawHandle(System.Windows.Forms.PaintEventArgs e, float x, float y)
        {
            RectangleF rect = new RectangleF(x, y, 0, 0);
            rect.Inflate(4, 4);
            e.Graphics.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
        }

        private RectangleF Inflated(float x, float y)
        {
            return new RectangleF(x - 4, y - 4, 8, 8);
        }

        /// <summary>
        /// Returns the 8x8 hit square around a corner or edge midpoint of the bounds; bounds at X
        /// 10 with width 40 put the Top handle's centre at X 30.
        /// </summary>
        private RectangleF HandleArea(RectangleF bounds, HitTestType handle)
        {
            switch (handle)
            {
                case HitTestType.UpperLeft:
                    return Inflated(bounds.X, bounds.Y);
                case HitTestType.Top:
                    return Inflated(bounds.X + bounds.Width / 2, bounds.Y);
                case HitTestType.UpperRight:
                    return Inflated(bounds.Right, bounds.Y);
                case HitTestType.Right:
                    return Inflated(bounds.Right, bounds.Y + bounds.Height / 2);
                case HitTestType.LowerRight:
                    return Inflated(bounds.Right, bounds.Bottom);
                case HitTestType.Bottom:
                    return Inflated(bounds.X + bounds.Width / 2, bounds.Bottom);
                case HitTestType.LowerLeft:
                    return Inflated(bounds.X, bounds.Bottom);
                case HitTestType.Left:
                    return Inflated(bounds.X, bounds.Y + bounds.Height / 2);
            }
            return RectangleF.Empty;
        }

        /// <summary>
        /// Draws a hatched bounding box in the fore and back colours, plus the eight handles at the
        /// positions HandleArea tests.
        /// </summary>
        private void DrawDecorations(PaintEventArgs e, Shape forShape)
        {
            RectangleF bounds = forShape.Path.GetBounds();
            using (Brush penBrush = new HatchBrush(HatchStyle.Percent50, ForeColor, BackColor))
            {
                using (Pen selectedDecorations = new Pen(penBrush))
                {
                    e.Graphics.DrawRectangle(selectedDecorations, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    DrawHandle(e, bounds.X, bounds.Y);
                    DrawHandle(e, bounds.X + bounds.Width / 2, bounds.Y);
                    DrawHandle(e, bounds.Right, bounds.Y);
                    DrawHandle(e, bounds.Right, bounds.Y + bounds.Height / 2);
                    DrawHandle(e, bounds.Right, bounds.Bottom);
                    DrawHandle(e, bounds.X + bounds.Width / 2, bounds.Bottom);
                    DrawHandle(e, bounds.X, bounds.Bottom);
                    DrawHandle(e, bounds.X, bounds.Y + bounds.Height / 2);
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Delete removes the selected shape after the base key handling.
            if (e.KeyCode == Keys.Delete) DeleteSelected();
        }
    }

    /// <summary>
    /// Owns one GraphicsPath in control coordinates. The subclasses add nothing; they serve as type
    /// tags that choose the mask style and how a path is rebuilt.
    /// </summary>
    public class Shape
    {
        private System.Drawing.Drawing2D.GraphicsPath _Path = new System.Drawing.Drawing2D.GraphicsPath();
        public System.Drawing.Drawing2D.GraphicsPath Path { get { return _Path; } }
    }

    public class RectangleShape : Shape
    {
    }

    public class EllipseShape : Shape
    {
    }
}
