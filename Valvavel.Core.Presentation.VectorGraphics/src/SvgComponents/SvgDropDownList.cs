/*
 * Draws a drop-down-list combo box entirely from an SVG document, which LoadFromStream must supply
 * before the control paints outside design mode. OnPaint asks GetSvgImage for a cached bitmap, and
 * that bitmap is re-rendered only when the control's size or text differ from the cached ones. A
 * render first enlarges the SVG root to cover the control and builds a rendering tree. It then
 * scales the FrameBox, state-mask and Text groups, mirrors the ArrowBox into place and copies the
 * control text into the SomeText element. Finally it rasterizes the ComboBox group and each
 * top-level state-mask group. Painting draws that bitmap and overlays the mask for the current
 * combo state, and height changes resize the font.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents {
    using System;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using System.Drawing;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;

    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using System.Globalization;
    using System.Diagnostics;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.Text;
    using System.Xml;


    public class SvgDropDownList: ComboBox          {
        private GdiRenderer m_Renderer;
        private RenderingNode m_GraphicsRoot;
        private SvgDocument m_SvgDoc;
        /// <summary>
        /// A newly constructed NumberFormatInfo is culture-invariant, so SVG numbers such as "12.5"
        /// parse and format with a period whatever the user's culture.
        /// </summary>
        private NumberFormatInfo m_InvariantNumberFormatInfo;
        /// <summary>
        /// Cached rendering of the ComboBox group, kept with the size and text it was rendered for;
        /// GetSvgImage compares the control against these two.
        /// </summary>
        private Bitmap m_CachedImage;
        private Size m_CachedImageSize;
        private string m_CachedImageText;
        /// <summary>
        /// Holds one overlay bitmap per combo state, indexed by the integer value of the parsed
        /// ComboboxStates name. A slot stays null when the SVG has no mask for that state.
        /// </summary>
        private Bitmap[] m_StatusMasks;
        private ComboboxStateMixUp _StateMixUp;

        /// <summary>
        /// Groups whose id starts with this prefix are state masks. The rest of the id must be a
        /// ComboboxStates member name, matched case-sensitively by Enum.Parse.
        /// </summary>
        private const string _StateMaskPrefix = "_ComboStateMask_";
        /// <summary>
        /// Set by the first Click and cleared by the next left-button-up message, so further Click
        /// calls in between are swallowed.
        /// </summary>
        private bool _IsClicked;


		public SvgDropDownList() {
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            this.m_Renderer = new GdiRenderer();
            this.m_InvariantNumberFormatInfo = new NumberFormatInfo();
            // There are three slots, so every ComboboxStates value that has a mask must be 0, 1 or
            // 2. Any other value makes the store in RenderControl throw IndexOutOfRangeException.
            this.m_StatusMasks = new Bitmap[3];
            this._StateMixUp = new ComboboxStateMixUp(this);
            // UserPaint routes all drawing through OnPaint instead of the native combo box
            // painting.
            this.SetStyle(ControlStyles.UserPaint, true);
        }


        private Bitmap GetSvgImage()
        {
            // The cache key is size and text alone, so loading a new document or swapping the
            // renderer does not by itself force a re-render. If no ComboBox group was found, the
            // image stays null and every call renders again.
            if (this.m_CachedImage == null || this.m_CachedImageSize != this.Size || this.Text != this.m_CachedImageText)
            {
                this.m_CachedImageSize = this.Size;
                this.m_CachedImageText = this.Text;
                this.RenderControl();
            }
            return this.m_CachedImage;
        }

        private void RenderControl()
        {
            SvgDocument doc = this.m_SvgDoc;
            // With no root element nothing is rendered, and the previous cached image and masks
            // stay as they were.
            if (doc.RootElement != null)
            {

                #region resize root element
				// resize the root element to match the size of the control!
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("svg", "http://www.w3.org/2000/svg");
                XmlNode root = doc.SelectSingleNode("//svg:svg", nsmgr);

                // Takes the third space-separated viewBox token as the width, e.g. "0 0 200 40"
                // gives 200. The width and height attributes below must be plain numbers without
                // units, or Parse throws FormatException.
                double viewBoxWidth = double.Parse(root.Attributes["viewBox"].Value.Split(' ')[2], this.m_InvariantNumberFormatInfo);

                double currentRootWidth = double.Parse(root.Attributes["width"].Value, this.m_InvariantNumberFormatInfo);
                double currentRootHeight = double.Parse(root.Attributes["height"].Value, this.m_InvariantNumberFormatInfo);

                // Both steps only enlarge and keep the aspect ratio. Example: a 200x40 root in a
                // 300x30 control scales by 1.5 to 300x60. In a 150x50 control, only the height
                // step fires and scales by 1.25 to 250x50.
                if (currentRootWidth < this.Size.Width)
                {
                    double scale = this.Size.Width / currentRootWidth;
                    currentRootWidth *= scale;
                    currentRootHeight *= scale;
                }

                if (currentRootHeight < this.Size.Height)
                {
                    double scale = this.Size.Height / currentRootHeight;
                    currentRootWidth *= scale;
                    currentRootHeight *= scale;
                }

                // The enlarged size is written back into the DOM, so later renders start from it
                // and shrinking the control never reduces it.
                root.Attributes["width"].Value = currentRootWidth.ToString(this.m_InvariantNumberFormatInfo);
                root.Attributes["height"].Value = currentRootHeight.ToString(this.m_InvariantNumberFormatInfo);
				#endregion

                this.m_GraphicsRoot = this.m_Renderer.BuildTreeFromDOM(doc);
                
                if (this.m_GraphicsRoot != null)
                {
                    RectangleF placeholderRect = new RectangleF(0f, 0f, this.Size.Width, this.Size.Height);

                    this.m_Renderer.CurrentViewBox = placeholderRect;

                    // Transform runs before the loop below so the groups are rasterized with their
                    // new scaling and text.
                    this.Transform(placeholderRect, doc, this.m_GraphicsRoot, this.m_Renderer, viewBoxWidth);

                    // Only direct children of the root are inspected, so groups nested deeper go
                    // into neither the cache nor the masks.
                    foreach (RenderingNode node in this.m_GraphicsRoot.ChildNodesList)
                    {
                        SvgG gNode = node as SvgG;
                        if (gNode != null)
                        {
                            if (gNode.Attributes.ID == "ComboBox")
                            {
                                this.m_CachedImage = this.m_Renderer.RenderNoSourceCopy(gNode, RectangleF.Empty);
                            }
                            else if (gNode.Attributes.ID.StartsWith(SvgDropDownList._StateMaskPrefix))
                            {
                                string stateMaskName = gNode.Attributes.ID.Substring(SvgDropDownList._StateMaskPrefix.Length);
                                int index = -1;
                                try
                                {
                                    index = (int)Enum.Parse(typeof(ComboboxStates), stateMaskName);
                                }
                                catch (ArgumentException e)
                                {
                                    // An id whose suffix names no ComboboxStates member is
                                    // rethrown with the enum type name as the message and the
                                    // offending id as the parameter name.
                                    throw new ArgumentException(typeof(ComboboxStates).ToString(), gNode.Attributes.ID, e);
                                }

                                // Marks the group as displayed before rasterizing, so a mask
                                // hidden in the document still yields a bitmap.
                                gNode.SetAttribute("display", "inline");
                                this.m_StatusMasks[index] = this.m_Renderer.RenderNoSourceCopy(gNode, RectangleF.Empty);
                            }
                        }
                    }
                }
            }
            
        }

        private void SetHeight(int height)
        {
            if (!this.DesignMode)
            {
                int fontDesignLineSpacing = this.Font.FontFamily.GetEmHeight(FontStyle.Regular);
                int fontNativeLineSpacing = this.Font.FontFamily.GetLineSpacing(FontStyle.Regular);

                // Converts the height minus a 7-pixel margin from line spacing to em size, and the
                // integer math truncates. Example: height 27, em height 2048 and line spacing 2560
                // give 20*2048/2560 = 16 pixels. Heights of 7 or less fall back to 1.
                int fontPointSize = (height - 7) * fontDesignLineSpacing / fontNativeLineSpacing;
                
                if (fontPointSize <= 0)
                {
                    fontPointSize = 1;
                }
                // An equal font is not set again: Mono's combo box sets its bounds again on every
                // font change, which would come back here without end.
                Font font = new Font(this.Font.FontFamily, fontPointSize, this.Font.Style, GraphicsUnit.Pixel);
                if (!font.Equals(this.Font))
                    this.Font = font;
            }
        }

        private void Transform(RectangleF placeholderRect, SvgDocument doc, RenderingNode graphicsRoot, GdiRenderer renderer, double viewBoxWidth)
        {
            // Transform the control: Scale it in the requested size
            // For the frame box we scale it from original size to the given placeholder size
            SvgG frameBox = (SvgG)FindRenderingNodeById(doc, renderer, "FrameBox");
            // Scales the frame from its own bounding box to the control. Example: a 200x40 frame
            // in a 300x30 control gets scaleX 1.5 and scaleY 0.75. FrameBox, Text and ArrowBox
            // must exist as groups, or the casts and property accesses here throw.
            float scaleX = placeholderRect.Width / frameBox.BoundingRect.Width;
            float scaleY = placeholderRect.Height / frameBox.BoundingRect.Height;
            frameBox.ScaleX = scaleX;
            frameBox.ScaleY = scaleY;

            // All the masks have to be resized, too
            foreach (XmlAttribute maskIDAttr in doc.SelectNodes(string.Format("//*/@id[starts-with(.,'{0}')]", SvgDropDownList._StateMaskPrefix)))
            {
                string maskID = maskIDAttr.Value;
                SvgG stateMask = (SvgG)FindRenderingNodeById(doc, renderer, maskID);
                stateMask.ScaleX = scaleX;
                stateMask.ScaleY = scaleY;
            }

            // The Text-element has to be scaled
            SvgG text = (SvgG)FindRenderingNodeById(doc, renderer, "Text");
            // Uses scaleY on both axes so the text grows with the control height without being
            // stretched sideways.
            text.ScaleX = scaleY;
            text.ScaleY = scaleY;

            // The arrow box has to be moved to the opposite border location
            // It also has to be scaled likeall the others
            SvgG arrowBox = (SvgG)FindRenderingNodeById(doc, renderer, "ArrowBox");
            StringBuilder transformAttr = new StringBuilder();
            // The negative x scale mirrors the arrow box horizontally. The translation shifts it
            // by the scaled viewBox width, e.g. 200 * 1.5 = 300.
            transformAttr.AppendFormat(this.m_InvariantNumberFormatInfo,
                                       "translate({0}, 0) scale({1}, {2})",
                                       viewBoxWidth * scaleX,
                                       -scaleY,
                                       scaleY);
            arrowBox.SetAttribute("transform", transformAttr.ToString());

            // The text is set after scaling and before RenderControl rasterizes, so the cached
            // image shows the current Text.
            this.RefreshSvgTextContent();
        }

        private RenderingNode FindRenderingNodeById(SvgDocument doc, GdiRenderer renderer, string id)
        {
            RenderingNode node = null;

            // Returns null when the id is unknown or the element is not an ISvgElement.
            ISvgElement element = doc.GetElementById(id) as ISvgElement;
            if (element != null)
            {
                node = renderer.FindRenderingNode(element);
            }
            return node;
        }

        /// <summary>
        /// Writes each node's type and DOM id to the trace output, depth first, and uses an empty
        /// id for nodes without a DOM node.
        /// </summary>
        private void WalkSvgDom(RenderingNode parentNode)
        {
            string nodeID = parentNode.DomNode == null ? "" : parentNode.DomNode.Id;
            Trace.WriteLine(parentNode.GetType().ToString() + ":" + nodeID);
            foreach (RenderingNode childNode in parentNode.ChildNodesList)
            {
                this.WalkSvgDom(childNode);
            }
        }

        /// <summary>
        /// Searches depth first in preorder. The first SvgText with the id wins, and null means
        /// none was found.
        /// </summary>
        private SvgText FindSvgTextById(RenderingNode parentNode, string id)
        {
            foreach (RenderingNode node in parentNode.ChildNodesList)
            {
                SvgText svgTextNode = node as SvgText;
                if (svgTextNode != null && svgTextNode.Attributes.ID == id)
                {
                    return svgTextNode;
                }

                svgTextNode = this.FindSvgTextById(node, id);
                if (svgTextNode != null)
                {
                    return svgTextNode;
                }
            }

            return null;
        }

        private void RefreshSvgTextContent()
        {
            // Without a SomeText element, the control's text does not appear in the rendering.
            SvgText text = this.FindSvgTextById(this.m_GraphicsRoot, "SomeText");
            if (text != null)
            {
                text.Attributes.TextContent = this.Text;
                text.Invalidate();
            }
        }

		#region Overridden methods of base class Control

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            // Invalidating here and in the handlers below makes the next paint pick up the new
            // text, focus state and mask.
            this.Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        protected override void SetClientSizeCore(int x, int y)
        {
            base.SetClientSizeCore(x, y);
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            base.SetBoundsCore(x, y, width, height, specified);

            // The font is recomputed only when the height is part of the bounds change.
            if ((specified & BoundsSpecified.Height) != 0)
            {
                this.SetHeight(height);
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            this.Invalidate();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Draws list entries only; the edit portion (ComboBoxEdit) and index -1 are skipped.
            if (e.Index > -1 && (e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit)
            {
                e.DrawBackground();
                SolidBrush brush;
                // A selected row uses the highlight text color over the highlight background that
                // DrawBackground paints.
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    brush = new SolidBrush(SystemColors.HighlightText);
                }
                else
                {
                    brush = new SolidBrush(this.ForeColor);
                }

                e.Graphics.DrawString(this.Items[e.Index].ToString(),
                            e.Font,
                            brush,
                            e.Bounds);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (!this._IsClicked)
            {
                this._IsClicked = true;
                base.OnClick(e);
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0202 /*WM_LBUTTONUP*/)
            {
                this._IsClicked = false;
            }

            base.WndProc(ref m);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (!this.DesignMode)
            {
                // LoadFromStream must have run first, because m_SvgDoc is dereferenced here.
                if (this.m_SvgDoc.RootElement != null)
                {
                    // The steps run in order: background fill, then the cached control image at
                    // the origin, then the state overlay, so the mask sits on top.
                    pe.Graphics.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);
                    pe.Graphics.DrawImage(this.GetSvgImage(), new Point(0, 0));

                    // The mask index is the numeric value of the current state. A state without a
                    // mask draws nothing extra.
                    int index = (int)this._StateMixUp.State;
                    Bitmap bitmap = this.m_StatusMasks[index];
                    if (bitmap != null)
                    {
                        pe.Graphics.DrawImage(bitmap, new Point(0, 0));
                    }
                }
            }
            else
            {
                base.OnPaint(pe);
            }
        }

        #endregion

        #region Wrapped Properties

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }

            set
            {
                // Any assignment stores false, so the control never auto-sizes.
                base.AutoSize = false;
            }
        }


        public ComboBoxStyle DropDownStyle
        {
            get
            {
                return base.DropDownStyle;
            }
            
            set
            {
                // This hides the base property, and any assigned style is replaced by
                // DropDownList. A caller holding the control as a ComboBox reaches the base setter
                // instead.
                base.DropDownStyle = ComboBoxStyle.DropDownList;
            }
        }

        #endregion

        #region Public methods
        public void LoadFromStream(Stream svgStream)
        {
            // Each call starts a new SvgDocument, which discards changes made to the previous one,
            // such as the enlarged root size.
            this.m_SvgDoc = new SvgDocument(null);
            this.m_SvgDoc.Load(svgStream);
            this.m_SvgDoc.Static = true;
        }
        #endregion

        public void SetRenderer(GdiRenderer renderer)
        {
            // The new renderer is used at the next render; the current tree and bitmaps stay from
            // the previous one.
            this.m_Renderer = renderer;
        }
    }
}
