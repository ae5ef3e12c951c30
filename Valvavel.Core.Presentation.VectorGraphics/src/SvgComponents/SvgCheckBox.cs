using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;


namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    /// <summary>
    /// A provider of a check box with SVG images.
    /// </summary>
    public class SvgCheckBox : System.Windows.Forms.CheckBox
    {
        #region members

        // state informations
        private ButtonStateMixUp _StateMixUp;

        private System.ComponentModel.IContainer components;

        private string _svgPath = "";

        private GdiRenderer _renderer;

        private System.IO.Stream _svgStream;

        private RenderingNode _graphicsRoot;

        /// <summary>
        /// This is indexed by (int)ButtonStates, so every state value must lie in 0..5. A null
        /// entry means that state has no image and standard drawing is used.
        /// </summary>
        private Bitmap[] _imgList = null;

        private Bitmap[] _imgListChecked = null;
        #endregion

        #region construction and destruction

        /// <summary>
        /// Initializes a new instance of the SvgCheckBox class.
        /// </summary>
        public SvgCheckBox(): base()
        {
            InitializeComponent();

            _imgList = new Bitmap[6];
            _imgListChecked = new Bitmap[6];

            // state informations
            _StateMixUp = new ButtonStateMixUp(this);
        }
        #endregion

        #region methods

        /// <summary>
        /// Method uses to create the checkbox images from the svg source
        /// depending on state of checkbox
        /// </summary>
        private void RenderCheckBox()
        {
            // GetRenderer creates a renderer if none exists, so rendering always has one.
            if(_renderer == null) _renderer = GetRenderer();
            if(_renderer != null)
            {
                // The view box matches the control's current pixel size.
                _renderer.CurrentViewBox = new RectangleF(0, 0, this.Width, this.Height);

                if(_graphicsRoot != null)
                {

                    // for each child of the root get its ID. Children of the check box with
                    // the ID: "_CB_<ButtonStates>" are the images to draw when the chk box
                    // is unchecked in the state corresponding to the ID.
                    // The chk box with the ID: "_CX_<ButtonStates>" are the images to draw when the 
                    // chk box is checked in the state corresponding to the ID
                    foreach( RenderingNode node in _graphicsRoot.ChildNodesList)
                    {
                        SvgG temp = node as SvgG;
                        if(temp != null)
                        {
                            string baseID = "_CB_";
                            // Group IDs "_CB_<state>" give unchecked images and "_CX_<state>" give
                            // checked ones. Any other group is ignored. An image from an earlier
                            // render stays until a group with the same state replaces it.
                            if(temp.Attributes.ID.StartsWith(baseID))
                            {
                                string _state = temp.Attributes.ID.Substring(baseID.Length);
                                // The suffix must parse as a ButtonStates value, otherwise
                                // Enum.Parse throws.
                                int _itemToRender = (int)Enum.Parse(typeof(ButtonStates), _state);                    
                                // ensure that the node is drawn
                                temp.SetAttribute("display", "inline");
                                // render SvgG node and add it to the collection of images
                                _imgList[_itemToRender]= BitmapManager.Instance.RenderNoSourceCopy(node, new System.Drawing.Size(this.Width, this.Height));
                            }
                            else 
                            {
                                // checked items... Checkbox checked version
                                baseID = "_CX_";
                                if(temp.Attributes.ID.StartsWith(baseID))
                                {
                                    string _state = temp.Attributes.ID.Substring(baseID.Length);
                                    int _itemToRender = (int)Enum.Parse(typeof(ButtonStates), _state);                    
                                    // ensure that the node is drawn
                                    temp.SetAttribute("display", "inline");
                                    // render SvgG node and add it to the collection of images
                                    _imgListChecked[_itemToRender]= BitmapManager.Instance.RenderNoSourceCopy(node, new System.Drawing.Size(this.Width, this.Height));
                                }
                            }
                        }
                    }
                }
            }
        }

        private void TuneCBSize()
        {
            // Scaling applies only when the root is an SvgG.
            if((_graphicsRoot != null) && (_graphicsRoot is SvgG))
            {
                float width=(_graphicsRoot as SvgG).Attributes.Width;
                float height=(_graphicsRoot as SvgG).Attributes.Height;
                RectangleF recSvg = new RectangleF(0f,0f, width, height);

                // The scale is control size over SVG size. A 32-pixel-wide control with a 16-wide
                // SVG gives 2. A zero SVG width or height yields an infinite or NaN scale.
                float scaleX = this.Width  / width;
                float scaleY = this.Height / height ;

                //Adjust SvgG size  
                (_graphicsRoot as SvgG).ScaleX = scaleX;
                (_graphicsRoot as SvgG).ScaleY = scaleY;

                (_graphicsRoot as SvgG).Attributes.ViewBox = System.Drawing.RectangleF.Empty;
                
            }
        }

        #endregion

        #region handling events

        /// <summary>
        /// Resizes or Repaints control
        /// </summary>
        protected override void OnSizeChanged(System.EventArgs e)
        {
             base.OnSizeChanged(e);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // The root is scaled before the bitmaps are rendered so the images match the new size.
            // Both steps run before base layout.
            TuneCBSize();
            RenderCheckBox();

            base.OnLayout(levent);
        }

        /// <summary>
        /// Paints control
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // In the designer the standard check box is drawn.
            if (this.DesignMode)
            {
                base.OnPaint(pe);
                return;
            }
            int _itemToRender = (int)_StateMixUp.State;

            // Only draw depending on image is existing
            if ((this.Checked == false && _imgList[_itemToRender] == null) || (this.Checked == true && _imgListChecked[_itemToRender] == null))
            {
                base.OnPaint(pe);
                return;
            }

            // The background is cleared first because the image is drawn at its own size from the
            // top-left corner.
            pe.Graphics.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);
            if (this.Checked == true)
             {
                 pe.Graphics.DrawImage(_imgListChecked[_itemToRender], new System.Drawing.Point(0, 0));
             }
             else
             {
                 pe.Graphics.DrawImage(_imgList[_itemToRender], new System.Drawing.Point(0, 0));
             }
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            // The source setters call this with null to force a repaint. Without a parent nothing
            // happens and ParentChanged is not raised.
            if (this.Parent == null)
                return;

            this.Invalidate();
            base.OnParentChanged(e);
        }

        #endregion

        #region properties and renderer 

        /// <summary>
        /// Gets or sets the graphics root.
        /// </summary>
        /// <value>The graphics root.</value>
        public RenderingNode GraphicsRoot
        {
            get
            {
                return this._graphicsRoot;
            }
            set
            {
                this._graphicsRoot = value;
                // A new root re-renders the images but does not rescale it.
                RenderCheckBox();
            }
        }
        /// <summary>
        /// Sets the renderer.
        /// </summary>
        /// <param name="renderer">The renderer.</param>
        public void SetRenderer(GdiRenderer renderer)
        {
            this._renderer = renderer;
            RenderCheckBox();
        }
        /// <summary>
        /// Gets the renderer.
        /// </summary>
        /// <returns></returns>
        public GdiRenderer GetRenderer()
        {
            if(_renderer == null)
                _renderer = new GdiRenderer();
            return _renderer;
        }


        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        [
        System.ComponentModel.Category("Data"), 
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("Path to the SVG file with button face description"),
        System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)
        ]
        public string SVGSource
        {
            get
            {
                return _svgPath;
            }
            set
            {
                _svgPath = value;
				this.OnParentChanged(null);
                // force load and repaint
                if(GetRenderer() != null)
                {
                    SvgDocument _Doc = new SvgDocument( null );

                    // A null or empty path skips loading.
                    if(!string.IsNullOrEmpty(_svgPath))
                    {
                        _Doc.Load(_svgPath);
                        _Doc.Static = true;

                        if (_Doc.RootElement != null)
                        {
                            this._graphicsRoot = this._renderer.BuildTreeFromDOM(_Doc);
                        
                            // tune control's size
                            float width=(_graphicsRoot as SvgG).Attributes.Width;
                            float height=(_graphicsRoot as SvgG).Attributes.Height;
                            (_graphicsRoot as SvgG).Attributes.ViewBox=RectangleF.Empty;

                            // The control takes the SVG's size, truncated. A width of 24.7 becomes
                            // 24.
                            this.Size = new System.Drawing.Size((int)width,(int)height);
                            RenderCheckBox();
                        }

                        // Only the rendering tree is kept; the document is emptied.
                        _Doc.RemoveAll();
                        _Doc = null;
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the source stream.
        /// </summary>
        /// <value>The source stream.</value>
        [
        System.ComponentModel.Browsable(false),
        System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)
        ]
        public System.IO.Stream SVGSourceStream
        {
            get
            {
                return _svgStream;
            }
            set
            {
                _svgStream = value;
                this.OnParentChanged(null);
                // force load and repaint
                if(GetRenderer() != null)
                {
                    SvgDocument _Doc = new SvgDocument( null );

                    if(_svgStream != null)
                    {
                        // The stream is read here but not closed; the caller keeps ownership of
                        // it.
                        _Doc.Load(_svgStream);
                        _Doc.Static = true;

                        if (_Doc.RootElement != null)
                        {
                            this._graphicsRoot = this._renderer.BuildTreeFromDOM(_Doc);

                            // tune control's size
                            float width=(_graphicsRoot as SvgG).Attributes.Width;
                            float height=(_graphicsRoot as SvgG).Attributes.Height;
                            (_graphicsRoot as SvgG).Attributes.ViewBox = RectangleF.Empty;

                            this.Size = new System.Drawing.Size((int)width,(int)height);

                            RenderCheckBox();
                        }
                        _Doc.RemoveAll();
                        _Doc = null;

                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the control will resize itself to fit its contents.
        /// </summary>
        /// <value></value>
        [
        System.ComponentModel.Browsable(false),
        System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)
        ]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                // AutoSize is forced to false whatever is assigned, so text-based sizing never
                // overrides the size set from the SVG.
                base.AutoSize = false;
            }
        }

        #endregion 



        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #endregion Component Designer generated code

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
		{
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }

}
