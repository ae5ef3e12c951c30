using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// SVGFEImageElement contains an image that is typically used as input for other filter primitives.
    /// This can be an external image file in a format such as PNG, JPEG or SVG.
    /// Alternatively, an in-line image can be included inside the filter element 
    /// (in a format such as PNG or JPEG encoded using the data URI scheme as defined in [RFC2397]), 
    /// or the ID of a specific element can be specified to make a 'live' reference to an existing element in the SVG.
    /// When an in-line image is supplied, the data URI formatted image must be placed within the 'href' (or 'xlink:href') XML attribute 
    /// i.e. the feImage element must have an 'href' (or 'xlink:href') attribute
    /// and the attribute value must be set to the result of the data URI.
    /// When a link to an external image is supplied, the external image is available under the URI specified with the 'href' (or 'xlink:href') XML attribute.
    /// Likewise, when referencing an element in the SVG, the element can be reached with the URI that's specified with the 'href' (or 'xlink:href') XML attribute of the referencing element.
    /// The 'feImage' element always establishes a new subregion.
    /// The source image subregion defaults to the bounding box of an image. 
    /// Within the 'feImage' element, the source image subregion can be explicitly set with the x, y, width and height attributes. By default, this subregion has the dimensions (0%, 0%, 100% and 100%) expressed in object bounding box units (i.e., as percentages relative to the size of the rectangular image dimensions expressed as a bounding box within the current user coordinate system in place at the time when 'feImage' is applied) for the image.
    /// Unlike other values, this subregion is given in percentages instead of user units (i.e., percentages instead of viewport relative length values) because external images might not contain dimensions.
    /// Percentages are used for the default subregion 
    /// because it allows content authors to suggest that the image should be adjust it's dimensions to fit within the current filter subregion, 
    /// and percentages are the only way that the content author can suggest to an SVG implementation how to perform such an adjustment.
    /// The image element subregion is processed in a similar manner to the subregion attribute on an feFlood element in that an implied rectangle is formed in the intermediate result
    /// (typically set to the dimensions of the filter effect region), then the image is rendered into that rectangle.
    /// The 'feImage' element is defined to exactly follow the same image preservation (or scaling) rules that are defined for the 'image' element.
    /// The image data are pre-multiplied by the alpha channel, when the design of the pre-defined filters requires that image data of this type have RGB channel values that are pre-multiplied by the alpha channel.
    /// </summary>
    public class SvgFEImage: SvgFilterPrimitive
    {
      
        private FEImageAttributes _attributes;
        private Bitmap _bitmap;
        private GdiRenderer gdiRenderer  = new GdiRenderer();
        /// <summary>
        /// The renderer field is shared by every image lookup of this primitive, so its Window and
        /// BackColor persist between calls.
        /// </summary>
        public SvgFEImage(string nodeType) : base(nodeType)
        {
            _attributes = new FEImageAttributes();
        }

        /// <summary>
        /// Binds the element's window and the renderer to each other before an external SVG
        /// document is rendered.
        /// </summary>
        private SvgWindow getSvgWindow(SVGFEImageElement elm)
        {
            SvgWindow svgwindow = elm.SvgWindow;
            svgwindow.Renderer = gdiRenderer;
            gdiRenderer.Window = svgwindow;
            return svgwindow;
        } 
        private Bitmap getInternalImage(SVGFEImageElement elm)
        {
            Bitmap image = null;
            string href = elm.Href.AnimVal;
            // With no href there is nothing to reference, so null is returned and no image is
            // drawn.
            if(string.IsNullOrEmpty(href))
            {
                return image;
            }
            try
            {
                // The href resolves to an element of the same document, which is rendered live
                // instead of loaded as a file.
                XmlNode node = elm.OwnerDocument.GetNodeByUri(href);
                RenderingNode rendernode = gdiRenderer.GetRenderingNode(node as ISvgElement);
                rendernode.SetAttributesFromDom(node as SvgElement);
                if (rendernode != null)
                {
                    // Child elements are attached before rendering so groups and other containers
                    // draw their whole content.
                    BuildTree(node as SvgElement, rendernode, gdiRenderer);
                    RectangleF rect = rendernode.BoundingRect;
                    image = gdiRenderer.Render(rendernode, rect);
                    // The bounding rectangle is clamped to the rendered bitmap before cloning,
                    // because Clone needs a region inside the image; a box from -3 to 97 on a 100
                    // px image becomes 0 to 97.
                    if (rect.Left < 0)
                        rect.X = 0;
                    if (rect.Top < 0)
                        rect.Y = 0;
                    if (rect.Right > image.Width)
                        rect.Width = image.Width - rect.Left;
                    if (rect.Bottom > image.Height)
                        rect.Height = image.Height - rect.Top;
                    image = image.Clone(rect, PixelFormat.Format32bppPArgb);
                }
            }
            catch
            {
                // Any failure while resolving or rendering the reference gives no image rather
                // than stopping the filter.
                return image;
            }
            return image;
        }
        /// <summary>
        /// Recursively mirrors the DOM subtree under svgNode as rendering nodes, skipping
        /// non-element nodes and elements that have no rendering node.
        /// </summary>
        private void BuildTree(ISvgElement svgNode, RenderingNode parent, GdiRenderer renderer)
        {
            foreach (XmlNode node in svgNode.ChildNodes)
            {
                if (node is SvgElement)
                {
                    RenderingNode renderingNode = renderer.GetRenderingNode(node as ISvgElement);
                    if (renderingNode != null)
                    {
                        parent.SetChildNode(renderingNode);
                        renderingNode.SetAttributesFromDom(node as SvgElement);
                        BuildTree(node as SvgElement, renderingNode, renderer);
                    }
                }
            }
        }
        /// <summary>
        /// Picks one of three sources: a referenced element in this document, a rendered external
        /// SVG, or a raster bitmap held by the element.
        /// </summary>
        private Bitmap GetImageFromDom(SVGFEImageElement elm)
        {
            Bitmap image = null;
            if (elm.IsInternalImage())
            {
                image = getInternalImage(elm);
            }
            else
            {
                if (elm.IsSvgImage)
                {
                    SvgWindow svgwindow = getSvgWindow(elm);
                    // An empty back colour keeps the rendered SVG transparent where it draws
                    // nothing, so it can be composited.
                    gdiRenderer.BackColor = Color.Empty;
                    RenderingNode rendertree;
                    rendertree = gdiRenderer.BuildTreeFromDOM(svgwindow.Document as SvgDocument);
                    gdiRenderer.Render(rendertree);
                    image = gdiRenderer.RasterImage;
                }
                else
                {
                    image = elm.Bitmap;
                }
            }
            return image;
        }
        /// <summary>
        /// The source image is stretched to fill the whole subregion bitmap, so its aspect ratio is
        /// not kept here.
        /// </summary>
        private Bitmap GetImage(ref System.Drawing.RectangleF resultRect)
        {
            /// Return result bitmap of the same size as the result rectangle.
            /// Result rectangle is in device coordinates.
            resultRect = PrimitiveRectangle;

            Bitmap resultImage = new Bitmap((int)(resultRect.Width), (int)(resultRect.Height), PixelFormat.Format32bppPArgb);
            
            Graphics resultGraphics = Graphics.FromImage(resultImage);
            if (_bitmap != null)
                resultGraphics.DrawImage(_bitmap, new Rectangle(0, 0,(int)resultRect.Width,(int)resultRect.Height), 0, 0, _bitmap.Width, _bitmap.Height, GraphicsUnit.Pixel);
            
            resultGraphics.Dispose();
            

            return resultImage;
        }

        public FEImageAttributes Attributes { get => _attributes; set => _attributes = value; }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            /* Set common atttributes. */
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);
            // Called after the common attributes are set, so the drawing attributes see the
            // primitive's subregion values.
            base.GetDrawingAttribute();
            SVGFEImageElement currNode = svgEl as SVGFEImageElement;

            if (currNode != null)
            {
                _attributes.PreserveAspectRatio = currNode.PreserveAspectRatio.AnimVal.Align;
                _attributes.MeetOrSlice = currNode.PreserveAspectRatio.AnimVal.MeetOrSlice;
            }
            // The image is resolved once when attributes are set, not on every filter run.
            _bitmap = GetImageFromDom(currNode);
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap result = null;

            result = GetImage(ref resultRect);
            // Save bitmap for future ops. 
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                // The rectangle is stored with the bitmap so a consumer can place this image,
                // whose subregion may differ from its own.
                ParentFilter.SetInterimImage(result, _attributes.Result);
                ParentFilter.SetInterimImageRect(resultRect, _attributes.Result);
            }

            return result;
        }
       
    }
}
