/*
 * Draws a WinForms button face from an SVG tree, with one pre-rendered bitmap per button state.
 * SVGSource, SVGSourceStream and GraphicsRoot each pass a new tree to InitSize, which clears the
 * per-state caches and sizes the control to the SVG. The resize path then scales the root with
 * TuneBtnSize and fills the bitmaps with RenderButton. OnPaint draws the bitmap for the current
 * state, falls back to slot 0, and otherwise paints an ordinary button.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    public class SvgComponentsStates
    {
        public const string SvgActiveArea   = "Active_Area";
        public const string SvgEditArea     = "Edit_Area";

        public static string[]  SvgDrawStateStr = new string[] { "Normal", "Hot", "Pressed", "Disabled" };
        public static string[]  SvgRadioButtonStateStr = new string[] { "Unchecked", "Checked" };
    } 

    ///////////////////////////////////////////////////////////////////////////
    public class SvgButton : System.Windows.Forms.Button
    {
        private Stream          _svgStream;
        /// <summary>
        /// Length of both per-state arrays. RenderButton uses a parsed ButtonStates value directly
        /// as the index, so that value must lie from 0 to 5.
        /// </summary>
        private const int       states_size = 6;
        private RenderingNode   _graphicsRoot;
        /// <summary>
        /// One bitmap per state, at the control's size as of the last render. A null slot means no
        /// group was found for that state.
        /// </summary>
        private Bitmap[]        _imgList;
        private System.Drawing.Rectangle _bounds;
        private ButtonStateMixUp    _StateMixUp;
        /// <summary>
        /// State group nodes found by the first scan after a load, so that a resize can re-render
        /// them without walking the tree again.
        /// </summary>
        private RenderingNode[] _CachedSVGNodes;
        private bool            _HaveCachedSVGNodes;
        private string          _svgPath                = "";
        /// <summary>
        /// When false, size changes neither rescale nor re-render, so the old bitmaps keep their
        /// size and are drawn unscaled from the top-left corner.
        /// </summary>
        private bool            _UpdateOnSizeChanged    = true;

        private System.ComponentModel.IContainer components = null;

        public SvgButton()
        {
            InitializeComponent();
            _imgList = new Bitmap[states_size];
            _CachedSVGNodes = new RenderingNode[states_size];
            _HaveCachedSVGNodes = false;
            _bounds.X = 0;
            _bounds.Y = 0;
            _bounds.Width = this.Width;
            _bounds.Height = this.Height;
            _StateMixUp = new ButtonStateMixUp(this);
        }

        /// <summary>
        /// On the first call after a load it scans only the root's direct children. Later calls
        /// re-render the cached nodes at the current size.
        /// </summary>
        private void RenderButton()
        {
            if (_graphicsRoot == null)
                return;

            if (!_HaveCachedSVGNodes)
            {
                foreach (RenderingNode node in _graphicsRoot.ChildNodesList)
                {
                    SvgG group = node as SvgG;

                    if (group != null)
                    {
                        // Only groups whose ID has the _Button_ prefix count, and the rest of the
                        // ID is the state name; for example, _Button_Hot gives Hot.
                        if (group.Attributes.ID.StartsWith("_Button_"))
                        {
                            string  strState = group.Attributes.ID.Substring("_Button_".Length);
                            int     iState = -1;

                            try
                            {
                                iState = (int)Enum.Parse(typeof(ButtonStates), strState);
                            }
                            catch (ArgumentException exc)
                            {
                                // An unknown state name is rethrown with the enum's type name as
                                // the message and the group ID as the parameter name.
                                throw new ArgumentException(typeof(ButtonStates).ToString(), group.Attributes.ID, exc);
                            }

                            // Forces the group to be displayed, so a state that the file hides
                            // still yields a picture when rendered on its own here.
                            group.SetAttribute(@"display", @"inline");
                            _CachedSVGNodes[iState] = node;
                            // If two groups parse to the same state, the later one overwrites this
                            // slot.
                            _imgList[iState] = BitmapManager.Instance.RenderNoSourceCopy(node, new System.Drawing.Size(Width, Height));
                        }
                    }
                }

                // Once set, later renders reuse the nodes cached here until InitSize clears the
                // flag for a newly loaded tree.
                _HaveCachedSVGNodes = true;
            }
            else
            {
                for (int i = 0; i < states_size; i++)
                {
                    if (_CachedSVGNodes[i] != null)
                    {
                        _imgList[i] = BitmapManager.Instance.RenderNoSourceCopy(_CachedSVGNodes[i], new System.Drawing.Size(Width, Height));
                    }
                }
            }
        }

        /// <summary>
        /// Sets independent X and Y scale factors so the root fills the control. For example, an
        /// SVG of 100 x 20 in a 200 x 30 control gets 2 and 1.5, so the aspect ratio is not kept.
        /// Clearing the ViewBox leaves these factors as the only sizing.
        /// </summary>
        private void TuneBtnSize()
        {
            SvgG group = _graphicsRoot as SvgG;

            if (group != null)
            {
                float width = group.Attributes.Width;
                float height = group.Attributes.Height;
                System.Drawing.RectangleF source = new System.Drawing.RectangleF(0, 0, width, height);
                float scaleX = this.Width / width;
                float scaleY = this.Height / height;

                group.ScaleX = scaleX;
                group.ScaleY = scaleY;
                group.Attributes.ViewBox = System.Drawing.RectangleF.Empty;
            }
        }

        /// <summary>
        /// Unless the size already matches, this only sets Size and lets OnSizeChanged do the
        /// scaling and rendering. A root that is not an SvgG leaves the caches empty.
        /// </summary>
        private void InitSize()
        {
            SvgG group = _graphicsRoot as SvgG;

            // A new tree has been set: drop the nodes and pictures of the previous one.
            _HaveCachedSVGNodes = false;
            Array.Clear(_CachedSVGNodes, 0, states_size);
            Array.Clear(_imgList, 0, states_size);

            if (group != null)
            {
                float width = group.Attributes.Width;
                float height = group.Attributes.Height;
                group.Attributes.ViewBox = System.Drawing.RectangleF.Empty;
                System.Drawing.Size newSize = new System.Drawing.Size((int)width, (int)height);

                // Assigning an equal Size raises no SizeChanged, so this branch scales, renders
                // and repaints on its own.
                if (this.Size == newSize)
                {
                    if (_UpdateOnSizeChanged)
                    {
                        TuneBtnSize();
                        RenderButton();
                    }
                    Invalidate();
                }
                else
                {
                    this.Size = newSize;
                }
            }
        }

        /// <summary>
        /// Re-renders before base.OnSizeChanged raises SizeChanged, so SizeChanged handlers already
        /// find bitmaps at the new size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            _bounds.X = 0;
            _bounds.Y = 0;
            _bounds.Width = this.Width;
            _bounds.Height = this.Height;
            
            if (_UpdateOnSizeChanged)
            {
                TuneBtnSize();
                RenderButton();
            }

            base.OnSizeChanged(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // A DialogResult set on this button is copied to the owning form before Click runs.
            if (this.DialogResult != DialogResult.None)
            {
               this.FindForm().DialogResult = this.DialogResult;
            }

            base.OnClick(e);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            if (base.DesignMode)
            {
                base.OnPaint(pe);
                return;
            }

            // If the current state had no group in the SVG, slot 0 is drawn instead. With no
            // bitmaps at all, the button paints normally.
            if (_imgList[(int)_StateMixUp.State] != null)
            {
                // It's required for transparent areas - Init image must have a same transparent area
                pe.Graphics.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);
                pe.Graphics.DrawImage(_imgList[(int)_StateMixUp.State], new System.Drawing.Point(0, 0));
            }
            else if (_imgList[0] != null)
            {
                // It's required for transparent areas - Init image must have a same transparent area
                pe.Graphics.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);
                pe.Graphics.DrawImage(_imgList[0], new System.Drawing.Point(0, 0));
            }
            else
            {
                base.OnPaint(pe);
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            // base.OnParentChanged is skipped as well, so ParentChanged is not raised for a null
            // parent.
            if ((Parent == null))
                return;

            Invalidate();
            base.OnParentChanged(e);
        }

        [Category("Data")]
        [DefaultValue("")]
        [Description("Path to the SVG file with button face description")]
        public string SVGSource
        {
            get
            {
                return _svgPath;
            }

            set
            {
                _svgPath = value;

                // Called only to repaint the current face, and it does nothing while there is no
                // parent.
                this.OnParentChanged(null);

                SvgDocument doc = new SvgDocument(null);

                doc.Load(_svgPath);
                doc.Static = true;

                // With no root element, the previous tree and bitmaps stay in place.
                if (doc.RootElement != null)
                {
                    _graphicsRoot = BitmapManager.Instance.Renderer.BuildTreeFromDOM(doc);

                    InitSize();
                }

                doc.RemoveAll();
                doc = null;
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Stream SVGSourceStream
        {
            get
            {
                return _svgStream;
            }

            set
            {
                // Assigning null only stores the value and keeps the current face. Otherwise this
                // loads the same way as SVGSource.
                _svgStream = value;

                this.OnParentChanged(null);

                if (_svgStream != null)
                {
                    SvgDocument doc = new SvgDocument(null);

                    doc.Load(_svgStream);
                    doc.Static = true;

                    if (doc.RootElement != null)
                    {
                        _graphicsRoot = BitmapManager.Instance.Renderer.BuildTreeFromDOM(doc);

                        InitSize();
                    }

                    doc.RemoveAll();
                    doc = null;
                }
            }
        }

        public void SetRenderer(GdiRenderer renderer)
        {
            // Re-renders the state bitmaps at the current size, scanning the tree first if it has
            // not yet been scanned.
            RenderButton();
        }

        public RenderingNode GraphicsRoot
        {
            get
            {
                return _graphicsRoot;
            }

            set
            {
                _graphicsRoot = value;
                InitSize();
            }
        }

        public bool UpdateOnSizeChanged
        {
            get
            {
                return _UpdateOnSizeChanged;
            }

            set
            {
                // Takes effect on the next size change and does not re-render by itself.
                _UpdateOnSizeChanged = value;
            }
        }
        
        public void RefreshSvgSource()
        {
            // Reloads the file through the SVGSource setter. An empty or null path does nothing.
            if (!String.IsNullOrEmpty(_svgPath))
            {
                SVGSource = _svgPath;
            }
        }
        
        protected override void Dispose( bool disposing )
        {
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
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
    ///////////////////////////////////////////////////////////////////////////
}
