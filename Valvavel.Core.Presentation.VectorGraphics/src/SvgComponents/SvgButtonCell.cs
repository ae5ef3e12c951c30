/*
 * Paints a DataGridView button cell with an SVG-rendered button. One per-thread SvgButton is drawn
 * into one per-thread bitmap, and that image is copied into each cell's bounds. The GraphicsRoot
 * and SvgSource setters write through to that shared button, so the last values set on a thread
 * affect every cell that paints on it. Clone copies the renderer, graphics root and source through
 * those setters, which pushes them to the shared button again. Paint grows the bitmap as needed,
 * parents the button to the grid, and leaves only the border to the base class.
 */
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    public class SvgButtonCell : DataGridViewButtonCell
    {
        /// <summary>
        /// A ThreadStatic field initializer runs on one thread only, so other threads start with
        /// null here; the constructor creates any missing instance for the current thread.
        /// </summary>
        [ThreadStatic()]
        static Bitmap renderingBitmap = new Bitmap(1, 1);
        [ThreadStatic()]
        static SvgButton _paintingSvgButton;
        public SvgButtonCell()
        {
            if (_paintingSvgButton == null)
            {
                _paintingSvgButton = new SvgButton();
            }
            if (renderingBitmap == null)
            {
                renderingBitmap = new Bitmap(1, 1);
            }
        }

        private GdiRenderer _renderer = null;
        private RenderingNode _graphicsRoot = null;
        private string _svgPath = "";

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
            DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // Clears the editing control's text so the SVG button is shown without a caption while
            // editing.
            SvgButtonGridControl ctl = DataGridView.EditingControl as SvgButtonGridControl;
            ctl.Text = "";
        }
        public override Type EditType
        {
            get
            {
                return typeof(SvgButtonGridControl);
            }
        }

        public override Type ValueType
        {
            get
            {
                return typeof(String);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                return "";
            }
        }

        public override object Clone()
        {
            SvgButtonCell myClone = base.Clone() as SvgButtonCell;
            if (myClone != null)
            {
                myClone.Renderer = this.Renderer;
                myClone.GraphicsRoot = GraphicsRoot;
                myClone.SvgSource = SvgSource;
            }
            return myClone;
        }
        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            if (this.DataGridView == null)
            {
                // A cell that is not yet attached to a grid reports -1 by -1 instead of measuring.
                return new Size(-1, -1);
            }
            Size sz = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
            if (_paintingSvgButton != null)
            {
                // When the shared button exists, its size replaces the base measurement, so
                // constraintSize and the cell style have no effect on the result.
                sz = _paintingSvgButton.Size;
            }
            return sz;
        }
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (this.DataGridView == null)
            {
                return;
            }
            // The bitmap is replaced only when it is too narrow or too short. For example, a 1x1
            // bitmap becomes 80x24 for an 80x24 button; a later 60x30 button replaces it with
            // 60x30.
            if (renderingBitmap.Width < _paintingSvgButton.Width || renderingBitmap.Height < _paintingSvgButton.Height)
            {
                renderingBitmap.Dispose();
                renderingBitmap = new Bitmap(_paintingSvgButton.Width, _paintingSvgButton.Height);
            }

            // The button is re-parented when it has no parent or its parent is hidden, and it
            // reloads its source only if it has no graphics root yet.
            if (_paintingSvgButton.Parent == null || !_paintingSvgButton.Parent.Visible)
            {
                _paintingSvgButton.Parent = this.DataGridView;
                if (_paintingSvgButton.GraphicsRoot == null)
                {
                    _paintingSvgButton.RefreshSvgSource();
                }
            }

            Color backColor = cellStyle.BackColor;
            // The source rectangle starts at the origin, so only the button-sized corner of a
            // possibly larger bitmap is drawn and then copied.
            Rectangle boundsRectangle = new Rectangle(0, 0, _paintingSvgButton.Width, _paintingSvgButton.Height);
            if (boundsRectangle.Width > 0 && boundsRectangle.Height > 0)
            {
                _paintingSvgButton.DrawToBitmap(renderingBitmap, boundsRectangle);
                //Now paint the button on graphics
                graphics.DrawImage(renderingBitmap, new Rectangle(cellBounds.Location, _paintingSvgButton.Size), boundsRectangle,
                    GraphicsUnit.Pixel);
            }
            // Only the border is delegated to the base class, so no base background or text is
            // drawn over the bitmap.
            if ((paintParts & DataGridViewPaintParts.Border) != 0)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle,
                advancedBorderStyle, DataGridViewPaintParts.Border);
            }
        }

        public GdiRenderer Renderer
        {
            get
            {
                // The renderer is fetched lazily from BitmapManager and cached for this cell.
                if (_renderer == null)
                {
                    _renderer = BitmapManager.Instance.Renderer;
                }
                return _renderer;
            }
            set
            {
                _renderer = value;
            }
        }
        public RenderingNode GraphicsRoot
        {
            get
            {
                // The first read caches the shared button's root, so later changes to the shared
                // button do not reach this cell's value.
                if (_graphicsRoot == null)
                {
                    _graphicsRoot = _paintingSvgButton.GraphicsRoot;
                }
                return _graphicsRoot;
            }
            set
            {
                _graphicsRoot = value;
                _paintingSvgButton.GraphicsRoot = _graphicsRoot;
            }
        }

        public string SvgSource
        {
            get
            {
                // A null or empty path is read again from the shared button on each access until a
                // non-empty value is cached.
                if (string.IsNullOrEmpty(_svgPath))
                {
                    _svgPath = _paintingSvgButton.SVGSource;
                }
                return _svgPath;
            }
            set
            {
                _svgPath = value;
                if (_paintingSvgButton.Parent == null || !_paintingSvgButton.Parent.Visible)
                {
                    _paintingSvgButton.Parent = this.DataGridView;
                }
                _paintingSvgButton.SVGSource = _svgPath;
            }
        }
    }
}
