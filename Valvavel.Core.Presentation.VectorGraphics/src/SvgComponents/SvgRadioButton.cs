using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;

using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// Radio button whose face is rendered from an SVG description
    /// </summary>
    public class SvgRadioButton : System.Windows.Forms.RadioButton
    {
        /// <summary>
        /// Raises the SvgSetSize event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected virtual void OnSvgSetSize(EventArgs e)
        {
            if (SvgSetSize != null)
                SvgSetSize(this, e);
        } // OnSvgSetSize
        /// <summary>
        /// Occurs when SVGSource value is set
        /// </summary>
        public event EventHandler SvgSetSize;
        
        private string _svgPath;
        private System.IO.Stream _svgStream;
        private GdiRenderer _renderer;
        private RenderingNode _graphicsRoot;
        private Bitmap[] _imgList;
        private Bitmap[] _imgListChecked;
        private ButtonStateMixUp _StateMixUp;

        /// <summary>
        /// Performs assigning SVG file to renderer and rendering it into control
        /// </summary>
        private void RenderControl()
        {
            // Prepare renderer
            if (_renderer == null)
                _renderer = GetRenderer();

            // Perform rendering
            if (_renderer != null && _graphicsRoot != null)
            {
                foreach (RenderingNode node in _graphicsRoot.ChildNodesList)
                {
                    // Nodes that are not SvgG groups, and groups with neither prefix, are ignored.
                    // Their picture slots stay null and OnPaint falls back to the standard look.
                    if (node is SvgG)
                    {
                        // Standard badge (dull)

                        string prefix = "_RB_";
                        // Only direct children of the root that are groups with an ID starting
                        // "_RB_" feed the unchecked images. The rest of the ID must be a
                        // ButtonStates name, or Enum.Parse throws ArgumentException. Its numeric
                        // value must lie in 0..5 to fit the six-slot arrays.
                        if (((SvgG)node).Attributes.ID.StartsWith(prefix))
                        {
                            // Strips the four-character prefix, so "_RB_X" parses as "X".
                            string state = ((SvgG)node).Attributes.ID.Substring(prefix.Length);
                            int stateValue = (int)Enum.Parse(typeof(ButtonStates), state);
                            ((SvgG)node).SetAttribute("display", "inline");
                            // Rendered at the current control size, replacing any earlier bitmap
                            // in that slot. Each layout pass therefore re-renders every state.
                            _imgList[stateValue] = BitmapManager.Instance.RenderNoSourceCopy(node, new Size(this.Width, this.Height));
                        } // if (((SvgG)node).Attributes.ID.StartsWith(prefix))
                        else
                        {
                            // Alternate badge (bright)

                            prefix = "_RX_";
                            // "_RX_" groups fill the checked images by the same naming rule.
                            if (((SvgG)node).Attributes.ID.StartsWith(prefix))
                            {
                                string state = ((SvgG)node).Attributes.ID.Substring(prefix.Length);
                                int stateValue = (int)Enum.Parse(typeof(ButtonStates), state);
                                ((SvgG)node).SetAttribute("display", "inline");
                                _imgListChecked[stateValue] = BitmapManager.Instance.RenderNoSourceCopy(node, new Size(this.Width, this.Height));
                            } // if (((SvgG)node).Attributes.ID.StartsWith(prefix))
                        }
                    } // if (node is SvgG)
                } // foreach (RenderingNode node in _graphicsRoot.ChildNodesList)
            }
        } // RenderControl

        /// <summary>
        /// Recalculates vector control size on resizing in depend of rendering root node
        /// </summary>
        private void TuneControlSize()
        {
            // Scale is control size over document size. A 100x40 document in a 150x60 control
            // gives ScaleX 1.5 and ScaleY 1.5. Clearing ViewBox leaves the scale as the only
            // mapping.
            if (_graphicsRoot != null && _graphicsRoot is SvgG)
            {
                float width = ((SvgG)_graphicsRoot).Attributes.Width;
                float height = ((SvgG)_graphicsRoot).Attributes.Height;
                float unscaledWidth = this.Width / width;
                float unscaledHeight = this.Height / height;
                ((SvgG)_graphicsRoot).ScaleX = unscaledWidth;
                ((SvgG)_graphicsRoot).ScaleY = unscaledHeight;
                ((SvgG)_graphicsRoot).Attributes.ViewBox = RectangleF.Empty;
            }
        } // TuneControlSize

        #region Overriden methods

        /// <summary>
        /// Occurs when control is resized. Calls TuneControlSize() and RenderControl() methods
        /// </summary>
        /// <param name="levent">An EventArgs that contains the event data.</param>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Scale must be set before rendering, or the bitmaps keep the old size. Invalidate
            // then repaints with the new ones.
            TuneControlSize();
            RenderControl();
            this.Invalidate();

            base.OnLayout(levent);
        } // OnLayout

        /// <summary>
        /// Draws the radio button image.
        /// </summary>
        /// <param name="pe">A PaintEventArgs that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // Check design mode
            if (this.DesignMode)
            {
                // The designer shows the standard radio button rather than the SVG face.
                base.OnPaint(pe);
                return;
            }

            // Check if required images present
            int crntState = (int)_StateMixUp.State;
            // The state value indexes the same arrays RenderControl filled. A missing picture for
            // this state falls back to the standard look.
            if ((!Checked && _imgList[crntState] == null) ||
                (Checked && _imgListChecked[crntState] == null))
            {
                base.OnPaint(pe);
                return;
            }

            // Draw transparent area
            pe.Graphics.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);

            // Draw current image
            if (this.Checked)
            {
                // Drawn at the bitmap's own size with no scaling at paint time. The size was fixed
                // when RenderControl ran.
                pe.Graphics.DrawImage(_imgListChecked[crntState], new Point(0, 0));
            }
            else
            {
                pe.Graphics.DrawImage(_imgList[crntState], new Point(0, 0));
            }

        } // OnPaint
        #endregion Overriden methods

        /// <summary>
        /// Sets custom image renderer to control
        /// </summary>
        /// <param name="renderer">Renderer to set</param>
        public void SetRenderer(GdiRenderer renderer) { _renderer = renderer; }
        /// <summary>
        /// Gets renderer
        /// </summary>
        /// <returns>GdiRenderer used by this control</returns>
        public GdiRenderer GetRenderer()
        {
            // Created on first request and reused afterwards. RenderControl calls this, so a
            // renderer exists after the first layout.
            if (_renderer == null)
                _renderer = new GdiRenderer();
            return _renderer;
        } // GetRenderer

        /// <summary>
        /// Gets or sets graphics root element for manual content population
        /// </summary>
        public RenderingNode GraphicsRoot
        {
            get { return _graphicsRoot; }
            // Renders at the current size without retuning the scale. Scaling follows at the next
            // layout.
            set { _graphicsRoot = value; RenderControl(); }
        } // GraphicsRoot


        #region Inherited properties

        /// <summary>
        /// Gets or sets path to the SVG file with control face description
        /// </summary>
        [Category("Data")]
        [DescriptionAttribute("Path to the SVG file with control face description")]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string SVGSource
        {
            get { return _svgPath; }
            set
            {
                // The file is loaded whenever the path is non-empty. A renderer is created first
                // if none is assigned yet.
                _svgPath = value;
                // If SVGSourced is set to non-empty string,
                // file the root element with rendering content
                if (!String.IsNullOrEmpty(_svgPath) && GetRenderer() != null)
                {
                    SvgDocument doc = new SvgDocument(null);
                    doc.Load(_svgPath);
                    doc.Static = true;

                    if (doc.RootElement != null)
                    {
                        // The built root is cast to SvgG, so a root of another type throws
                        // InvalidCastException here.
                        _graphicsRoot = _renderer.BuildTreeFromDOM(doc);
                        float width = ((SvgG)_graphicsRoot).Attributes.Width;
                        float height = ((SvgG)_graphicsRoot).Attributes.Height;
                        ((SvgG)_graphicsRoot).Attributes.ViewBox = RectangleF.Empty;

                        // Size is truncated to whole pixels, so 120.7 becomes 120. Changing Size
                        // triggers layout, which scales and renders, so RenderControl below
                        // already sees the new size.
                        this.Size = new System.Drawing.Size((int)width, (int)height); // Set size BEFORE RenderControl() call
                    } // if (doc.RootElement != null)
                    // Only the DOM is released; the rendering tree in _graphicsRoot is kept.
                    doc.RemoveAll();
                    doc = null;
                } // if (!String.IsNullOrEmpty(_svgPath) && _renderer != null)

                // Raised even when nothing was loaded, for example with an empty path.
                OnSvgSetSize(new EventArgs());
                RenderControl();
            } // set
        } // SVGSource

        /// <summary>
        /// Gets or sets source stream for programmed image definition
        /// </summary>
        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)]
        public Stream SVGSourceStream
        {
            get { return _svgStream; }
            set
            {
                // This setter never closes or disposes the stream; the caller keeps ownership.
                _svgStream = value;
                // If a stream is set,
                // file the root element with rendering content
                if (_svgStream != null && GetRenderer() != null)
                {
                    SvgDocument doc = new SvgDocument(null);
                    doc.Load(_svgStream);
                    doc.Static = true;

                    if (doc.RootElement != null)
                    {
                        _graphicsRoot = _renderer.BuildTreeFromDOM(doc);
                        float width = ((SvgG)_graphicsRoot).Attributes.Width;
                        float height = ((SvgG)_graphicsRoot).Attributes.Height;
                        ((SvgG)_graphicsRoot).Attributes.ViewBox = RectangleF.Empty;

                        this.Size = new System.Drawing.Size((int)width, (int)height); // Set size BEFORE RenderControl() call
                    } // if (doc.RootElement != null)
                    doc.RemoveAll();
                    doc = null;
                } // if (_svgStream != null && _renderer != null)

                OnSvgSetSize(new EventArgs());
                RenderControl();
            } // set
        } // SVGSourceStream

        /// <summary>
        /// Hides inherited property from design view
        /// </summary>
        [Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AutoSize
        {
            get { return base.AutoSize; }
            // Always stores false whatever is passed, so the size comes from the SVG and not from
            // the text.
            set { base.AutoSize = false; }
        }   // AutoSize

        #endregion Inherited properties

        /// <summary>
        /// Constructor
        /// </summary>
        public SvgRadioButton() : base()
        {
            // Six slots, one per ButtonStates value. A value of 6 or more would throw in
            // RenderControl.
            _imgList = new Bitmap[6];
            _imgListChecked = new Bitmap[6];
            _svgPath = String.Empty;
            _renderer = null;
           _StateMixUp = new ButtonStateMixUp(this);

            this.AutoSize = false;
        } // ctr
    } // SvgRadioButton
} // Valvavel.Core.Presentation.VectorGraphics.SvgComponents
