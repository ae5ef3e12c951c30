using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Базовый конторл - контейнер. Содержит транспроант.
    /// </summary>
    public class SvgMaskedTextBox : Panel
    {
        /// <summary>
        /// Картинка на поверхности
        /// </summary>
        private Bitmap[] _imgsDrawState;

        /// <summary>
        /// Путь к файлу с картинками.
        /// </summary>
        private String _svgPath;

        private GdiRenderer _renderer;

        private RenderingNode _graphicsRoot;

        /// <summary>
        /// Состоние отображения.
        /// </summary>
        private SvgDrawState _drawState;

        /// <summary>
        /// Размеры контрола.
        /// </summary>
        private Rectangle _bounds;

        /// <summary>
        /// Область ручного ввода.
        /// </summary>
        private Region _rgnEditArea;

        /// <summary>
        /// Область ручного ввода.
        /// </summary>
        private RectangleF _rctEditArea;

        /// <summary>
        /// Область ручного ввода.
        /// </summary>
        private MaskedTextBox _transparentMaskedTextBox;

        private Boolean _isHot;

        private Boolean _isPressed;

        /// <summary>
        /// Конструктор контрола-контейнера.
        /// </summary>
        public SvgMaskedTextBox()
        {
            // switch off layout of child containers
            SuspendLayout();
            // enable double-buffering
            DoubleBuffered = true;
            // create array for control pictures
            _imgsDrawState = new Bitmap[4];
            // no picture paths
            _svgPath = String.Empty;
            // create a renderer
            _renderer = new GdiRenderer();
            // reset hot flag
            _isHot = false;
            // reset pressed flag
            _isPressed = false;
            _drawState = GetDrawState();
            AutoSize = false;

            _transparentMaskedTextBox = new MaskedTextBox();
            Controls.Add(_transparentMaskedTextBox);
            _transparentMaskedTextBox.BorderStyle = BorderStyle.FixedSingle;
            _transparentMaskedTextBox.MouseEnter += MaskedTextBox_MouseEnter;
            _transparentMaskedTextBox.MouseLeave += MaskedTextBox_MouseLeave;
            _transparentMaskedTextBox.MouseDown += MaskedTextBox_MouseDown;
            _transparentMaskedTextBox.MouseUp += MaskedTextBox_MouseUp;
            _transparentMaskedTextBox.Click += MaskedTextBox_Click;

            ResumeLayout(false);

        }

        #region Support routines
        /// <summary>
        ///    Построение битмапов для отображения контрола
        /// </summary>
        private void RenderControl()
        {
            if (_renderer != null && _graphicsRoot != null)
            {

                // reset transformation matrix
                Matrix svgZoomMatrix = new Matrix();
                // Index of the matching draw state; stays -1 until an element id is found in
                // SvgComponentsStates.SvgDrawStateStr.
                Int32 idx = -1;

                // iterate through the image
                foreach (RenderingNode node in _graphicsRoot.ChildNodesList)
                {

                    // check the SvgG type id
                    SvgG containerNode = node as SvgG;
                    // Only group nodes are considered; other top-level nodes are ignored and never
                    // drawn into a state bitmap.
                    if (containerNode != null)
                    {
                        // get the element ID
                        String elementID = ((SvgG)node).Attributes.ID;
                        if (!String.IsNullOrEmpty(elementID))
                        {
                            // check if element has ID
                            // and element is edit area
                            if (elementID == "Edit_Area")
                            {
                                // show up the element
                                ((SvgG)node).SetAttribute("display", "inline");
                                // get it's path and it's CTM matrix
                                GraphicsPath rctPath = ((SvgG)node).GetGraphicsPath();
                                // get box matrix
                                svgZoomMatrix = ((SvgG)node).GetCTMTransform();
                                // update edit area rectangle
                                rctPath.Transform(svgZoomMatrix);
                                // update edit area rectangle actual size
                                _rctEditArea = rctPath.GetBounds();
                                // update edit area region size
                                _rgnEditArea = new Region(rctPath);
                                // free memory
                                rctPath.Dispose();
                            }
                            else
                            {
                                // find index for the element with such ID
                                idx = Array.IndexOf(SvgComponentsStates.SvgDrawStateStr, elementID);
                                // Ids not in the state name list give -1 and fail this check, so
                                // stray groups cannot write past the four bitmap slots.
                                if (idx >= _imgsDrawState.GetLowerBound(0) && idx <= _imgsDrawState.GetUpperBound(0))
                                {
                                    // show up the element
                                    ((SvgG)node).SetAttribute("display", "inline");
                                    // render element to the appropriate bitmap
                                    _imgsDrawState[idx] = BitmapManager.Instance.RenderNoSourceCopy(node, new Size(Width, Height));
                                }
                            }
                        }
                    }
                } // foreach(RenderingNode node in _graphicsRoot.ChildNodesList)
            }
        }

        /// <summary>
        /// Scales the root group so the SVG's own width and height fill the current control size,
        /// e.g. a 200x40 drawing in a 400x40 control gives ScaleX 2 and ScaleY 1. The view box is
        /// cleared so it does not add a second scaling.
        /// </summary>
        private void TuneControlSize()
        {
            if (_graphicsRoot != null && _graphicsRoot is SvgG)
            {
                // A zero width or height here makes the scale infinite or NaN, because Single
                // division does not throw.
                Single gWidth = ((SvgG)_graphicsRoot).Attributes.Width;
                Single gHeight = ((SvgG)_graphicsRoot).Attributes.Height;
                Single scaleX = Width / gWidth;
                Single scaleY = Height / gHeight;
                ((SvgG)_graphicsRoot).ScaleX = scaleX;
                ((SvgG)_graphicsRoot).ScaleY = scaleY;
                ((SvgG)_graphicsRoot).Attributes.ViewBox = RectangleF.Empty;
            }
        }

        /// <summary>
        /// Sizes and places the text entry from _rctEditArea, so it must run after RenderControl
        /// has measured the edit area.
        /// </summary>
        private void TuneEditSize()
        {
            // no editor;
            if (_transparentMaskedTextBox == null) return;

            Graphics gr = _transparentMaskedTextBox.CreateGraphics();
            Font baseFont = new Font(_transparentMaskedTextBox.Font.FontFamily, 10, _transparentMaskedTextBox.Font.Style);
            // Measures a reference glyph at 10 points so the font can be scaled to the edit area
            // height: an area 30 pixels high with a glyph 15 pixels high gives 30 / 15 * 10 = 20
            // points.
            SizeF baseSize = gr.MeasureString("G", baseFont);
            Single newSize = _rctEditArea.Height / baseSize.Height * baseFont.SizeInPoints;
            // Font rejects a size of zero or less, so an empty or missing edit area falls back to
            // a tiny positive size.
            newSize = newSize > 0 ? newSize : 0.01f;
            _transparentMaskedTextBox.Font = new Font(_transparentMaskedTextBox.Font.FontFamily, newSize, _transparentMaskedTextBox.Font.Style);
            // Setting a known width first lets the next line read the border overhead as Width
            // minus ClientSize.Width, which is then added so the client area matches the edit area
            // width.
            _transparentMaskedTextBox.Width = 10;
            _transparentMaskedTextBox.Width = (Int32)_rctEditArea.Width + (_transparentMaskedTextBox.Width - _transparentMaskedTextBox.ClientSize.Width);

            // Centres the entry on the edit area; its height follows the font, so it may be taller
            // or shorter than the area.
            _transparentMaskedTextBox.Left = (Int32)(_rctEditArea.Left + _rctEditArea.Width / 2 - _transparentMaskedTextBox.Width / 2);
            _transparentMaskedTextBox.Top = (Int32)(_rctEditArea.Top + _rctEditArea.Height / 2 - _transparentMaskedTextBox.Height / 2);
            // Clips the entry to the edit area inset by one pixel, converted from this control's
            // coordinates to the entry's, so its border is cut away and only the text shows over
            // the skin.
            _transparentMaskedTextBox.Region = new Region(_transparentMaskedTextBox.RectangleToClient(RectangleToScreen(new Rectangle((Int32)_rctEditArea.X + 1, (Int32)_rctEditArea.Y+1, (Int32)_rctEditArea.Width - 2, (Int32)_rctEditArea.Height-1))));
        }

        /// <summary>
        ///    Получение состояния контрола
        /// </summary>
        /// <returns></returns>
        private SvgDrawState GetDrawState()
        {
            // Priority order is Disabled, then Pressed, then Hot, then Normal; OnPaint relies on
            // this order when it falls back to lower states.
            if (!Enabled)
                return SvgDrawState.Disabled;
            if (_isPressed)
                return SvgDrawState.Pressed;
            if (_isHot)
                return SvgDrawState.Hot;
            return SvgDrawState.Normal;

        }

        /// <summary>
        /// The handlers below forward the child's mouse events to this panel, so hovering or
        /// clicking the entry drives the same hot and pressed skin as the panel itself.
        /// </summary>
        private void MaskedTextBox_MouseEnter(Object sender, EventArgs e)
        {
            OnMouseEnter(e);
        }

        private void MaskedTextBox_MouseLeave(Object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }
        
        private void MaskedTextBox_MouseDown(Object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void MaskedTextBox_MouseUp(Object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void MaskedTextBox_Click(Object sender, EventArgs e)
        {
            OnClick(e);
        }

        #endregion

        #region Events handlers
        /// <summary>
        ///    Обработчик изменения размера конроола
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // switch off autolayout
            SuspendLayout();
            // update controls; geometry
            TuneControlSize();
            // draw the control
            RenderControl();
            // update the edit field; geometry
            TuneEditSize();
            // update appearance
            Invalidate();
            // hadle event
            base.OnSizeChanged(e);
            // switch on autolayout
            ResumeLayout();
        }

        /// <summary>
        ///    Обработка возникновения события "курсор мыши зашел на контрол"
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(EventArgs e)
        {
            // set is hot state
            _isHot = true;
            // A button already held while entering shows the pressed skin straight away.
            _isPressed = ((MouseButtons & MouseButtons.Left) == MouseButtons.Left);
            // if states differs
            if (GetDrawState() != _drawState)
                // update appearance
                Invalidate();
            // hadle event
            base.OnMouseEnter(e);
        }

        /// <summary>
        ///    Обработка возникновения события "курсор мыши ушел с контрола"
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            // reset is hot state
            _isHot = false;
            _isPressed = false;
            // if states differs
            if (GetDrawState() != _drawState)
                // update appearance
                Invalidate();
            // hadle event
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Pressing a button other than the left one clears the pressed flag.
            _isPressed = ((e.Button & MouseButtons.Left) == MouseButtons.Left);
            // if states differs
            if (GetDrawState() != _drawState)
                // update appearance
                Invalidate();
            // hadle event
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // MouseUp reports the released button, so releasing the left button sets the flag true
            // here; OnClick, which follows, resets it.
            _isPressed = ((e.Button & MouseButtons.Left) == MouseButtons.Left);
            // if states differs
            if (GetDrawState() != _drawState)
                // update appearance
                Invalidate();
            // hadle event
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Clears the pressed state after a full click.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            // reset pressed state
            _isPressed = false;
            // if states differs
            if (GetDrawState() != _drawState)
                // update appearance
                Invalidate();
            // hadle event
            base.OnClick(e);
        }

        /// <summary>
        /// Enabled is read live in GetDrawState, so only a repaint is needed.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // if states differs
            if (GetDrawState() != _drawState)
                // update appearance
                Invalidate();
            // hadle event
            base.OnEnabledChanged(e);
        }


        /// <summary>
        ///    Обработчик перерисовки контрола
        /// </summary>
        /// <param name="pe"></param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // no drawing in design mode
            if (DesignMode)
            {
                base.OnPaint(pe);
                return;
            }
            // get current state
            _drawState = GetDrawState();
            // downgrade state
            while (_imgsDrawState[(Int32)_drawState] == null && _drawState > 0)
            {
                // Steps down one state at a time until a bitmap exists, so a skin without a
                // Disabled image falls back to Hot, then Normal.
                _drawState = (SvgDrawState)(((Int32)_drawState) - 1);
            }
            // check
            if (_imgsDrawState[(Int32)_drawState] != null)
            {
                // Bitmaps are rendered at the control size in RenderControl, so they are drawn
                // unscaled at the origin.
                pe.Graphics.DrawImage(_imgsDrawState[(Int32)_drawState], new Point(0, 0));
            }
            else
                base.OnPaint(pe);
        }
        #endregion

        #region Exposed properties
        /// <summary>
        /// Управляет значением исходного SVG-файла
        /// </summary>
        [Category("Misc"), DefaultValue(""), Description("Path to the SVG file with control face description")]
        public String SVGSource
        {
            get
            {
                return _svgPath;
            }
            // Setting the path reloads and re-renders at once; an empty or null path only clears
            // the skin, and old bitmaps stay in place until a new render replaces them.
            set
            {
                // update value
                _svgPath = value;
                // reset node
                _graphicsRoot = null;
                // no empty string and not null
                if (!String.IsNullOrEmpty(_svgPath) && _renderer != null)
                {
                    // create SVG document
                    SvgDocument svgDoc = new SvgDocument(null);
                    // process SVG
                    svgDoc.Load(_svgPath);
                    // set as static (whithout scripts)
                    svgDoc.Static = true;
                    // build tree
                    if (svgDoc.RootElement != null)
                    {
                        // build render tree
                        _graphicsRoot = _renderer.BuildTreeFromDOM(svgDoc);
                        // The tree root is assumed to be an SvgG; any other node type makes these
                        // casts throw.
                        Single svgWidth = ((SvgG)_graphicsRoot).Attributes.Width;
                        Single svgHeight = ((SvgG)_graphicsRoot).Attributes.Height;
                        ((SvgG)_graphicsRoot).Attributes.ViewBox = RectangleF.Empty;
                        // Resizing triggers OnSizeChanged, which already rescales and renders; the
                        // RenderControl call below then renders once more.
                        Size = new Size((int)svgWidth, (int)svgHeight);
                        // build control appearance
                        RenderControl();
                    }
                    // free document
                    svgDoc.RemoveAll();
                    svgDoc = null;
                }
            }
        }

        /// <summary>
        ///    Свойства AutoSize
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override Boolean AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            // Any value is ignored so the size always comes from the SVG or the layout, never from
            // the content.
            set
            {
                base.AutoSize = false;
            }
        }

        /// <summary>
        ///    Text Box for editing
        /// </summary>
        [Category("Misc")]
        public MaskedTextBox Editor
        {
            get
            {
                return _transparentMaskedTextBox;
            }
            // Null is ignored, so the property always keeps an editor. A replacement editor is not
            // added to Controls and its events are not hooked, unlike the one built in the
            // constructor.
            set
            {
                // not nulls
                if (value != null)
                {
                    // save link
                    _transparentMaskedTextBox = value;
                }
            }
        }
        #endregion
    }
}
