using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Collections;
using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Views;
using Valvavel.Core.Presentation.VectorGraphics.Net;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using Valvavel.Core.Presentation.VectorGraphics.Scripting;
using Monitor = Valvavel.Core.Presentation.VectorGraphics.Scripting.ClosureEventMonitor;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// A UserControl that provides a panel showing a document of the 
    /// W3C SVG 1.0 recommendation
    /// </summary>
    public class SVGPanel : UserControl
    {
        #region Constants

        /// <summary>
        /// SVG namespace URI, registered under the prefix "svg" in the document's namespace manager
        /// by InitializeEvents.
        /// </summary>
        private const string NameSpace = "http://www.w3.org/2000/svg";
        /// <summary>
        /// Looked up next to the executable by SetupStyleSheets; it becomes the user agent
        /// stylesheet only when the file exists.
        /// </summary>
        private static readonly string UserAgentCssFileName = "useragent.css";
        /// <summary>
        /// Fallback user stylesheet next to the executable, used only when no stylesheet was chosen
        /// through SetUserStyle.
        /// </summary>
        private static readonly string UserCssFileName = "user.css";

        #endregion

        #region public Delegates

        /// <summary>
        /// Host handlers fill in the arguments of the two embedded-control events; after they
        /// return, the panel reads back the control or controls they assigned and adopts them as
        /// children.
        /// </summary>
        public delegate void SvgElementEventHandler(object sender, SvgElementEventArgs e);
        public delegate void SvgEmbeddedControlEventHandler(object sender, SvgEmbeddedControlEventArgs e);
        public delegate void SvgAllEmbeddedControlsEventHandler(object sender, SvgAllEmbeddedControlsEventArgs e);

        #endregion

        #region public enums

        /// <summary>
        /// Fitting mode of the SVG document
        /// </summary>
        public enum FittingEnum
        {
            /// <summary>
            /// No fitting
            /// </summary>
            None = 0,
            /// <summary>
            /// Automatic fitting to the control area
            /// </summary>
            Fill = 1,
            /// <summary>
            /// After changes size of the control SVGDocument resizes to the width 
            /// of control area with the original proportions
            /// </summary>
            Width = 2,      
            /// <summary>
            /// After changes size of the control SVGDocument resizes to the height
            /// of control area with the original proportions
            /// </summary>
            Height = 3,     
        }

        /// <summary>
        /// Print mode
        /// </summary>
        public enum PrintEnum
        {
            /// <summary>
            /// Document prints in its original size
            /// </summary>
            OriginalSize = 0,
            /// <summary>
            /// Document prints in maximum available size
            /// </summary>
            FitToPage = 1,  
            /// <summary>
            /// Document prints in the size of Panel
            /// </summary>
            Manually = 2,    
        }

        /// <summary>
        /// ScrollBars visibility
        /// </summary>
        public enum ScrollBarsEnum
        {
            /// <summary>
            /// ScrollBars are invisible
            /// </summary>
            None = 0,
            /// <summary>
            /// Only Horizontal ScrollBar is visible
            /// </summary>
            Horizontal = 1, 
            /// <summary>
            /// Only Vertical ScrollBar is visible
            /// </summary>
            Vertical = 2,   
            /// <summary>
            /// Both ScrollBars are visible
            /// </summary>
            Both = 3,       
        }

        /// <summary>
        /// Navigation mode
        /// </summary>
        public enum AnchorEnum
        {
            /// <summary>
            /// Left Upper Corner
            /// </summary>
            LeftUpperBorder = 0,
            /// <summary>
            /// Right Upper Corner
            /// </summary>
            RightUpperBorder = 1,
            /// <summary>
            /// Left Lower Corner
            /// </summary>
            LeftLowerBorder = 2,
            /// <summary>
            /// Right Lower Corner
            /// </summary>
            RightLowerBorder = 3,   
            /// <summary>
            /// Center
            /// </summary>
            Center = 4,
        }

        #endregion

        #region private structs
        /// <summary>
        /// One record per scripted event attribute that InitializeEvents finds; the
        /// embedded-control mouse handlers search these records to map a control name to an element
        /// id.
        /// </summary>
        private struct CtrlEvent
        {
            /// <summary>
            /// Id of the element that carries the attribute, or of the referenced element when the
            /// attribute sat on a use element.
            /// </summary>
            public string ctrlName;
            public string eventName;
            /// <summary>
            /// The attribute's script text, stored as found.
            /// </summary>
            public string functName;
        }
        #endregion

        #region private fields
        /// <summary>
        /// Root of the rendering tree that Render, RenderOnScroll, AdjustSVGSize and DrawPart work
        /// on; the load paths, Draw(RenderingNode) and DrawDeSerialized set it, and Clear sets it
        /// to null.
        /// </summary>
        private RenderingNode _rootGraphNode;
        /// <summary>
        /// Owns the raster bitmap, the view box and the invalid rectangle; its OnRender callback is
        /// wired back to this panel's OnRender in the constructor.
        /// </summary>
        private GdiRenderer _renderer;
        /// <summary>
        /// Holds the current document and its source; most methods reach the document through it.
        /// </summary>
        private SvgWindow window;

        /// <summary>
        /// Backing value for AutoSize; the load paths read it to size the panel to the tree's
        /// bounds.
        /// </summary>
        private bool autoSize;
        private bool _bindingControls;

        /// <summary>
        /// Set by the load paths and DrawDeSerialized; the scroll handlers and OnResize skip their
        /// work until it is true.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// True between OnMouseDown and OnMouseUp; together with the Alt key and isInPanningMode it
        /// enables drag panning.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// True while ScrollBarsVisible is None, so drag panning and scroll bars exclude each
        /// other.
        /// </summary>
        private bool isInPanningMode = true;
        /// <summary>
        /// Cursor to restore on mouse up; OnMouseDown and CheckCursor store it.
        /// </summary>
        private Cursor cursor;
        /// <summary>
        /// Fitting mode that AdjustSVGSize applies on each render.
        /// </summary>
        private FittingEnum _fitting;
        private ScrollBarsEnum _scrollBarsVisible;
        /// <summary>
        /// Size of the scrollable content in pixels; renderOnly resets it to the client size,
        /// SetScrollPanelSize grows it to the tree's bounds, and DisplayScrollBars and
        /// SetScrollBarValues read it for visibility and ranges.
        /// </summary>
        private Size _scrollPanelSize;
        /// <summary>
        /// Scale limits and current scale, all in per cent where 100 is natural size; the
        /// ScaleFactor setter clamps into [min, max], while Zoom, SourceURL, DrawDeSerialized and
        /// the out-of-memory path also write the field directly.
        /// </summary>
        private float _scaleFactorMax = 500.0F;
        private float _scaleFactorMin = 10.0F;
        private float _scaleFactor = 100.0F;
        /// <summary>
        /// Control name to the rendering node whose BoundingRect places that control; filled
        /// together with _controls, both keyed by Control.Name.
        /// </summary>
        private Hashtable _ctrlsHash = new Hashtable();
        /// <summary>
        /// Control name to control instance; RefreshCtrlsBaseCoord expects every key of _ctrlsHash
        /// to be present here too.
        /// </summary>
        private Hashtable _controls = new Hashtable();
        /// <summary>
        /// CtrlEvent records, rebuilt on each load by InitializeEvents.
        /// </summary>
        private ArrayList _ctrlEvents = new ArrayList();
        /// <summary>
        /// Stylesheet paths found by FindUserStyleSheets; refilled on each read of UserStyles.
        /// </summary>
        private ArrayList _userStyles = new ArrayList();
        /// <summary>
        /// Stylesheet path that SetupStyleSheets applies as the user sheet; an empty string selects
        /// user.css instead.
        /// </summary>
        private string _currentUserStyle = "";
        /// <summary>
        /// Declared width and height of the root group, captured at load; FittingEnum.None restores
        /// them and the Width and Height fitting modes divide by them. SourceURL sets both to 0
        /// before loading.
        /// </summary>
        private float _originWidth = float.MinValue;
        private float _originHeight = float.MinValue;
        private HScrollBar _HScroll;
        private VScrollBar _VScroll;
        /// <summary>
        /// Graphics that OnPaint prefers over the paint event's; OnRender creates one when none is
        /// set and sets the field back to null when done.
        /// </summary>
        private Graphics surface;
        private PrintEnum _printingMode;
        /// <summary>
        /// Step, in per cent, used by Zoom and by the scale reduction after an out-of-memory
        /// render.
        /// </summary>
        private const float _scaleStep = 10.0F;
        /// <summary>
        /// Set by the first mouse down after a SourceURL load; from then on every mouse move also
        /// sends a focus event to the renderer.
        /// </summary>
        private bool _isDocumentActivated;
        /// <summary>
        /// Ids outlined with _HighlightPen on every repaint through DrawHighlitingElements.
        /// </summary>
        private List<string> _HighlightPlaceholders = new List<string>();
        /// <summary>
        /// Id of the single help-group outline; null or empty draws none.
        /// </summary>
        private string _HighlighHelpGroup;
        private Pen _HighlightPen = new Pen(Color.Red, 4);
        private Pen _HelpGroupPenDefined = new Pen(Color.Green, 4);
        private Pen _HelpGroupPenUndefined = new Pen(Color.Red, 4);
        /// <summary>
        /// Points at _HelpGroupPenDefined or _HelpGroupPenUndefined, as chosen by
        /// HighlightHelpGroup.
        /// </summary>
        private Pen _HelpGroupPen;
        /// <summary>
        /// Current pan offset in pixels, the negated scroll bar values; the view box origin is
        /// (-shiftX, -shiftY), and controls and highlight rectangles are drawn displaced by it.
        /// Example: HScroll.Value 150 gives shiftX -150 and a view box starting at x 150.
        /// </summary>
        private int shiftX, shiftY;
        /// <summary>
        /// Last mouse position; -1 means no move has been seen yet, so the first drag sample only
        /// records the position.
        /// </summary>
        private int lastX = -1, lastY = -1;
        /// <summary>
        /// Mime type to engine type; GetScriptEngineByMimeType creates engines from it on first
        /// request.
        /// </summary>
        private TypeDictionary scriptEngineByMimeType;
        /// <summary>
        /// Engine instances per mime type for the current document; UnloadEngines closes and clears
        /// them before each load.
        /// </summary>
        private Hashtable scriptEngines = new Hashtable();
        private System.ComponentModel.IContainer components;
        private PrintDocument printDoc;
        private PageSetupDialog pageSetupDialog;
        private PrintPreviewDialog printPreviewDialog;
        private PrintDialog printDialog;
        private const int WM_MOUSEWHEEL = 522; // 0x20A
        /// <summary>
        /// Wheel delta of one notch; OnMouseWheel divides the event delta by it to count notches.
        /// </summary>
        private const int WHEEL_DELTA = 120;
        #endregion

        /// <summary>
        /// Creates a new instance of <see cref="T:SVGPanel"/> class
        /// </summary>
        public SVGPanel() : base()
        {
            // Creates the print document and dialogs first, so Print and the dialog methods have
            // them.
            InitializeComponent();

            // UserPaint, AllPaintingInWmPaint and DoubleBuffer make OnPaint draw the whole control
            // into a back buffer without a separate background erase, which limits flicker when
            // the raster is redrawn.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Mouse input reaches the overridden mouse handlers of this control directly.
            SetStyle(ControlStyles.UserMouse, true);

            // Scrolling uses the embedded bars created below; the AutoScroll override keeps the
            // base value false.
            this.AutoScroll = false;
            // JScriptEngine handles application/ecmascript; GetScriptEngineByMimeType also maps
            // text/ecmascript, text/javascript, application/javascript and an empty type to this
            // key.
            scriptEngineByMimeType = new TypeDictionary();
            SetMimeTypeEngineType(@"application/ecmascript", typeof(JScriptEngine));
            _renderer = new GdiRenderer();
            // The renderer calls OnRender when it wants its raster shown.
            _renderer.OnRender = OnRender;
            window = new SvgWindow(this, _renderer);
            // Starting from the client size keeps both bars hidden until content larger than the
            // control is measured.
            _scrollPanelSize = ClientSize;

            // Add the embedded scroll bars.
            _HScroll = new HScrollBar();
            // The bars stay out of the tab order and sit at its end.
            _HScroll.TabStop = false;
            _HScroll.TabIndex = int.MaxValue;

            _VScroll = new VScrollBar();
            _VScroll.TabStop = false;
            _VScroll.TabIndex = int.MaxValue - 1;
            // Only the vertical bar is hidden here; the horizontal bar keeps its default
            // visibility until DisplayScrollBars first runs.
            _VScroll.Visible = false;

            // ClearControls removes every child and re-adds these two, so they survive each
            // control collection.
            this.Controls.Add(_HScroll);
            this.Controls.Add(_VScroll);

            // Panning is driven by the Scroll events; the ValueChanged handlers are empty.
            _VScroll.Scroll += new ScrollEventHandler(VScrollBar_Scroll);
            _VScroll.ValueChanged += new EventHandler(VScrollBar_ValueChanged);
            _HScroll.Scroll += new ScrollEventHandler(HScrollBar_Scroll);
            _HScroll.ValueChanged += new EventHandler(HScrollBar_ValueChanged);

            this.BackColor = Color.White;
            _printingMode = PrintEnum.OriginalSize;

            // Keeps the renderer's background color equal to the panel's on later changes.
            this.BackColorChanged += new EventHandler(OnBackColorChanged);

            // Green outline until HighlightHelpGroup chooses otherwise.
            _HelpGroupPen = _HelpGroupPenDefined;
        }

        #region Public Events

        public event SvgElementEventHandler SvgElementToolTip;
        public event SvgEmbeddedControlEventHandler SvgEmbeddedControl;
        public event SvgAllEmbeddedControlsEventHandler SvgAllEmbeddedControls;

        #endregion

        #region Protected Events

        /// <summary>
        /// Raises the <see cref="E:SvgElementToolTip"/> event.
        /// </summary>
        /// <param name="e">A <see cref="SvgElementEventArgs"/> that contains the event data.</param>
        protected virtual void OnSvgElementToolTip(SvgElementEventArgs e)
        {
            // Raised from MouseMoveHandler for the element under the mouse.
            if (SvgElementToolTip != null)
                this.SvgElementToolTip(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:SvgEmbeddedControl"/> event.
        /// </summary>
        /// <param name="e">A <see cref="SvgEmbeddedControlEventArgs"/> that contains the event data.</param>
        protected virtual void OnSvgEmbeddedControl(SvgEmbeddedControlEventArgs e)
        {
            // A control assigned by a handler is parented to this panel here;
            // CollectCustomControls then registers it under its Name.
            if (SvgEmbeddedControl != null)
            {
                this.SvgEmbeddedControl(this, e);
                if (e.EmbeddedControl != null)
                    e.EmbeddedControl.Parent = this;
            }
        }

        /// <summary>
        /// Batch version used when BindingControls is true: handlers fill EmbeddedControl on the
        /// listed entries, and each non-null one is parented to this panel.
        /// </summary>
        protected virtual void OnSvgAllEmbeddedControls(SvgAllEmbeddedControlsEventArgs e)
        {
            if (this.SvgAllEmbeddedControls != null)
            {
                this.SvgAllEmbeddedControls(this, e);
                foreach (SvgEmbeddedControlInfo controlInfo in e.ControlsListInfo)
                {
                    if (controlInfo.EmbeddedControl != null)
                        controlInfo.EmbeddedControl.Parent = this;
                }
            }
        }
        #endregion

        #region Private Events

        /// <summary>
        /// Turns an embedded control's mouse leave into a DOM mouseout on the matching element.
        /// Matching tests whether the recorded element id contains the control's name, so control
        /// "pump" matches id "pump1" and also "mainpump"; the first match in _ctrlEvents wins. An
        /// empty control name matches the first record, because every string contains the empty
        /// string.
        /// </summary>
        private void OnEmbControlMouseLeave(object Sender, EventArgs e)
        {
            if (Sender is Control)
            {
                string CtrlName = (Sender as Control).Name;
                foreach (CtrlEvent el in _ctrlEvents)
                {
                    if ((el.ctrlName.Contains(CtrlName)) && (window != null) && (window.Document != null))
                    {
                        // When the element is instantiated through a use element, the event goes
                        // to that instance instead of the element itself.
                        SvgElement element = (SvgElement)window.Document.GetElementById(el.ctrlName);
                        IEventTarget target = null;
                        if (element.ElementInstance != null)
                        {
                            target = element.ElementInstance as IEventTarget;
                        }
                        else
                        {
                            target = element;
                        }
                        // A missing target ends the search instead of trying later records.
                        if (target == null) return;
                        // No pointer position is passed for a leave, so all coordinates are zero.
                        target.DispatchEvent(new MouseEvent(EventType.MouseOut, true, false, null, 0,
                                                            0, 0, 0, 0, false, false, false, false, 0, null, false));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed by HookEmbeddedControl; no DOM event is sent when the mouse enters a control.
        /// </summary>
        private void OnEmbControlMouseEnter(object Sender, EventArgs e)
        {
        }

        /// <summary>
        /// Forwards a move over an embedded control as a DOM mousemove on the element whose id
        /// contains the control's name, with the same first-match search as the leave handler.
        /// </summary>
        protected void OnEmbControlMouseMove(object Sender, MouseEventArgs e)
        {
            if (Sender is Control)
            {
                string CtrlName = (Sender as Control).Name;
                foreach (CtrlEvent el in _ctrlEvents)
                {
                    if ((el.ctrlName.Contains(CtrlName)) && (window != null) && (window.Document != null))
                    {
                        SvgElement element = (SvgElement)window.Document.GetElementById(el.ctrlName);
                        IEventTarget target = null;
                        if (element.ElementInstance != null)
                        {
                            target = element.ElementInstance as IEventTarget;
                        }
                        else
                        {
                            target = element;
                        }
                        if (target == null) return;
                        // e.X and e.Y are relative to the embedded control, not to the panel, and
                        // fill both the screen and the client coordinate slots.
                        target.DispatchEvent(new MouseEvent(EventType.MouseMove, true, false, null, 0,
                                                            e.X, e.Y, e.X, e.Y, false, false, false, false, 0, null, false));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a press as a DOM mousedown, matched and positioned like the move handler.
        /// </summary>
        protected void OnEmbControlMouseDown(object Sender, MouseEventArgs e)
        {
            if (Sender is Control)
            {
                string CtrlName = (Sender as Control).Name;
                foreach (CtrlEvent el in _ctrlEvents)
                {
                    if ((el.ctrlName.Contains(CtrlName)) && (window != null) && (window.Document != null))
                    {
                        SvgElement element = (SvgElement)window.Document.GetElementById(el.ctrlName);
                        IEventTarget target = null;
                        if (element.ElementInstance != null)
                        {
                            target = element.ElementInstance as IEventTarget;
                        }
                        else
                        {
                            target = element;
                        }
                        if (target == null) return;
                        target.DispatchEvent(new MouseEvent(EventType.MouseDown, true, false, null, 0,
                                                            e.X, e.Y, e.X, e.Y, false, false, false, false, 0, null, false));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a release as a DOM mouseup, matched and positioned like the move handler.
        /// </summary>
        protected void OnEmbControlMouseUp(object Sender, MouseEventArgs e)
        {
            if (Sender is Control)
            {
                string CtrlName = (Sender as Control).Name;
                foreach (CtrlEvent el in _ctrlEvents)
                {
                    if ((el.ctrlName.Contains(CtrlName)) && (window != null) && (window.Document != null))
                    {
                        SvgElement element = (SvgElement)window.Document.GetElementById(el.ctrlName);
                        IEventTarget target = null;
                        if (element.ElementInstance != null)
                        {
                            target = element.ElementInstance as IEventTarget;
                        }
                        else
                        {
                            target = element;
                        }
                        if (target == null) return;
                        target.DispatchEvent(new MouseEvent(EventType.MouseUp, true, false, null, 0,
                                                            e.X, e.Y, e.X, e.Y, false, false, false, false, 0, null, false));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a click as a DOM click, matched and positioned like the move handler.
        /// </summary>
        protected void OnEmbControlMouseClick(object Sender, MouseEventArgs e)
        {
            if (Sender is Control)
            {
                string CtrlName = (Sender as Control).Name;
                foreach (CtrlEvent el in _ctrlEvents)
                {
                    if ((el.ctrlName.Contains(CtrlName)) && (window != null) && (window.Document != null))
                    {
                        SvgElement element = (SvgElement)window.Document.GetElementById(el.ctrlName);
                        IEventTarget target = null;
                        if (element.ElementInstance != null)
                        {
                            target = element.ElementInstance as IEventTarget;
                        }
                        else
                        {
                            target = element;
                        }
                        if (target == null) return;
                        target.DispatchEvent(new MouseEvent(EventType.Click, true, false, null, 0,
                                                            e.X, e.Y, e.X, e.Y, false, false, false, false, 0, null, false));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// On the first record whose id contains the control's name, shows that name in a message
        /// box and stops; it dispatches no DOM event.
        /// </summary>
        protected void OnEmbControlClick(object Sender, EventArgs e)
        {
            if (Sender is Control)
            {
                string CtrlName = (Sender as Control).Name;
                foreach (CtrlEvent el in _ctrlEvents)
                {
                    if (el.ctrlName.Contains(CtrlName))
                    {
                        MessageBox.Show((Sender as Control).Name, "test");
                        return;
                    }
                }
            }
        }

        #endregion

        #region Protected & Internal Methods

        /// <summary>
        /// Chooses the paint path for the renderer's callback: an empty rectangle with at least one
        /// shift component zero gets a full Draw; otherwise any non-zero shift selects the shifted
        /// Draw; otherwise only the given rectangle is copied. Examples: empty rect with shift
        /// (0,0) draws everything; rect (10,10,50,50) with shift (0,0) copies that rectangle; any
        /// rect with shift (-40,-20) takes the shifted path.
        /// </summary>
        public void OnRender(RectangleF updatedRect)
        {
            if (surface == null)
                surface = CreateGraphics();
            if ((updatedRect == RectangleF.Empty) && ((shiftX == 0) || (shiftY == 0)))
                Draw(surface);
            else if ((shiftX != 0) || (shiftY != 0))
                Draw(surface,shiftX,shiftY);
            else
                Draw(surface, updatedRect);
            // Clearing the field makes the next call create a new Graphics.
            surface = null;
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Forwards mouse moves to the renderer and, with the button held, Alt pressed and no
        /// scroll bars allowed, pans by the distance moved since the previous event.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            MouseEventArgs mouseEvent = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            base.OnMouseMove(mouseEvent);
            // A repeated position returns before panning and before the renderer sees the event.
            if ((lastX == e.X) && (lastY == e.Y))
            {
                return;
            }

            if ((isMouseDown) && (isInPanningMode) && ((ModifierKeys & Keys.Alt) == Keys.Alt))
            {
                if ((lastX != -1) && (lastY != -1))
                {
                    // Example: last (100,80), now (112,75) adds 12 to shiftX and -5 to shiftY.
                    shiftX += e.X - lastX;
                    shiftY += e.Y - lastY;
                }
                Cursor = Cursors.Hand;

                if ((shiftY != 0) || (shiftX != 0))
                {
                    if (surface == null)
                        surface = CreateGraphics();
                    // Redraw goes through OnRender with the display rectangle and a non-zero
                    // shift, which selects the shifted Draw that moves embedded controls.
                    if (_renderer.RasterImage != null)
                        OnRender(DisplayRectangle);
                }
            }

            // Recorded on every move, with or without a drag, so a drag starts from the last seen
            // position.
            lastX = e.X;
            lastY = e.Y;
            _renderer.OnMouseEvent("mousemove", mouseEvent);
            // After the first mouse down, each move is also sent as a focus event.
            if (_isDocumentActivated)
                _renderer.OnMouseEvent("focus", mouseEvent);
        }

        /// <summary>
        /// Sends mousedown to the renderer, marks the document active for focus events, and saves
        /// the cursor that mouse up restores.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            MouseEventArgs mouseEvent = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            base.OnMouseDown(mouseEvent);
            _renderer.OnMouseEvent("mousedown", mouseEvent);
            _isDocumentActivated = true;

            cursor = this.Cursor;
            isMouseDown = true;
        }

        /// <summary>
        /// Restoring the saved cursor undoes the hand cursor set while panning.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            MouseEventArgs mouseEvent = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            base.OnMouseUp(mouseEvent);
            _renderer.OnMouseEvent("mouseup", mouseEvent);
            isMouseDown = false;
            if (cursor != null)
            {
                this.Cursor = cursor;
            }
        }

        /// <summary>
        /// A click reaches the renderer as an activate event; mousedown and mouseup were sent
        /// separately.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            MouseEventArgs mouseEvent = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            base.OnMouseClick(mouseEvent);
            _renderer.OnMouseEvent("activate", mouseEvent);
        }

        /// <summary>
        /// Scrolls vertically by whole wheel notches times SmallChange, clamped to the bar's range,
        /// and only while the vertical bar is visible.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (e.Delta != 0 && _VScroll.Visible)
            {
                // Integer division: delta 120 with SmallChange 20 gives 20, delta 240 gives 40,
                // and a delta of 60 gives 0 and leaves the view unchanged.
                int jump = e.Delta / WHEEL_DELTA * _VScroll.SmallChange;
                if (jump < 0)
                {
                    // Scrolling down stops at Maximum - LargeChange. Example: Maximum 500,
                    // LargeChange 100, Value 380, jump -40: 20 < 40, so jump becomes -20 and Value
                    // ends at 400.
                    if (_VScroll.Maximum - _VScroll.Value - _VScroll.LargeChange < Math.Abs(jump))
                    {
                        jump = _VScroll.Value - _VScroll.Maximum + _VScroll.LargeChange;
                    }
                }
                if (jump > 0)
                {
                    // Scrolling up stops at Minimum. Example: Value 15 with jump 20 gives jump 15,
                    // and Value ends at 0.
                    if (_VScroll.Value - _VScroll.Minimum < jump)
                    {
                        jump = _VScroll.Value - _VScroll.Minimum;
                    }
                }
                // Value moves against jump while shiftY moves with it, keeping shiftY equal to
                // -Value.
                _VScroll.Value -= jump;
                shiftY += jump;

                // The view box must hold the new position before RenderOnScroll renders the
                // uncovered strip.
                _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                RenderOnScroll(0, jump);
            }
            // Base handling follows, so MouseWheel subscribers see the event after the view has
            // moved.
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.GotFocus"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            // Passes focus on to the active child control, such as an embedded control that had
            // focus.
            base.OnGotFocus(e);
            if (this.ActiveControl != null)
            {
                ActiveControl.Focus();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// If true then Collect all custom controls in one event
        /// </summary>
        [Category("Data")]
        [DefaultValue("false")]
        [Description("If true then Collect all custom controls in one event")]
        public bool BindingControls
        {
            // When true, control collection raises SvgAllEmbeddedControls once with every
            // candidate element; when false it raises SvgEmbeddedControl per element. A change
            // takes effect on the next collection.
            get { return _bindingControls; }
            set { this._bindingControls = value; }
        }

        /// <summary>
        /// Gets or sets the URL of the document currently being display in this 
        /// SVGPanel.
        /// </summary>
        [Category("Data")]
        [DefaultValue("")]
        [Description("The URL of the document currently being display in this SVGPanel")]
        public string SourceURL
        {
            // Reading returns the window's source; setting clears activation, zeroes the stored
            // original size, resets the scale to 100 per cent and loads the new source through
            // Load.
            get { return window.Src; }
            set
            {
                _isDocumentActivated = false;
                _originHeight = 0;
                _originWidth = 0;
                _scaleFactor = 100F;
                Load(value);
            }
        }

        /// <summary>
        /// Exposes the window that holds the current document.
        /// </summary>
        [Category("Data")]
        [DefaultValue("")]
        [Description("The Window Interface connected to the SVGPanel")]
        public ISvgWindow Window
        {
            get { return window; }
        }

        /// <summary>
        /// Turning AutoSize on with a loaded tree hides the scroll bars and sizes the panel to the
        /// tree's bounds; the load paths repeat that sizing while it stays on.
        /// </summary>
        public override bool AutoSize
        {
            get { return this.autoSize; }
            set
            {
                this.autoSize = value;
                if ((value) && (_rootGraphNode != null))
                {
                    ScrollBarsVisible = SVGPanel.ScrollBarsEnum.None;
                    Size = _rootGraphNode.BoundingRect.Size.ToSize();
                }
            }
        }

        /// <summary>
        /// Maximum scale factor of the image (in per cent)
        /// </summary>
        [Category("Layout")]
        [DefaultValue("1")]
        [Description("Maximum scale factor of the image (in per cent)")]
        public float ScaleFactorMax
        {
            // Changing a limit does not re-clamp the current scale; the ScaleFactor setter applies
            // it on the next assignment.
            get { return _scaleFactorMax; }
            set { _scaleFactorMax = value; }
        }

        /// <summary>
        /// Minimum scale factor of the image (in per cent)
        /// </summary>
        [Category("Layout")]
        [DefaultValue("1")]
        [Description("Minimum scale factor of the image (in per cent)")]
        public float ScaleFactorMin
        {
            get { return _scaleFactorMin; }
            set { _scaleFactorMin = value; }
        }

        /// <summary>
        /// Scale factor of the image (in per cent)
        /// </summary>
        [Category("Layout")]
        [DefaultValue("1")]
        [Description("Scale factor of the image (in per cent)")]
        public float ScaleFactor
        {
            // Clamps into [ScaleFactorMin, ScaleFactorMax]: with 10 and 500, assigning 650 stores
            // 500 and assigning 4 stores 10. Nothing is redrawn until Render runs.
            get {  return _scaleFactor; }
            set
            {
                if (value > _scaleFactorMax)
                    _scaleFactor = _scaleFactorMax;
                else if (value < _scaleFactorMin)
                    _scaleFactor = _scaleFactorMin;
                else
                    _scaleFactor = value;
            }
        }

        /// <summary>
        /// Scale factor of the image in fraction of 1 (eq. ScaleFactor/100)
        /// </summary>
        [Category("Layout")]
        [DefaultValue("1")]
        [Description("Scale factor of the image in fraction of 1 (eq. ScaleFactor/100)")]
        public float ScaleFactorFraction
        {
            // Example: 150 per cent gives 1.5, the value AdjustSVGSize writes to the root group's
            // ScaleX and ScaleY.
            get { return _scaleFactor / 100.0f; }
        }

        /// <summary>
        /// Automatic fitting
        /// </summary>
        [Category("Layout")]
        [DefaultValue("0")]
        [Description("Automatic fitting")]
        public FittingEnum Fitting
        {
            // Setting a mode also resets the pan and both scroll positions to zero; the new mode
            // is applied by AdjustSVGSize on the next render.
            get { return _fitting; }
            set
            {
                _fitting = value;
                if ((shiftX != 0) || (shiftY != 0))
                {
                    shiftY = 0;
                    shiftX = 0;
                }
                _HScroll.Value = 0;
                _VScroll.Value = 0;
            }
        }

        /// <summary>
        /// ScrollBars visibility
        /// </summary>
        [Category("Layout")]
        [DefaultValue("0")]
        [Description("ScrollBars visibility")]
        public ScrollBarsEnum ScrollBarsVisible
        {
            // Setting a mode recomputes bar visibility and ranges without content bounds, then
            // turns drag panning off whenever any bar is allowed.
            get { return _scrollBarsVisible; }
            set
            {
                _scrollBarsVisible = value;
                DisplayScrollBars(RectangleF.Empty);
                SetScrollBarValues();
                if ((_scrollBarsVisible == ScrollBarsEnum.Both) ||
                    (_scrollBarsVisible == ScrollBarsEnum.Horizontal) ||
                    (_scrollBarsVisible == ScrollBarsEnum.Vertical))
                    isInPanningMode = false;
                else
                    isInPanningMode = true;
            }
        }

        /// <summary>
        /// See ScrollBarsVisible property instead
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AutoScroll
        {
            // The setter ignores the value and keeps base scrolling off; the embedded bars do the
            // scrolling.
            get { return base.AutoScroll; }
            set { base.AutoScroll = false; }
        }

        /// <summary>
        /// Print Mode of the Document
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PrintEnum PrintingMode
        {
            // Read by the print page handler to choose placement and scale.
            get { return _printingMode; }
            set  { _printingMode = value; }
        }

        /// <summary>
        /// Graphics that OnPaint and OnRender use instead of creating their own; OnRender sets it
        /// back to null after each call.
        /// </summary>
        public Graphics Surface
        {
            get { return surface; }
            set { surface = value; }
        }

        /// <summary>
        /// The renderer's invalid rectangle; the load paths reset it to empty.
        /// </summary>
        public RectangleF InvalidRect
        {
            get { return _renderer.InvalidRect; }
        }

        /// <summary>
        /// Each read rescans the document's directory and refills the same list instance.
        /// </summary>
        public ArrayList UserStyles
        {
            get
            {
                FindUserStyleSheets();
                return _userStyles;
            }
        }
        /// <summary>
        /// Return root RenderingNode. For Binary Serialization.
        /// </summary>
        public RenderingNode RootGraphNode
        {
            get { return _rootGraphNode; }
        }
        /// <summary>
        /// The live list; ids added directly are outlined from the next repaint on, not
        /// immediately.
        /// </summary>
        public List<string> HighlightPlaceholders
        {
            get { return _HighlightPlaceholders; }
        }

        /// <summary>
        /// Return ScrollBars shifts
        /// </summary>
        public Point Shift
        {
            // Current pan offset, the negated scroll bar values.
            get
            {
                return new Point(shiftX, shiftY);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reloads the current document's URL with a chosen user stylesheet. An empty name or a
        /// path that does not exist reloads with the default user.css handling.
        /// </summary>
        public void SetUserStyle(string styleName)
        {
            if (window.Document == null)
                return;

            if (styleName == "")
            {
                _currentUserStyle = "";
                Load(window.Document.Url);
                return;
            }
            FileInfo fileInfo = new FileInfo(styleName);
            // The path is kept only for the duration of this load so SetupStyleSheets picks it up;
            // it is cleared afterward, so a later reload falls back to the default again.
            if (fileInfo.Exists)
            {
                _currentUserStyle = styleName;
                Load(window.Document.Url);
                _currentUserStyle = "";
            }
            else
            {
                _currentUserStyle = "";
                Load(window.Document.Url);
            }
        }

        /// <summary>
        /// Pans so the element's bounding box sits at the requested anchor of the client area.
        /// newShiftX/Y are first computed as wanted shifts and then turned into clamped scroll
        /// values; each axis moves only while its bar is visible, and when no rendering node is
        /// found nothing moves.
        /// </summary>
        public void JumpToId(string ID, AnchorEnum mode)
        {
            SvgElement el = GetElementByID(ID);
            RenderingNode elRN = _renderer.FindRenderingNode(el);
            int newShiftX = -shiftX, newShiftY = -shiftY;
            if (elRN != null)
            {
                RectangleF bboxRect = elRN.BoundingRect;
                switch (mode)
                {
                    case AnchorEnum.LeftUpperBorder:
                        newShiftX = (int)(-bboxRect.X);
                        newShiftY = (int)(-bboxRect.Y);
                        break;
                    case AnchorEnum.LeftLowerBorder:
                        newShiftX = (int)(-bboxRect.X);
                        newShiftY = (int)(-bboxRect.Y + (ClientRectangle.Height - bboxRect.Height));
                        break;
                    case AnchorEnum.RightLowerBorder:
                        newShiftX = (int)(-bboxRect.X + (ClientRectangle.Width - bboxRect.Width));
                        newShiftY = (int)(-bboxRect.Y + (ClientRectangle.Height - bboxRect.Height));
                        break;
                    case AnchorEnum.RightUpperBorder:
                        newShiftX = (int)(-bboxRect.X + (ClientRectangle.Width - bboxRect.Width));
                        newShiftY = (int)(-bboxRect.Y);
                        break;
                    case AnchorEnum.Center:
                        // Example for Center: box X 800, width 100, client width 400 gives -800 +
                        // (200 - 50) = -650, so scroll value 650 and the box spans 150 to 250 on
                        // screen.
                        newShiftX = (int)(-bboxRect.X + (ClientRectangle.Width / 2 - bboxRect.Width / 2));
                        newShiftY = (int)(-bboxRect.Y + (ClientRectangle.Height / 2 - bboxRect.Height / 2));
                        break;
                }
                int oldShiftX = 0, oldShiftY = 0;
                if (_VScroll.Visible)
                {
                    // From here newShiftY holds a scroll value, clamped to [Minimum, Maximum -
                    // LargeChange + 1].
                    newShiftY = Math.Max(Math.Min(-newShiftY, _VScroll.Maximum - _VScroll.LargeChange + 1),
                                                       _VScroll.Minimum);
                    _VScroll.Value = newShiftY;
                    // oldShiftY becomes new value minus old value, and RenderOnScroll gets its
                    // negation, matching the Scroll handlers' OldValue - NewValue. Example: value
                    // 100 to 300 passes -200, so the raster slides up 200 pixels.
                    oldShiftY = shiftY + newShiftY;
                    shiftY = -newShiftY;
                }
                // Vertical movement is rendered with its own view box before the horizontal step;
                // with a hidden bar the offset is 0 and RenderOnScroll returns at once.
                _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                RenderOnScroll(0, -oldShiftY);
                if (_HScroll.Visible)
                {
                    // Same clamping and strip rendering for the horizontal axis, using the already
                    // updated vertical position.
                    newShiftX = Math.Max(Math.Min(-newShiftX, _HScroll.Maximum - _HScroll.LargeChange + 1),
                                                       _HScroll.Minimum);
                    _HScroll.Value = newShiftX;
                    oldShiftX = shiftX + newShiftX;
                    shiftX = -newShiftX;
                }

                _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                RenderOnScroll(-oldShiftX, 0);
            }
        }

        /// <summary>
        /// Null when no document is loaded.
        /// </summary>
        public SvgElement GetElementByID(string elementID)
        {
            if (window.Document != null)
                return (SvgElement)window.Document.GetElementById(elementID);
            return null;
        }

        /// <summary>
        /// Keys are control names as registered during collection, not element ids; null when no
        /// document is loaded.
        /// </summary>
        public object GetControlByID(string controlID)
        {
            if (window.Document != null)
                return _controls[controlID];
            return null;
        }

        /// <summary>
        /// The dialogs all share printDoc, whose page handler renders the panel's content.
        /// </summary>
        public void ShowPageSetupDialog()
        {
            pageSetupDialog.ShowDialog();
        }

        public void ShowPrintPreviewDialog()
        {
            printPreviewDialog.ShowDialog();
        }

        /// <summary>
        /// Prints only when the user confirms the print dialog.
        /// </summary>
        public void Print()
        {
            if (printDialog.ShowDialog() == DialogResult.OK)
            {
                printDoc.Print();
            }
        }

        /// <summary>
        /// Moves the scale one step of 10 per cent up or down, first snapping it to a multiple of
        /// 10, then re-renders and repositions embedded controls. Nothing changes at the limits or
        /// when the root node is not an SvgG.
        /// </summary>
        public void Zoom(bool zoomIn)
        {
            SuspendLayout();
            if (((zoomIn) && (_scaleFactor >= _scaleFactorMax)) ||
                ((!zoomIn) && (_scaleFactor <= _scaleFactorMin)))
            {
                ResumeLayout();
                return;
            }

            if (_rootGraphNode is SvgG)
            {
                int ctrlsCount = _ctrlsHash.Count;
                // Snapping: 137 has remainder 7, more than 5, so it becomes 140 and zooming in
                // gives 150; 133 becomes 130 and then 140. A remainder of exactly 5 rounds down.
                float k = _scaleFactor % _scaleStep;
                if (k > 5F)
                    _scaleFactor = _scaleFactor - k + _scaleStep;
                else
                    _scaleFactor -= k;
                // Goes through the property setter so the result is clamped to the limits.
                if (zoomIn)
                    this.ScaleFactor += _scaleStep;
                else
                    this.ScaleFactor -= _scaleStep;

                Render();

                if (ctrlsCount > 0 && window != null && window.Document != null)
                {
                    // Controls are placed again after the render when any were registered before
                    // it.
                    RefreshCtrlsBaseCoord();
                }
            }
            ResumeLayout();
        }

        /// <summary>
        /// Delegates to the renderer with the coordinates unchanged.
        /// </summary>
        public RenderingNode HitTest(int x, int y)
        {
            return _renderer.HitTest(x, y);
        }

        /// <summary>
        /// Every public Load overload funnels into Load(object), which dispatches on the source's
        /// runtime type.
        /// </summary>
        public void Load(Stream stream)
        {
            Load((object)stream);
        }

        /// <summary>
        /// Parses the source and builds the rendering tree, without stylesheets, scripts, controls
        /// or rendering.
        /// </summary>
        public ISvgDocument LoadWithoutControls(Stream stream)
        {
            return LoadWithoutControls((object)stream);
        }

        public void Load(string value)
        {
            Load((object)value);
        }

        public void Load(SvgDocument value)
        {
            Load((object)value);
        }

        /// <summary>
        /// Runs the same sequence as Load(object) up to collecting controls and attaching the
        /// mousemove listener, but does not render, restart the document clock or start the
        /// animation server, so a caller calls Render itself.
        /// </summary>
        public void LoadXml(object source)
        {
            try
            {
                _renderer.ClearMap();
                Graphics g = CreateGraphics();
                g.Clear(this.BackColor);
                g.Dispose();

                if (source is Stream)
                {
                    window.LoadDocumentFromStream(source as Stream);
                }
                else if (source is string)
                {
                    window.Src = source as string;
                }
                else if (source is SvgDocument)
                {
                    window.Document = source as SvgDocument;
                }
                SvgDocument svgDoc = window.Document;
                // A source of any other type leaves the window's current document in place, and
                // that document is set up again.
                if ((svgDoc != null) && (svgDoc.RootElement != null))
                {
                    SetupStyleSheets();
                    UnloadEngines();
                    InitializeEvents();

                    if ((shiftX != 0) || (shiftY != 0))
                    {
                        shiftY = 0;
                        shiftX = 0;
                    }
                    _HScroll.Value = 0;
                    _VScroll.Value = 0;

                    ExecuteScripts();

                    _renderer.InvalidRect = RectangleF.Empty;
                    _renderer.RasterImage = null;
                    _renderer.CurrentViewBox = new Rectangle(0, 0, (int)window.InnerWidth, (int)window.InnerHeight);
                    _rootGraphNode = svgDoc.GraphicsTreeRoot;
                    if (_rootGraphNode == null)
                    {
                        _rootGraphNode = _renderer.BuildTreeFromDOM(svgDoc);
                        svgDoc.GraphicsTreeRoot = _rootGraphNode;
                    }
                    if (_rootGraphNode is SvgG)
                    {
                        SvgG gmain = (SvgG)_rootGraphNode;
                        _originHeight = gmain.Attributes.Height;
                        _originWidth = gmain.Attributes.Width;
                    }

                    CollectCustomControls(svgDoc);

                    _renderer.InvalidRect = RectangleF.Empty;
                    if (this.AutoSize)
                    {
                        Size = _rootGraphNode.BoundingRect.Size.ToSize();
                    }

                    if (svgDoc.RootElement != null)
                    {
                        svgDoc.RootElement.AddEventListener("mousemove", new EventListener(MouseMoveHandler), false);
                    }
                    _isLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown; _isLoaded keeps its previous
                // value.
                MessageBox.Show("An error occured while loading the document.\n" + ex.Message);
            }
        }

        /// <summary>
        /// Renders into the raster and then repaints the control synchronously.
        /// </summary>
        public void Render()
        {
            if (window != null)
                renderAndInvalidate();
        }

        /// <summary>
        /// Performs the same full render and repaint as Render.
        /// </summary>
        public void Update(RectangleF rect)
        {
            if (window != null)
                renderAndInvalidate();
        }

        /// <summary>
        /// Save painted raster image into memory for future changing some parameters in cache.
        /// </summary>
        public void CacheRenderingRegions()
        {
            // Waits one millisecond, then asks the root element to cache its rendering region with
            // the renderer; nothing happens without a document or root.
            System.Threading.Thread.Sleep(1);

            SvgDocument svgDoc = window.Document;
            if (svgDoc != null)
            {
                SvgElement rootEl = svgDoc.RootElement;
                if (rootEl != null)
                    rootEl.CacheRenderingRegion(_renderer);
            }
        }

        /// <summary>
        /// The window creates the document; stylesheets are then set up on window.Document.
        /// </summary>
        public SvgDocument CreateEmptySvgDocument()
        {
            SvgDocument result = window.CreateEmptySvgDocument();
            SetupStyleSheets();

            return result;
        }

        /// <summary>
        /// Clears a device context to the renderer's background color under the same lock as the
        /// Draw overloads; the wrapper is attached to the renderer and detached again before
        /// disposal. Nothing happens in design mode.
        /// </summary>
        public void DrawTo(IntPtr hdc)
        {
            lock (this)
            {
                if (!DesignMode)
                {
                    if (window != null)
                    {
                        GraphicsWrapper gWrapper = GraphicsWrapper.FromHdc(hdc, true);
                        // Must be very carefull with Background coloring.
                        // The most suitable way is to change Document Element 'background-color'
                        gWrapper.Clear(_renderer.BackColor);
                        _renderer.GraphicsWrapper = gWrapper;
                        _renderer.GraphicsWrapper = null;
                        gWrapper.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Shows a given tree: an empty document is created when none exists, the tree is stored on
        /// the document only when it has none, and the panel then renders this tree.
        /// </summary>
        public void Draw(RenderingNode rootNode)
        {
            SvgDocument svgDoc = window.Document;
            if (svgDoc == null)
            {
                svgDoc = CreateEmptySvgDocument();
                window.Document = svgDoc;
            }

            if (svgDoc.GraphicsTreeRoot == null)
            {
                svgDoc.GraphicsTreeRoot = rootNode;
            }

            _rootGraphNode = rootNode;

            Render();
        }

        /// <summary>
        /// Composes into an off-screen buffer: background, raster at the origin, then highlight
        /// outlines, so this path does not write outlines into the raster and RestoreHighliting can
        /// erase them. The lock serializes it with the other Draw overloads and DrawTo.
        /// </summary>
        public virtual void Draw(Graphics gr)
        {
            lock (this)
            {
                if (!DesignMode)
                {
                    if (_renderer != null)
                    {
                        Bitmap raster = _renderer.RasterImage;
                        if (raster != null)
                        {
                            BufferedGraphics buf = BufferedGraphicsManager.Current.Allocate(gr, DisplayRectangle);
                            buf.Graphics.Clear(this.BackColor);
                            buf.Graphics.DrawImage(raster, 0, 0, raster.Width, raster.Height);
                            DrawHighlitingElements(buf.Graphics);
                            buf.Render(gr);
                            buf.Dispose();
                            // Embedded controls follow the pan after painting.
                            if ((shiftX != 0) || (shiftY != 0))
                                MoveControls(shiftX, shiftY);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shifted variant used by OnRender while panning: controls are moved first under suspended
        /// layout, then the buffer is cleared to white and the raster and outlines are drawn.
        /// </summary>
        public void Draw(Graphics gr, int offsetX, int offsetY)
        {
            lock (this)
            {
                if (!DesignMode)
                {
                    if (_renderer != null)
                    {
                        Bitmap raster = _renderer.RasterImage;
                        if (raster != null)
                        {
                            if ((shiftX != 0) || (shiftY != 0))
                            {
                                SuspendLayout();
                                MoveControls(shiftX, shiftY);
                            }

                            BufferedGraphics buf = BufferedGraphicsManager.Current.Allocate(gr, DisplayRectangle);
                            buf.Graphics.Clear(Color.White);
                            buf.Graphics.DrawImage(raster, 0, 0, raster.Width, raster.Height);
                            DrawHighlitingElements(buf.Graphics);
                            buf.Render(gr);
                            buf.Dispose();
                            // Layout resumes under the same condition that suspended it.
                            if ((shiftX != 0) || (shiftY != 0))
                                ResumeLayout();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only rect from the raster to the same place on the target, redraws the outlines,
        /// and resets embedded controls to their unshifted bounds.
        /// </summary>
        public void Draw(Graphics gr, RectangleF rect)
        {
            lock (this)
            {
                if (!DesignMode)
                {
                    if (_renderer != null)
                    {
                        Bitmap raster = _renderer.RasterImage;
                        if (raster != null)
                        {
                            gr.DrawImage(raster, rect, rect, GraphicsUnit.Pixel);
                            DrawHighlitingElements(gr);
                            SuspendLayout();
                            MoveControls(0, 0);
                            ResumeLayout();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a tree that did not come from parsing: binds it to the renderer, resets scale, pan
        /// and scroll positions, records the root group's size as the original size and draws it.
        /// </summary>
        public void DrawDeSerialized(RenderingNode rootNode)
        {
            if (_renderer != null)
            {
                // Delete previous binded Nodes from Map
                _renderer.BindDesirializedTree(rootNode);
            }
            _scaleFactor = 100F;
            if ((shiftX != 0) || (shiftY != 0))
            {
                shiftY = 0;
                shiftX = 0;
            }
            _HScroll.Value = 0;
            _VScroll.Value = 0;
            // Bind Original Width/Height.
            if (rootNode is SvgG)
            {
                SvgG gmain = (SvgG)rootNode;
                _originHeight = gmain.Attributes.Height;
                _originWidth = gmain.Attributes.Width;
            }
            Draw(rootNode);
            _isLoaded = true;
        }

        /// <summary>
        /// Red outlines for every placeholder id, then the help-group outline with its own pen when
        /// one is set.
        /// </summary>
        public void DrawHighlitingElements(Graphics gr)
        {
            foreach (string highlightPlaceholderId in _HighlightPlaceholders)
            {
                DrawHighliting(gr, highlightPlaceholderId, _HighlightPen);
            }

            if (!string.IsNullOrEmpty(_HighlighHelpGroup))
            {
                DrawHighliting(gr, _HighlighHelpGroup, this._HelpGroupPen);
            }
        }

        /// <summary>
        /// Draws pen's rectangle around the element's bounds displaced by the pan offset; a
        /// GraphicsNode uses its recalculated bounds. Unknown ids and elements without a rendering
        /// node draw nothing.
        /// </summary>
        public void DrawHighliting(Graphics gr, string elementId, Pen pen)
        {
            SvgElement el = GetElementByID(elementId);
            if (el != null)
            {
                RenderingNode relObj = _renderer.FindRenderingNode(el);
                if (relObj != null)
                {
                    RectangleF bboxRect;
                    if (relObj is GraphicsNode)
                    {
                        bboxRect = ((GraphicsNode)relObj).GetRecalculatedBRect();
                    }
                    else
                        bboxRect = relObj.BoundingRect;

                    gr.DrawRectangle(pen, shiftX + bboxRect.Left, shiftY + bboxRect.Top, bboxRect.Width,
                                     bboxRect.Height);
                }
            }
        }

        /// <summary>
        /// Erases an outline by copying raster pixels back over the element's bounds grown by 4 on
        /// each side, the outline pen's width. The copy is skipped when the bounds lie outside the
        /// current view box.
        /// </summary>
        public void RestoreHighliting(Graphics gr, string elementId)
        {
            SvgElement el = GetElementByID(elementId);
            if (el != null)
            {
                RenderingNode relObj = _renderer.FindRenderingNode(el);
                if (relObj != null)
                {
                    RectangleF bboxRect;
                    if (relObj is GraphicsNode)
                    {
                        bboxRect = ((GraphicsNode)relObj).GetRecalculatedBRect();
                    }
                    else
                        bboxRect = relObj.BoundingRect;
                    if (_renderer.CurrentViewBox.IntersectsWith(bboxRect))
                    {
                        bboxRect.Inflate(4, 4);
                        Bitmap raster = _renderer.RasterImage;
                        RectangleF destRect = bboxRect; 
                        destRect.Offset(shiftX, shiftY);
                        // Source and destination coincide. Example: bounds (100,50,20,10) grow to
                        // (96,46,28,18); with shift (-30,0), a 28 x 18 block at (66,46) is copied
                        // back to (66,46).
                        gr.DrawImage(raster, shiftX + bboxRect.Left, shiftY + bboxRect.Top, destRect,
                                     GraphicsUnit.Pixel);
                    }
                }
            }
        }

        public void DrawPart(string elementID)
        {
            DrawPart(_renderer.FindRenderingNode(elementID));
        }

        /// <summary>
        /// Re-renders one node into the main raster: a separate renderer with the panel's
        /// background draws only the node's bounds, the result is pasted at those bounds displaced
        /// by the pan, and the control repaints. Null does nothing.
        /// </summary>
        public void DrawPart(RenderingNode graphNode)
        {
            if (graphNode != null)
            {
                RectangleF bboxRect;
                if (graphNode is GraphicsNode)
                {
                    bboxRect = ((GraphicsNode)graphNode).GetRecalculatedBRect();
                }
                else
                    bboxRect = graphNode.BoundingRect;
                Graphics gr = Graphics.FromImage(_renderer.RasterImage);
                GdiRenderer partRenderer = new GdiRenderer();
                partRenderer.BackColor = BackColor;
                partRenderer.CurrentViewBox = bboxRect;
                Bitmap part = partRenderer.RenderNoSourceCopy(graphNode, bboxRect);
                bboxRect.Offset(shiftX, shiftY);
                gr.DrawImage(part, bboxRect);
                Refresh();
            }
        }
        /// <summary>
        /// Asks the renderer to update the tree stored on the document against that document;
        /// nothing happens without a document.
        /// </summary>
        public void UpdateDomTree()
        {
            SvgDocument svgDoc = window.Document;
            if (svgDoc != null)
            {
                _renderer.UpdateDOMTree(window.Document, svgDoc.GraphicsTreeRoot);
            }
        }

        /// <summary>
        /// Turning on remembers the id and pen, green when help is defined and red otherwise, and
        /// draws the outline at once; repaints redraw it afterward. Turning off erases it from the
        /// raster and forgets the id.
        /// </summary>
        public void HighlightHelpGroup(string borderId, bool on, bool helpDefined)
        {
            if (on)
            {
                _HighlighHelpGroup = borderId;
                _HelpGroupPen = helpDefined ? _HelpGroupPenDefined : _HelpGroupPenUndefined;
                DrawHighliting(CreateGraphics(), borderId, _HelpGroupPen);
            }
            else
            {
                RestoreHighliting(CreateGraphics(), borderId);
                _HighlighHelpGroup = null;
            }
        }

        /// <summary>
        /// Scrolls the element into view when needed, adds the id to the repaint list and draws its
        /// outline at once; returns false when no element has that id. Adding the same id twice
        /// keeps two entries, and UnhighlightPlaceholder removes one per call.
        /// </summary>
        public bool HighlightPlaceholder(string placeholderId)
        {
            bool result = false;

            if (this.ScrollToPlaceholder((placeholderId)))
            {
                _HighlightPlaceholders.Add(placeholderId);
                using (Graphics gr = CreateGraphics())
                {
                    DrawHighliting(gr, placeholderId, _HighlightPen);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Erases the outline and removes one entry; returns false when the id is not listed.
        /// </summary>
        public bool UnhighlightPlaceholder(string placeholderId)
        {
            bool isUnhighlited = false;
            if (_HighlightPlaceholders.Contains(placeholderId))
            {
                RestoreHighliting(CreateGraphics(), placeholderId);
                _HighlightPlaceholders.Remove(placeholderId);
                isUnhighlited = true;
            }
            return isUnhighlited;
        }

        /// <summary>
        /// Centers the element only when its bounds miss the current view box. Returns true
        /// whenever the element exists, even without a rendering node.
        /// </summary>
        public bool ScrollToPlaceholder(string placeholderId)
        {
            bool isFound = false;

            SvgElement el = GetElementByID(placeholderId);
            if (el != null)
            {
                RenderingNode relObj = _renderer.FindRenderingNode(el);
                if (relObj != null)
                {
                    if (!relObj.BoundingRect.IntersectsWith(_renderer.CurrentViewBox))
                    {
                        this.JumpToId(placeholderId, AnchorEnum.Center);
                    }
                }
                isFound = true;
            }

            return isFound;
        }

        /// <summary>
        /// Resets the panel to an empty document: highlights, tree and raster are dropped, the
        /// content size goes to zero so both bars hide, embedded controls are removed, and the
        /// surface is cleared and repainted. _isLoaded is not reset.
        /// </summary>
        public void Clear()
        {
            _HighlightPlaceholders.Clear();
            SvgDocument svgDoc = CreateEmptySvgDocument();
            _rootGraphNode = null;
            if (_renderer != null)
            {
                _renderer.BindDesirializedTree(null);
                _renderer.RasterImage = null;
            }
            window.Document = svgDoc;
            _scrollPanelSize = new Size(0, 0);
            DisplayScrollBars(RectangleF.Empty);
            SetScrollBarValues();
            ClearControls();
            this.CreateGraphics().Clear(this.BackColor);
            this.Refresh();
        }

        /// <summary>
        /// Finding needed Svg Element and changing the Visibility Attributes
        /// </summary>
        /// <param name="groupId">Group id</param>
        /// <param name="show">Visibility of node (True/False) id</param>
        public void ShowSvgGroup(string groupId, bool show)
        {
            // Only SvgG groups are handled; other nodes and unknown ids are ignored. Only the
            // group's bounds are re-rendered, through DrawPart.
            SvgG grNode = _renderer.FindRenderingNode(groupId) as SvgG;
            if (grNode != null)
            {
                grNode.Attributes.Visibility = (show) ? VisibilityEnum.Visible : VisibilityEnum.Hidden;
                grNode.Invalidate();
                DrawPart(grNode);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Paints through Draw(Graphics) and does not call the base method, so subscribers of the
        /// Paint event are not raised.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics surf;
            if (surface != null)
            {
                surf = surface;
            }
            else
            {
                surf = e.Graphics;
            }
            Draw(surf);
        }

        /// <summary>
        /// After a load and with a non-zero size, updates the window size and view box and renders
        /// without requesting a repaint; the scroll bars are then laid along the right and bottom
        /// edges.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            SuspendLayout();
            base.OnResize(e);
            if ((_isLoaded) && (Width != 0) && (Height != 0))
            {
                window.Resize(Width, Height);
                _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, Width, Height);
                renderOnly();
            }
            _VScroll.SetBounds(ClientSize.Width - _VScroll.Width, 0, _VScroll.Width, ClientSize.Height);
            _HScroll.SetBounds(0, ClientSize.Height - _HScroll.Height, ClientSize.Width, _HScroll.Height);
            ResumeLayout();
        }

        /// <summary>
        /// Lists stylesheets beside a local document file whose names contain the document's base
        /// name: for plan.svg it picks plan.css, plan-dark.css and also floorplan.css. Non-file
        /// sources and a missing file leave the list empty; window.Src must be an absolute URI, as
        /// the Uri constructor throws otherwise.
        /// </summary>
        protected void FindUserStyleSheets()
        {
            _userStyles.Clear();
            if (string.IsNullOrEmpty(window.Src))
                return;
            Uri uri = new Uri(window.Src);
            if (!uri.IsFile)
                return;
            FileInfo fileInfo = new FileInfo(uri.LocalPath);
            if (!fileInfo.Exists)
                return; //file not found
            DirectoryInfo di = new DirectoryInfo(fileInfo.DirectoryName);
            string baseFilenameToStyleWith = Path.GetFileNameWithoutExtension(fileInfo.ToString());
            foreach (FileInfo file in di.GetFiles("*.css"))
            {
                if (file.Name.Contains(baseFilenameToStyleWith))
                {
                    _userStyles.Add(file.FullName);
                }
            }
        }

        protected RenderingNode GetRenderingNodeFromSvgElement(SvgElement elem)
        {
            return _renderer.FindRenderingNode(elem);
        }

        /// <summary>
        /// The user agent sheet comes from useragent.css next to the executable when present; the
        /// user sheet is the path chosen through SetUserStyle when set, otherwise user.css when
        /// present.
        /// </summary>
        protected virtual void SetupStyleSheets()
        {
            CssXmlDocument doc = window.Document;
            string applicationPath = SharpVectors.ApplicationContext.ExecutableDirectory.FullName;
            FileInfo userAgentCssFile = new FileInfo(applicationPath + "\\" + UserAgentCssFileName);
            FileInfo userCssFile = new FileInfo(applicationPath + "\\" + UserCssFileName);
            if (userAgentCssFile.Exists)
            {
                doc.SetUserAgentStyleSheet(new Uri(userAgentCssFile.FullName).AbsoluteUri);
            }
            if (_currentUserStyle != "")
            {
                doc.SetUserStyleSheet(new Uri(Path.GetFullPath(_currentUserStyle)).AbsoluteUri);
            }
            else if (userCssFile.Exists)
            {
                doc.SetUserStyleSheet(new Uri(userCssFile.FullName).AbsoluteUri);
            }
        }

        /// <summary>
        /// Places every registered control at its rendering node's rounded bounds without the pan
        /// offset; MoveControls adds the offset later. The enumerator is advanced once before the
        /// loop and once at the end of each pass, so Count passes cover every entry and an empty
        /// table skips the loop.
        /// </summary>
        public void RefreshCtrlsBaseCoord()
        {
            IDictionaryEnumerator enumer = _ctrlsHash.GetEnumerator();
            enumer.MoveNext();
            for (int i = 0; i < _ctrlsHash.Count; i++)
            {
                Control ctrl = (Control)_controls[enumer.Key];
                RenderingNode rObj = (RenderingNode)enumer.Value;
                ctrl.Bounds = Rectangle.Round(rObj.BoundingRect);
                enumer.MoveNext();
            }
        }

        /// <summary>
        /// Uses the document when one is loaded, else the renderer's nodes that carry a control,
        /// which covers trees shown without a document.
        /// </summary>
        public void CollectCustomControls()
        {
            if (window != null && window.Document != null)
            {
                CollectCustomControls(window.Document);
            }
            else if (_renderer != null)
            {
                CollectCustomControls(_renderer);
            }
        }
        /// <summary>
        /// Offers every visible styleable element that has an inherits attribute to the host,
        /// either with one event per element or with a single batch event, and registers the
        /// controls returned. Existing controls are removed first.
        /// </summary>
        public void CollectCustomControls(SvgDocument doc)
        {
            ClearControls();
            SvgEmbeddedControlInfo svgCntrlInfo = null;
            SvgAllEmbeddedControlsEventArgs eArgs = new SvgAllEmbeddedControlsEventArgs();

            XmlNodeList _ctrlNodes = doc.SelectNodes("//*/@inherits");
            foreach (XmlAttribute node in _ctrlNodes)
            {
                SvgStyleableElement svgEl = node.OwnerElement as SvgStyleableElement;
                if ((svgEl != null) && (svgEl.SvgVisible))
                {
                    RenderingNode rObj = _renderer.FindRenderingNode(node.OwnerElement as SvgStyleableElement);
                    RectangleF bounds = rObj.BoundingRect;

                    if (BindingControls == false)
                    {
                        SvgEmbeddedControlEventArgs e = new SvgEmbeddedControlEventArgs();
                        e.DomElem = svgEl;
                        e.GraphicsNode = rObj;
                        e.EmbeddedControl = null;
                        OnSvgEmbeddedControl(e);
                        if (e.EmbeddedControl != null)
                        {
                            Control embCtrl = e.EmbeddedControl;

                            string controlName = embCtrl.Name;
                            // Keys are control names, so a second control with the same name
                            // replaces the first in both tables.
                            if (_ctrlsHash.Contains(controlName))
                            {
                                _ctrlsHash[controlName] = rObj;
                            }
                            else
                            {
                                _ctrlsHash.Add(controlName, rObj);
                            }
                            _controls[embCtrl.Name] = embCtrl;

                            // Added as a child so it draws above the raster and receives mouse
                            // input; HookEmbeddedControl then forwards that input to the element.
                            base.Controls.Add(embCtrl);
                            HookEmbeddedControl(embCtrl);
                        }
                    }
                    else
                    {
                        // Batch mode only gathers entries here; the event is raised once after the
                        // loop.
                        svgCntrlInfo = new SvgEmbeddedControlInfo();
                        svgCntrlInfo.DomElem = node.OwnerElement as SvgStyleableElement;
                        svgCntrlInfo.EmbeddedControl = null;
                        svgCntrlInfo.GraphicsNode = rObj;
                        eArgs.ControlsListInfo.Add(svgCntrlInfo);
                    }
                }
            }
            // The batch event is skipped when no element qualified.
            if ((BindingControls == true) && (eArgs.ControlsListInfo.Count > 0))
            {
                OnSvgAllEmbeddedControls(eArgs);
                foreach (SvgEmbeddedControlInfo controlInfo in eArgs.ControlsListInfo)
                {
                    if (controlInfo.EmbeddedControl != null)
                    {
                        Control embCtrl = controlInfo.EmbeddedControl;

                        string controlName = embCtrl.Name;
                        if (_ctrlsHash.Contains(controlName))
                        {
                            _ctrlsHash[controlName] = controlInfo.GraphicsNode;
                        }
                        else
                        {
                            _ctrlsHash.Add(controlName, controlInfo.GraphicsNode);
                        }
                        _controls[embCtrl.Name] = embCtrl;

                        base.Controls.Add(embCtrl);
                        HookEmbeddedControl(embCtrl);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the document version, but candidates come from the renderer's nodes that
        /// carry a control; DomElem is null, only GraphicsNode instances are offered, and hidden
        /// ones are skipped.
        /// </summary>
        public void CollectCustomControls(GdiRenderer renderer)
        {
            ClearControls();
            SvgEmbeddedControlInfo svgCntrlInfo = null;
            SvgAllEmbeddedControlsEventArgs eArgs = new SvgAllEmbeddedControlsEventArgs();
            List<RenderingNode> outList = new List<RenderingNode>();
            renderer.FindRenderingNodesWithControl(null, outList);
            foreach (RenderingNode rObj in outList)
            {
                if (rObj is GraphicsNode)
                {
                    if (((GraphicsNode)rObj).DrawingAttributes.Visibility == VisibilityEnum.Hidden)
                    {
                        continue;
                    }

                    RectangleF bounds = rObj.BoundingRect;

                    if (BindingControls == false)
                    {
                        SvgEmbeddedControlEventArgs e = new SvgEmbeddedControlEventArgs();
                        e.DomElem = null;
                        e.GraphicsNode = rObj;
                        e.EmbeddedControl = null;
                        OnSvgEmbeddedControl(e);
                        if (e.EmbeddedControl != null)
                        {
                            Control embCtrl = e.EmbeddedControl;

                            string controlName = embCtrl.Name;
                            if (_ctrlsHash.Contains(controlName))
                            {
                                _ctrlsHash[controlName] = rObj;
                            }
                            else
                            {
                                _ctrlsHash.Add(controlName, rObj);
                            }
                            _controls[embCtrl.Name] = embCtrl;

                            base.Controls.Add(embCtrl);
                            HookEmbeddedControl(embCtrl);
                        }
                    }
                    else
                    {
                        svgCntrlInfo = new SvgEmbeddedControlInfo();
                        svgCntrlInfo.DomElem = null;
                        svgCntrlInfo.EmbeddedControl = null;
                        svgCntrlInfo.GraphicsNode = rObj;
                        eArgs.ControlsListInfo.Add(svgCntrlInfo);
                    }
                }
            }
            if ((BindingControls == true) && (eArgs.ControlsListInfo.Count > 0))
            {
                OnSvgAllEmbeddedControls(eArgs);
                foreach (SvgEmbeddedControlInfo controlInfo in eArgs.ControlsListInfo)
                {
                    if (controlInfo.EmbeddedControl != null)
                    {
                        Control embCtrl = controlInfo.EmbeddedControl;

                        string controlName = embCtrl.Name;
                        if (_ctrlsHash.Contains(controlName))
                        {
                            _ctrlsHash[controlName] = controlInfo.GraphicsNode;
                        }
                        else
                        {
                            _ctrlsHash.Add(controlName, controlInfo.GraphicsNode);
                        }
                        _controls[embCtrl.Name] = embCtrl;

                        base.Controls.Add(embCtrl);
                        HookEmbeddedControl(embCtrl);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a document whose rendering tree already exists: the same setup as Load, but the
        /// document's GraphicsTreeRoot is bound to the renderer instead of being built, then the
        /// panel renders, restarts the document clock and starts the animation server. The document
        /// must already carry its tree.
        /// </summary>
        public void CollectCustomControlsAndRender(SvgDocument svgDoc)
        {
            try
            {
                _renderer.ClearMap();
                Graphics g = CreateGraphics();
                g.Clear(this.BackColor);
                g.Dispose();

                window.Document = svgDoc;

                if ((svgDoc != null) && (svgDoc.RootElement != null))
                {
                    SetupStyleSheets();
                    UnloadEngines();
                    InitializeEvents();

                    if ((shiftX != 0) || (shiftY != 0))
                    {
                        shiftY = 0;
                        shiftX = 0;
                    }
                    _HScroll.Value = 0;
                    _VScroll.Value = 0;
                    
                    ExecuteScripts();

                    _renderer.InvalidRect = RectangleF.Empty;
                    _renderer.RasterImage = null;
                    _renderer.CurrentViewBox = new Rectangle(0, 0, (int)window.InnerWidth, (int)window.InnerHeight);
                    _rootGraphNode = svgDoc.GraphicsTreeRoot;
                    _renderer.BindDesirializedTree(_rootGraphNode);
                    if (_rootGraphNode is SvgG)
                    {
                        SvgG gmain = (SvgG)_rootGraphNode;
                        _originHeight = gmain.Attributes.Height;
                        _originWidth = gmain.Attributes.Width;
                    }

                    CollectCustomControls(svgDoc);

                    _renderer.InvalidRect = RectangleF.Empty;
                    if (this.AutoSize)
                    {
                        Size = _rootGraphNode.BoundingRect.Size.ToSize();
                    }

                    if (svgDoc.RootElement != null)
                    {
                        svgDoc.RootElement.AddEventListener("mousemove", new EventListener(MouseMoveHandler), false);
                    }
                    // After this render the document clock restarts, and the animation server,
                    // when present, synchronizes to it and starts.
                    Render();
                    // Time control BEGIN
                    svgDoc.DocumentTime.Reset();
                    svgDoc.DocumentTime.Start();
                    // Time control END

                    _isLoaded = true;

                    // Animation server actions
                    if (_renderer.AnimationServer != null)
                    {
                        _renderer.AnimationServer.SyncOn(svgDoc.DocumentTime);
                        _renderer.AnimationServer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while loading the document.\n" + ex.Message);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>An embedded control's mouse actions go on to its element as DOM events.</summary>
        private void HookEmbeddedControl(Control embCtrl)
        {
            // Each call adds the handlers again, so a control hooked twice forwards each event
            // twice.
            embCtrl.MouseEnter += OnEmbControlMouseEnter;
            embCtrl.MouseLeave += OnEmbControlMouseLeave;
            embCtrl.MouseMove += OnEmbControlMouseMove;
            embCtrl.MouseDown += OnEmbControlMouseDown;
            embCtrl.MouseUp += OnEmbControlMouseUp;
            embCtrl.MouseClick += OnEmbControlMouseClick;
        }

        /// <summary>
        /// Clearing removes the scroll bars too, so they are added back; the removed controls are
        /// not disposed.
        /// </summary>
        private void ClearControls()
        {
            Controls.Clear();

            Controls.Add(_HScroll);
            Controls.Add(_VScroll);

            _ctrlsHash.Clear();
            _controls.Clear();
        }

        /// <summary>
        /// Moves every tracked control, scroll bars excluded, to its node's bounds plus the offset,
        /// truncated to whole pixels; returns true if any control moved. Example: X 120.7 with
        /// offset -30 places it at 90.
        /// </summary>
        private bool MoveControls(int XOffs, int YOffs)
        {
            bool requiredRedraw = false;
            foreach (Control nextCtrl in this.Controls)
            {
                if ((!(nextCtrl is ScrollBar)) && (_ctrlsHash.Contains(nextCtrl.Name)))
                {

                    RectangleF rf = ((RenderingNode)_ctrlsHash[nextCtrl.Name]).BoundingRect;
                    rf.X += XOffs;
                    rf.Y += YOffs;
                    if (((int)rf.X == nextCtrl.Location.X) && ((int)rf.Y == nextCtrl.Location.Y))
                        continue;
                    requiredRedraw = true;
                    nextCtrl.Location = new Point((int)rf.X, (int)rf.Y);
                }
            }
            return requiredRedraw;
        }

        /// <summary>
        /// Value changes made in code, as in SetScrollBarValues and JumpToId, do not pan by
        /// themselves.
        /// </summary>
        protected void VScrollBar_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Derives the pan from the new vertical value and the current horizontal one, moves the
        /// view box, then slides the raster. Example: OldValue 40, NewValue 100 passes dY -60, so
        /// the raster moves up 60 and a 60-pixel strip at the bottom is rendered.
        /// </summary>
        protected void VScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            SuspendLayout();
            if (_isLoaded)
            {
                shiftY = -e.NewValue;
                shiftX = -_HScroll.Value;

                _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                RenderOnScroll(0, e.OldValue - e.NewValue);
            }
            ResumeLayout();
        }

        protected void HScrollBar_ValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Horizontal counterpart: NewValue 100 after 40 passes dX -60, rendering a 60-pixel strip
        /// on the right.
        /// </summary>
        protected void HScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            SuspendLayout();
            if (_isLoaded)
            {
                shiftX = -e.NewValue;
                shiftY = -_VScroll.Value;

                _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                RenderOnScroll(e.OldValue - e.NewValue, 0);
            }
            ResumeLayout();
        }

        /// <summary>
        /// Shows a bar when content is larger than the client area in that direction and the mode
        /// allows it. With content bounds given, a single visible bar that makes the other
        /// direction overflow brings in the second bar and sets that content dimension from the
        /// bounds; this second bar is shown whatever the mode.
        /// </summary>
        protected void DisplayScrollBars(RectangleF rct)
        {
            if (_scrollPanelSize.Width > ClientRectangle.Width)
            {
                if ((ScrollBarsVisible == ScrollBarsEnum.Both) || (ScrollBarsVisible == ScrollBarsEnum.Horizontal))
                    _HScroll.Visible = true;
                else
                    _HScroll.Visible = false;
            }
            else
            {
                _HScroll.Visible = false;
            }

            if (_scrollPanelSize.Height > ClientRectangle.Height)
            {
                if ((ScrollBarsVisible == ScrollBarsEnum.Both) || (ScrollBarsVisible == ScrollBarsEnum.Vertical))
                    _VScroll.Visible = true;
                else
                    _VScroll.Visible = false;
            }
            else
            {
                _VScroll.Visible = false;
            }

            if (!rct.IsEmpty)
            {
                if (_VScroll.Visible && !_HScroll.Visible)
                {
                    // Example: client width 400, vertical bar width 17, content width 390: 390 >
                    // 383, so the horizontal bar appears.
                    if (rct.Width > ClientRectangle.Width - _VScroll.Width )
                    {
                        _HScroll.Visible = true;
                        _scrollPanelSize.Width = (int)rct.Width;
                    }
                }

                if (_HScroll.Visible && !_VScroll.Visible)
                {
                    if (rct.Height > ClientRectangle.Height - _HScroll.Height)
                    {
                        _VScroll.Visible = true;
                        _scrollPanelSize.Height = (int)rct.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Sets ranges from the area left after visible bars: Maximum is the content size when it
        /// overflows and 0 otherwise, LargeChange the visible extent and SmallChange a fifth of it,
        /// at least 1. Example: content width 1000, visible width 383 gives Maximum 1000,
        /// LargeChange 383, SmallChange 76. Hidden bars are reset to 0.
        /// </summary>
        protected void SetScrollBarValues()
        {
            _VScroll.Minimum = 0;
            _HScroll.Minimum = 0;

            Rectangle visibleRect = ClientRectangle;
            if (!_HScroll.Visible)
                _HScroll.Value = _VScroll.Minimum;
            else
                visibleRect.Height -= _HScroll.Height;

            if (!_VScroll.Visible)
                _VScroll.Value = _VScroll.Minimum;
            else
                visibleRect.Width -= _VScroll.Width;

            if (_scrollPanelSize.Width - visibleRect.Width > 0)
                _HScroll.Maximum = _scrollPanelSize.Width;
            else
                _HScroll.Maximum = 0;
            _HScroll.LargeChange = Math.Max(visibleRect.Width, 0);
            _HScroll.SmallChange = Math.Max(_HScroll.LargeChange / 5, 1);

            if (_scrollPanelSize.Height - visibleRect.Height > 0)
                _VScroll.Maximum = _scrollPanelSize.Height;
            else
                _VScroll.Maximum = 0;
            _VScroll.LargeChange = Math.Max(visibleRect.Height, 0);
            _VScroll.SmallChange = Math.Max(_VScroll.LargeChange / 5, 1);

            // The pan is rederived from the bar values, so the two stay consistent.
            shiftX = -_HScroll.Value;
            shiftY = -_VScroll.Value;
        }
        #endregion


        /// <summary>
        /// Main load sequence for a stream, a URL string or a document object; the setup steps run
        /// only when the document has a root element.
        /// </summary>
        private void Load(object source)
        {
            SvgDocument doc;
            try
            {
                _renderer.ClearMap();
                // The surface is cleared to the background at once so the old picture does not
                // remain during the load.
                Graphics g = CreateGraphics();
                g.Clear(this.BackColor);
                g.Dispose();
                // Check the source of the document.
                if (source is Stream)
                {
                    window.LoadDocumentFromStream(source as Stream);
                }
                else if (source is string)
                {
                    window.Src = source as string;
                }
                else if (source is SvgDocument)
                {
                    window.Document = source as SvgDocument;
                }
                // Document source checked.
                doc = window.Document;
                if ((doc != null) && (doc.RootElement != null))
                {
                    // Stylesheets are set before scripts run and the tree is built. Old engines
                    // are closed before InitializeEvents, since it requests an engine and would
                    // otherwise get the previous document's one.
                    SetupStyleSheets();
                    UnloadEngines();
                    InitializeEvents();

                    // The pan and both scroll positions start at zero for the new document.
                    if ((shiftX != 0) || (shiftY != 0))
                    {
                        shiftY = 0;
                        shiftX = 0;
                    }
                    _HScroll.Value = 0;
                    _VScroll.Value = 0;

                    // Scripts and onload handlers run before the tree is built, so changes they
                    // make to the DOM appear in the first render.
                    ExecuteScripts();

                    _renderer.InvalidRect = RectangleF.Empty;
                    // The previous raster is dropped and the view box starts at the window's inner
                    // size.
                    _renderer.RasterImage = null;
                    _renderer.CurrentViewBox = new Rectangle(0, 0, (int)window.InnerWidth, (int)window.InnerHeight);
                    // A tree cached on the document is reused; otherwise one is built and cached
                    // there.
                    _rootGraphNode = doc.GraphicsTreeRoot;
                    if (_rootGraphNode == null)
                    {
                        _rootGraphNode = _renderer.BuildTreeFromDOM(doc);
                        doc.GraphicsTreeRoot = _rootGraphNode;
                    }
                    // The root group's declared size is kept as the original size for fitting.
                    if (_rootGraphNode is SvgG)
                    {
                        SvgG gmain = (SvgG)_rootGraphNode;
                        _originHeight = gmain.Attributes.Height;
                        _originWidth = gmain.Attributes.Width;
                    }

                    // Controls are collected after the tree exists, since their placement comes
                    // from rendering-node bounds.
                    CollectCustomControls(doc);

                    _renderer.InvalidRect = RectangleF.Empty;
                    if (this.AutoSize)
                    {
                        Size = _rootGraphNode.BoundingRect.Size.ToSize();
                    }

                    if (doc.RootElement != null)
                    {
                        // Mouse moves over any element bubble to this listener, which raises
                        // SvgElementToolTip and updates the cursor.
                        doc.RootElement.AddEventListener("mousemove", new EventListener(MouseMoveHandler), false);
                    }

                    // After this render the document clock restarts, and the animation server,
                    // when present, synchronizes to it and starts.
                    Render();
                    // Time control BEGIN
                    doc.DocumentTime.Reset();
                    doc.DocumentTime.Start();
                    // Time control END


                    _isLoaded = true;

                    // Animation server actions
                    if (_renderer.AnimationServer != null)
                    {
                        _renderer.AnimationServer.SyncOn(doc.DocumentTime);
                        _renderer.AnimationServer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and not rethrown.
                MessageBox.Show("An error occured while loading the document.\n" + ex.Message);
            }
        }

        /// <summary>
        /// Unlike Load, this does not clear the renderer map and always builds a fresh tree,
        /// replacing any tree cached on the document. The document, or null, is returned even after
        /// an error was shown.
        /// </summary>
        private ISvgDocument LoadWithoutControls(object source)
        {
            SvgDocument doc = null;
            try
            {
                // Check the source of the document.
                if (source is Stream)
                {
                    window.LoadDocumentFromStream(source as Stream);
                }
                else if (source is string)
                {
                    window.Src = source as string;
                }
                else if (source is SvgDocument)
                {
                    window.Document = source as SvgDocument;
                }
                // Document source checked.
                doc = window.Document;
                if ((doc != null) && (doc.RootElement != null))
                {
                    _rootGraphNode = _renderer.BuildTreeFromDOM(doc);
                    doc.GraphicsTreeRoot = _rootGraphNode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while loading the document.\n" + ex.Message);
            }

            return doc;
        }

        /// <summary>
        /// Refresh repaints synchronously through OnPaint after the raster is updated.
        /// </summary>
        private void renderAndInvalidate()
        {
            renderOnly();
            Refresh();
        }

        /// <summary>
        /// Renders the whole view: resets the content size, applies scale and fitting, recomputes
        /// scroll bars, renders into the raster and places controls at their base bounds.
        /// </summary>
        private void renderOnly()
        {
            try
            {
                window.IsScrollable = false;
                _scrollPanelSize = ClientSize;

                try
                {
                    bool _currentHScrollVisible = _HScroll.Visible;
                    bool _currentVScrollVisible = _VScroll.Visible;

                    AdjustSVGSize();
                    SetScrollPanelSize();

                    // Showing or hiding a bar changes the width or height available to fitting, so
                    // sizing runs a second time when visibility changed.
                    if ((_currentHScrollVisible != _HScroll.Visible) ||
                        (_currentVScrollVisible != _VScroll.Visible))
                    {
                        AdjustSVGSize();
                        SetScrollPanelSize();
                    }
                    // The view box follows the current pan and the display rectangle.
                    _renderer.CurrentViewBox = new RectangleF(-shiftX, -shiftY, this.DisplayRectangle.Width, this.DisplayRectangle.Height);
                    _renderer.Render(_rootGraphNode);

                    RefreshCtrlsBaseCoord();
                }
                catch (OutOfMemoryException)
                {
                    // On out of memory the raster is replaced by one at natural size (3000 pixels
                    // at 150 per cent becomes 2000), the scale drops by one step and rendering is
                    // tried once more; a failure there reaches the outer handler and its message
                    // box.
                    _renderer.RasterImage = new Bitmap((int)(_renderer.RasterImage.Width / ScaleFactorFraction),
                        (int)(_renderer.RasterImage.Height / ScaleFactorFraction));
                    _scaleFactor -= _scaleStep;
                    _renderer.Render(_rootGraphNode);
                }
            }
            catch (Exception ex)
            {
                // The message includes the exception's message and stack trace.
                MessageBox.Show("An exception occured while rendering: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Content size becomes the larger of the client size and the tree's bounds in each
        /// direction; when bars are allowed the window is marked scrollable and the bars are
        /// recomputed with those bounds.
        /// </summary>
        private void SetScrollPanelSize()
        {
            if (_rootGraphNode != null)
            {
                RectangleF rct = _rootGraphNode.BoundingRect;
                _scrollPanelSize = new Size(Math.Max(_scrollPanelSize.Width, (int)rct.Width), Math.Max(_scrollPanelSize.Height, (int)rct.Height));

                if (ScrollBarsVisible != ScrollBarsEnum.None)
                {
                    window.IsScrollable = true;
                    DisplayScrollBars(rct);
                    SetScrollBarValues();
                }
            }
        }

        /// <summary>
        /// Scrolls the raster in place: the current image is moved by (dX, dY) and only the
        /// uncovered strips are rendered by a temporary renderer, then the control repaints and
        /// controls follow the pan. The renderer's view box must already hold the new position;
        /// zero on both axes does nothing.
        /// </summary>
        private void RenderOnScroll(int dX, int dY)
        {
            if ((dX == 0) && (dY == 0)) return;
            if (_renderer != null && _renderer.RasterImage != null)
            {
                // A clone is drawn because the raster is both source and target of the move.
                Bitmap tmp = (Bitmap)_renderer.RasterImage.Clone();
                Graphics g = Graphics.FromImage(_renderer.RasterImage);
                g.Clear(_renderer.BackColor);
                g.DrawImage(tmp, dX, dY);
                tmp.Dispose();
                GdiRenderer rd = new GdiRenderer();
                rd.BackColor = _renderer.BackColor;

                if (dY < 0)
                {
                    // Negative dY uncovers the bottom: with view box Y 100 and height 300, dY -60
                    // renders Y 340 to 400 and draws it 60 pixels above the raster's bottom edge.
                    rd.CurrentViewBox = new RectangleF(_renderer.CurrentViewBox.X,
                                                       (_renderer.CurrentViewBox.Y + dY) + _renderer.CurrentViewBox.Height,
                                                       _renderer.CurrentViewBox.Width, Math.Abs(dY));
                    tmp = rd.RenderNoSourceCopy(_rootGraphNode, rd.CurrentViewBox);
                    g.DrawImage(tmp, 0, g.VisibleClipBounds.Height + dY);
                }
                else if (dY > 0)
                {
                    // Positive dY uncovers the top strip, which starts at the view box's own top.
                    rd.CurrentViewBox = new RectangleF(_renderer.CurrentViewBox.X, _renderer.CurrentViewBox.Y,
                                                       DisplayRectangle.Width, Math.Abs(dY));
                    tmp = rd.RenderNoSourceCopy(_rootGraphNode, rd.CurrentViewBox);
                    g.DrawImage(tmp, 0, 0);
                }

                if (dX < 0)
                {
                    // Negative dX uncovers the right edge and positive dX the left, in the same
                    // way as the vertical case.
                    rd.CurrentViewBox = new RectangleF(_renderer.CurrentViewBox.X + dX +  _renderer.CurrentViewBox.Width, _renderer.CurrentViewBox.Y,
                                                       Math.Abs(dX), _renderer.CurrentViewBox.Height);
                    tmp = rd.RenderNoSourceCopy(_rootGraphNode, rd.CurrentViewBox);
                    g.DrawImage(tmp, g.VisibleClipBounds.Width + dX, 0);
                }
                else if (dX > 0)
                {
                    rd.CurrentViewBox = new RectangleF(_renderer.CurrentViewBox.X, _renderer.CurrentViewBox.Y,
                                                       Math.Abs(dX), _renderer.CurrentViewBox.Height);
                    tmp = rd.RenderNoSourceCopy(_rootGraphNode, rd.CurrentViewBox);
                    g.DrawImage(tmp, 0, 0);
                }

                g.Dispose();
                rd.Dispose();
                Refresh();
                MoveControls(shiftX, shiftY);
            }
        }

        /// <summary>
        /// Marks the rectangle invalid in the renderer, then performs a full render and repaint.
        /// </summary>
        private void updateAndInvalidate(RectangleF rect)
        {
            _renderer.InvalidateRect(rect);
            renderAndInvalidate();
        }


        /// <summary>
        /// Applies ScaleFactorFraction to the root group and then the fitting mode; roots other
        /// than SvgG are left alone.
        /// </summary>
        private void AdjustSVGSize()
        {
            SvgG gmain = _rootGraphNode as SvgG;
            if (gmain != null)
            {
                if ((gmain.ScaleX != ScaleFactorFraction) || (gmain.ScaleY != ScaleFactorFraction))
                {
                    gmain.ScaleX = gmain.ScaleY = ScaleFactorFraction;
                }
                switch (_fitting)
                {
                    case FittingEnum.None:
                        gmain.Attributes.Width = _originWidth;
                        gmain.Attributes.Height = _originHeight;
                        break;
                    // Fill sets the group's size to the control's size minus visible bars and
                    // keeps the scale.
                    case FittingEnum.Fill:
                        if (_HScroll.Visible)
                            gmain.Attributes.Height = Height - _HScroll.Height;
                        else
                            gmain.Attributes.Height = Height;
                        if (_VScroll.Visible)
                            gmain.Attributes.Width = Width - _VScroll.Width;
                        else
                            gmain.Attributes.Width = Width;
                        break;
                    case FittingEnum.Width:
                        gmain.Attributes.Width = _originWidth;
                        gmain.Attributes.Height = _originHeight;
                        if (_VScroll.Visible)
                        {
                            // Width fitting derives the scale: control width 817, bar 17 and
                            // original width 400 give 100 * 799 / 400 = 199.75 per cent before the
                            // setter clamps it. An original width of 0 gives positive infinity,
                            // which the setter clamps to the maximum.
                            ScaleFactor = 100 * (Width - _VScroll.Width - 1) / _originWidth;
                        }
                        else
                        {
                            ScaleFactor = 100 * (Width) / _originWidth;
                        }
                        if ((gmain.ScaleX != ScaleFactorFraction) || (gmain.ScaleY != ScaleFactorFraction))
                        {
                            gmain.ScaleX = gmain.ScaleY = ScaleFactorFraction;
                        }
                        break;
                    case FittingEnum.Height:
                        gmain.Attributes.Width = _originWidth;
                        gmain.Attributes.Height = _originHeight;
                        if (_HScroll.Visible)
                        {
                            // Height fitting mirrors Width with the control height, the horizontal
                            // bar's height and the original height.
                            ScaleFactor = 100 * (Height - _HScroll.Height - 1) / _originHeight;
                        }
                        else
                        {
                            ScaleFactor = 100 * (Height) / _originHeight;
                        }
                        if ((gmain.ScaleX != ScaleFactorFraction) || (gmain.ScaleY != ScaleFactorFraction))
                        {
                            gmain.ScaleX = gmain.ScaleY = ScaleFactorFraction;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Prints the panel's content in the chosen mode, then restores the scale, a copy of the
        /// previous raster and the screen image; with no raster the page is cancelled. PrintMode is
        /// set on the document while printing.
        /// </summary>
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            if (_renderer.RasterImage != null)
            {
                int cx = 0, cy = 0;
                Graphics g = e.Graphics;
                RectangleF location = RectangleF.Empty;
                Bitmap oldRaster = _renderer.RasterImage;
                // A copy is made because Render replaces the renderer's raster; the copy is put
                // back afterward.
                Bitmap oldRasterClone = new Bitmap(oldRaster);

                //print for testing is determined in UserAgent css.
                ISvgSvgElement svg = window.Document.RootElement;
                SvgDocument sdoc = window.Document;
                if (sdoc != null) sdoc.PrintMode = true;

                float oldscale = svg.CurrentScale;

                switch (PrintingMode)
                {
                    case PrintEnum.OriginalSize:
                        cx = e.MarginBounds.Left;
                        cy = e.MarginBounds.Top;

                        // Original size places the raster's pixel size at the top-left corner of
                        // the margins.
                        location = new RectangleF(cx, cy, oldRaster.Width, oldRaster.Height);
                        Render();
                        oldRaster = _renderer.RasterImage;
                        break;
                    case PrintEnum.FitToPage:
                        // Fit to page scales by the larger of the two ratios: printable area 800 x
                        // 1100 with raster 400 x 300 gives 2 and about 3.67, so about 3.67.
                        location = e.PageSettings.PrintableArea;
                        float cx1 = location.Width / oldRaster.Width;
                        float cy1 = location.Height / oldRaster.Height;
                        svg.CurrentScale = Math.Max(cx1, cy1);
                        Render();
                        oldRaster = _renderer.RasterImage;
                        break;
                    case PrintEnum.Manually:
                        // Manual mode uses the same rule with the margin bounds.
                        location = e.MarginBounds;
                        float cx2 = location.Width / oldRaster.Width;
                        float cy2 = location.Height / oldRaster.Height;
                        svg.CurrentScale = Math.Max(cx2, cy2);
                        Render();
                        oldRaster = _renderer.RasterImage;
                        break;
                }
                // The newly rendered raster is stretched into the chosen location.
                g.DrawImage(oldRaster, location);
                svg.CurrentScale = oldscale;
                _renderer.RasterImage = oldRasterClone;
                // Redraws the restored raster on screen through the renderer callback path.
                OnRender(this.DisplayRectangle);

                //print must not be determined in UserAgent css.
                if (sdoc != null) sdoc.PrintMode = false;
            }
            else
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Upper 16 bits as a signed value: (-120 &lt;&lt; 16) yields -120.
        /// </summary>
        private int GetHiWord(int aValue)
        {
            return (Int16)((aValue & unchecked((int)0xFFFF0000)) >> 16);
        }

        /// <summary>
        /// Lower 16 bits as a signed value: 0xFFFF yields -1.
        /// </summary>
        private int GetLoWord(int aValue)
        {
            return (Int16)(aValue & 0xFFFF);
        }

        /// <summary>
        /// Starts from the default cursor and maps the element's CSS cursor keyword to a WinForms
        /// cursor; unknown keywords keep the default. The result is stored so mouse up restores it;
        /// ne and sw share one diagonal cursor, nw and se the other.
        /// </summary>
        private void CheckCursor(SvgElement el)
        {
            this.Cursor = Cursors.Default;
            cursor = this.Cursor;
            if (el == null) return;
            SvgStyleableElement elm = el as SvgStyleableElement;
            if (elm != null)
            {
                string elCursor = elm.GetPropertyValue("cursor");
                if (!string.IsNullOrEmpty(elCursor))
                {
                    switch (elCursor)
                    {
                        case "crosshair":
                            this.Cursor = Cursors.Cross;
                            break;
                        case "pointer":
                            this.Cursor = Cursors.Hand;
                            break;
                        case "e-resize":
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case "ne-resize":
                            this.Cursor = Cursors.SizeNESW;
                            break;
                        case "nw-resize":
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        case "n-resize":
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case "se-resize":
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        case "sw-resize":
                            this.Cursor = Cursors.SizeNESW;
                            break;
                        case "s-resize":
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case "w-resize":
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case "text":
                            this.Cursor = Cursors.IBeam;
                            break;
                        case "wait":
                            this.Cursor = Cursors.WaitCursor;
                            break;
                        case "help":
                            this.Cursor = Cursors.Help;
                            break;
                    }
                    cursor = this.Cursor;
                }
            }
        }

        /// <summary>
        /// Replaces any earlier registration; engines already created stay in use until
        /// UnloadEngines.
        /// </summary>
        public void SetMimeTypeEngineType(string mimeType, Type engineType)
        {
            scriptEngineByMimeType[mimeType] = engineType;
        }

        /// <summary>
        /// Resolves the type first: empty means the root's contentScriptType, and empty or a
        /// JavaScript alias becomes application/ecmascript. The first request for a type creates
        /// the engine with the window, caches it and initialises it; later requests return the
        /// cached engine.
        /// </summary>
        public ScriptEngine GetScriptEngineByMimeType(string mimeType)
        {
            ScriptEngine result = null;
            if (mimeType == "")
            {
                mimeType = window.Document.RootElement.GetAttribute("contentScriptType");
            }

            if (mimeType == "" || mimeType == "text/ecmascript" ||
                mimeType == "text/javascript" || mimeType == "application/javascript")
            {
                mimeType = "application/ecmascript";
            }

            if (!scriptEngines.Contains(mimeType))
            {
                object[] args = new object[] { window };
                result = (ScriptEngine)scriptEngineByMimeType.CreateInstance(mimeType, args);
                scriptEngines.Add(mimeType, result);
                result.Initialise();
            }

            if (result == null)
            {
                result = (ScriptEngine)scriptEngines[mimeType];
            }
            return result;
        }

        /// <summary>
        /// Closes every engine and empties the cache, then clears the ClosureEventMonitor registry
        /// and resets ScriptTimerMonitor, before a new document is set up.
        /// </summary>
        private void UnloadEngines()
        {
            foreach (string name in scriptEngines.Keys)
            {
                ((ScriptEngine)scriptEngines[name]).Close();
            }

            scriptEngines.Clear();
            Monitor.Clear();
            ScriptTimerMonitor.Reset();
        }

        /// <summary>
        /// Registers a DOM listener for every on-event attribute on the listed SVG element types,
        /// with a handler that runs the attribute's script in the default engine, and records each
        /// one in _ctrlEvents.
        /// </summary>
        private void InitializeEvents()
        {
            SvgDocument doc = window.Document;
            doc.NamespaceManager.AddNamespace("svg", SVGPanel.NameSpace);

            XmlNodeList eventAttributes = doc.SelectNodes(
                @"//*[namespace-uri()='http://www.w3.org/2000/svg']
                                                   [local-name()='svg' or
                                                    local-name()='g' or
                                                    local-name()='defs' or
                                                    local-name()='symbol' or
                                                    local-name()='use' or
                                                    local-name()='switch' or
                                                    local-name()='image' or
                                                    local-name()='path' or
                                                    local-name()='rect' or
                                                    local-name()='circle' or
                                                    local-name()='ellipse' or
                                                    local-name()='line' or
                                                    local-name()='polyline' or
                                                    local-name()='polygon' or
                                                    local-name()='text' or
                                                    local-name()='tref' or
                                                    local-name()='tspan' or
                                                    local-name()='textPath' or
                                                    local-name()='altGlyph' or
                                                    local-name()='a' or
                                                    local-name()='foreignObject']
                                                /@*[name()='onfocusin' or
                                                    name()='onfocusout' or
                                                    name()='onactivate' or
                                                    name()='onclick' or
                                                    name()='onmousedown' or
                                                    name()='onmouseup' or
                                                    name()='onmouseover' or
                                                    name()='onmousemove' or
                                                    name()='onmouseout' or
                                                    name()='onload']",
                doc.NamespaceManager);

            // The records are rebuilt for each document.
            this._ctrlEvents.Clear();
            foreach (XmlAttribute attr in eventAttributes)
            {
                IAttribute ownerAttr = attr as IAttribute;
                SvgUseElement use = ownerAttr.OwnerElement as SvgUseElement;
                IEventTarget target;
                // An attribute on a use element is copied to the referenced element, and the
                // listener goes there; without a reference it stays on the use element.
                if (use != null)
                {
                    target = use.ReferencedElement;
                    if (target != null)
                    {
                        SvgElement referencedElm = use.ReferencedElement;
                        use.ReferencedElement.SetAttribute(ownerAttr.Name, ownerAttr.Value);
                        ownerAttr = referencedElm.Attributes[ownerAttr.Name] as IAttribute;
                    }
                    else
                    {
                        target = ownerAttr.OwnerElement as IEventTarget;
                    }
                }
                else
                {
                    target = ownerAttr.OwnerElement as IEventTarget;
                }
                ScriptEventMonitor handler = new ScriptEventMonitor((VsaScriptEngine)GetScriptEngineByMimeType(""), ownerAttr, window);

                CtrlEvent ce; ce.ctrlName = (ownerAttr.OwnerElement as SvgElement).Id;
                ce.eventName = ownerAttr.Name;
                ce.functName = ownerAttr.Value;
                _ctrlEvents.Add(ce);

                // onload maps to SVGLoad, the type that ExecuteScripts and LoadNodes dispatch; the
                // other names drop their on prefix.
                string eventType = null;
                switch (ownerAttr.Name)
                {
                    case "onfocusin":
                        eventType = "focusin";
                        break;
                    case "onfocusout":
                        eventType = "focusout";
                        break;
                    case "onactivate":
                        eventType = "activate";
                        break;
                    case "onclick":
                        eventType = "click";
                        break;
                    case "onmousedown":
                        eventType = "mousedown";
                        break;
                    case "onmouseup":
                        eventType = "mouseup";
                        break;
                    case "onmouseover":
                        eventType = "mouseover";
                        break;
                    case "onmousemove":
                        eventType = "mousemove";
                        break;
                    case "onmouseout":
                        eventType = "mouseout";
                        break;
                    case "onload":
                        eventType = "SVGLoad";
                        break;
                }
                target.AddEventListener(eventType, new EventListener(handler.EventHandler), false);
            }
        }

        /// <summary>
        /// Collects script text per type attribute from inline text and CDATA and from xlink:href
        /// targets, runs each type's text once, then dispatches SVGLoad to the root and to every
        /// descendant with an onload attribute.
        /// </summary>
        private void ExecuteScripts()
        {
            Hashtable scriptBlocks = new Hashtable();
            string type;

            XmlNodeList scripts = window.Document
                    .GetElementsByTagName("script", SvgDocument.SvgNamespace);

            StringBuilder scriptContent = new StringBuilder();
            foreach (XmlElement script in scripts)
            {
                type = script.GetAttribute("type");
                //load script into scriptContent
                if (GetScriptEngineByMimeType(type) != null)
                {
                    // Blocks are keyed by the raw type attribute, so an empty type and
                    // text/ecmascript form separate blocks run in the same engine. Execution order
                    // across types follows Hashtable enumeration, which is unspecified.
                    if (!scriptBlocks.Contains(type))
                    {
                        scriptBlocks[type] = new StringBuilder();
                    }

                    scriptContent = (StringBuilder)scriptBlocks[type];
                    //append child nodes => text or CDATA
                    if (script.HasChildNodes)
                    {
                        foreach (XmlNode data in script.ChildNodes)
                        {
                            if (data.NodeType == XmlNodeType.CDATA ||
                                data.NodeType == XmlNodeType.Text)
                            {
                                scriptContent.Append(data.Value);
                            }
                        }
                    }

                    //load source as text and append
                    if (script.HasAttribute("href", "http://www.w3.org/1999/xlink"))
                    {
                        string href = script.GetAttribute("href", "http://www.w3.org/1999/xlink");

                        // The href is resolved against the document's base URI and fetched; its
                        // text is appended after the script's inline text.
                        Uri resolvedUri = new Uri(new Uri(window.Document.BaseURI), href);
                        ExtendedHttpWebRequestCreator requestCreator = new ExtendedHttpWebRequestCreator();

                        ExtendedHttpWebRequest request = (ExtendedHttpWebRequest)requestCreator.Create(resolvedUri);
                        ExtendedHttpWebResponse response = (ExtendedHttpWebResponse)request.GetResponse();
                        Stream sourceData = response.GetResponseStream();
                        StreamReader reader = new StreamReader(sourceData);
                        scriptContent.Append(reader.ReadToEnd());
                        sourceData.Close();
                    }
                }
            }

            foreach (string type1 in scriptBlocks.Keys)
            {
                scriptContent = (StringBuilder)scriptBlocks[type1];
                if (scriptContent.Length > 0)
                {
                    GetScriptEngineByMimeType(type1).Execute(scriptContent.ToString());
                }
            }
            // The root receives SVGLoad without bubbling, after all scripts have run.
            window.Document.RootElement.DispatchEvent(new Event("SVGLoad", false, true));

            foreach (XmlNode nextNode in window.Document.RootElement.ChildNodes)
            {
                LoadNodes(nextNode);
            }
        }

        /// <summary>
        /// Depth first, parents before children; the event bubbles, and an element instantiated
        /// through use has the event sent to its instance instead.
        /// </summary>
        private void LoadNodes(XmlNode node)
        {
            SvgTransformableElement ste = node as SvgTransformableElement;
            if ((ste != null) && (ste.Attributes["onload"] != null))
            {
                IEventTarget target;
                if (ste.ElementInstance != null)
                {
                    target = ste.ElementInstance as IEventTarget;
                }
                else
                {
                    target = ste;
                }
                if (target != null)
                {
                    target.DispatchEvent(new Event("SVGLoad", true, true));
                }
            }
            foreach (XmlNode nextNode in node.ChildNodes)
            {
                LoadNodes(nextNode);
            }
        }

        /// <summary>
        /// Listener on the root element for DOM mousemove: raises SvgElementToolTip for the target
        /// and updates the cursor from its CSS.
        /// </summary>
        private void MouseMoveHandler(IEvent e)
        {
            SvgElement el = (SvgElement)e.Target;
            SvgElementEventArgs ea = new SvgElementEventArgs();
            ea.DomElem = el;
            OnSvgElementToolTip(ea);

            CheckCursor(el);
        }

        private void OnBackColorChanged(object sender, EventArgs e)
        {
            _renderer.BackColor = BackColor;
        }
        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The renderer is disposed on every call, whether or not disposing is true.
            _renderer.Dispose();
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SVGPanel));
            this.printDoc = new System.Drawing.Printing.PrintDocument();
            this.pageSetupDialog = new System.Windows.Forms.PageSetupDialog();
            this.printPreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
            this.printDialog = new System.Windows.Forms.PrintDialog();
            this.SuspendLayout();
            this.printDoc.DocumentName = "SVG Document";
            this.printDoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDoc_PrintPage);
            this.pageSetupDialog.Document = this.printDoc;
            this.printPreviewDialog.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.printPreviewDialog.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.printPreviewDialog.ClientSize = new System.Drawing.Size(400, 300);
            this.printPreviewDialog.Document = this.printDoc;
            this.printPreviewDialog.Enabled = true;
            this.printPreviewDialog.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog.Icon")));
            this.printPreviewDialog.Name = "printPreviewDialog";
            this.printPreviewDialog.ShowIcon = false;
            this.printPreviewDialog.Visible = false;
            this.printDialog.Document = this.printDoc;
            this.printDialog.UseEXDialog = true;
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
