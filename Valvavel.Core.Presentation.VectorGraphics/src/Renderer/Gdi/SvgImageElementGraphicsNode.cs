/*
 * Turns an SVG image element into a drawable node and back again. SetAttributesFromDom reads
 * position, size, viewBox and transform from the element, then loads the picture through
 * GetImageFromDom. That method either takes the element's bitmap or renders a referenced SVG
 * document to a raster with a lazily created GdiRenderer. Render draws the cached bitmap into the
 * x/y/width/height rectangle with opacity applied as an alpha scale; when a filter is attached, it
 * first runs the filter over copies of the source and of the renderer's current raster.
 * UpdateDomElement writes the node's state back into an image element and embeds the bitmap as PNG
 * data.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>
    /// The path and renderer fields are left out of serialization, and GetGdiRenderer creates a new
    /// renderer whenever that field comes back null.
    /// </summary>
    [Serializable]
    public class SvgImageElementGraphicsNode : GraphicsNode
    {
        /// <summary>
        /// Serves as both the drawing and the graphics attribute object, and SetAttributesFromDom
        /// replaces it with the object returned by AttributeReader.
        /// </summary>
        private ImgAttributes _imageAttributes;
        [NonSerialized]
        private GraphicsPath _gp;
        /// <summary>
        /// Picture cached by SetAttributesFromDom, drawn by Render and re-encoded as PNG by
        /// UpdateDomElement.
        /// </summary>
        private Image _bitmap;
        /// <summary>
        /// Parsed from the element's transform attribute; GetTransform and UpdateDomElement both
        /// read its animated value.
        /// </summary>
        private ISvgAnimatedTransformList _transform;
        [NonSerialized]
        private GdiRenderer gdiRenderer = new GdiRenderer();

        public SvgImageElementGraphicsNode(String nodeType) : base(nodeType)
        {
            _imageAttributes = new ImgAttributes();
            _gp = null;
        }
        /// <summary>
        /// Creates the renderer on first use and again after deserialization, because a
        /// NonSerialized field is null then and its initializer does not run.
        /// </summary>
        private GdiRenderer GetGdiRenderer()
        {
            if (gdiRenderer == null)
            {
                gdiRenderer = new GdiRenderer();
            }
            return gdiRenderer;
        }
        /// <summary>
        /// Links the element's window and this node's renderer to each other before a referenced
        /// SVG document is rendered through them.
        /// </summary>
        private SvgWindow getSvgWindow(SvgImageElement elm)
        {
            SvgWindow Result = elm.SvgWindow;
            Result.Renderer = GetGdiRenderer();
            gdiRenderer.Window = Result;
            return Result;
        }
        /// <summary>
        /// SVG references are rendered into a raster here; any other image source returns the
        /// element's own Bitmap unchanged.
        /// </summary>
        private Image GetImageFromDom(SvgImageElement elm)
        {
            Image Result = null;
            if (elm.IsSvgImage)
            {
                SvgWindow window = getSvgWindow(elm);
                GetGdiRenderer();
                // An empty back colour leaves the unpainted parts of the rendered raster
                // transparent.
                gdiRenderer.BackColor = Color.Empty;
                RenderingNode rn = gdiRenderer.BuildTreeFromDOM(window.Document as SvgDocument);
                if (rn is Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements.SvgG)
                {
                    // The scale is the image element's size divided by the inner document's size;
                    // for example, a width of 100 over an inner width of 400 gives 0.25.
                    Single scaleX = _imageAttributes.Width / (rn as Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements.SvgG).Attributes.Width;
                    Single scaleY = _imageAttributes.Height / (rn as Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements.SvgG).Attributes.Height;
                    // Both factors are capped at 1, so a larger inner document is shrunk to fit
                    // but a smaller one is never enlarged; an inner width of 50 would give 2 and
                    // be cut back to 1.
                    if (scaleX > 1.0f)
                    {
                        scaleX = 1.0f;
                    }
                    if (scaleY > 1.0f)
                    {
                        scaleY = 1.0f;
                    }
                    (rn as Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements.SvgG).ScaleX = scaleX;
                    (rn as Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements.SvgG).ScaleY = scaleY;
                }
                // The result is read from RasterImage only after Render has filled it.
                gdiRenderer.Render(rn);
                Result = gdiRenderer.RasterImage;
            }
            else
            {
                Result = elm.Bitmap;
            }

            return Result;
        }

        protected override IDrawingAttribute GetDrawingAttribute()
        {
            return _imageAttributes;
        }
        protected override IGraphicsAttribute GetGraphicsAttribute()
        {
            return _imageAttributes;
        }
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // T is unconstrained, so the test and the cast go through object.
            if ((svgEl as object) is SvgImageElement)
            {
                SvgImageElement image = (svgEl as object) as SvgImageElement;
                if (_imageAttributes == null)
                {
                    _imageAttributes = new ImgAttributes();
                }
                if (_imageAttributes != null)
                {
                    string val = image.GetPropertyValue("x");
                    // A missing or empty attribute keeps whatever value the attributes already
                    // held.
                    if (!string.IsNullOrEmpty(val))
                    {
                        // SvgLength resolves the value's units against the viewport before it is
                        // narrowed to Single.
                        SvgLength slen = new SvgLength(image, "x", SvgLengthDirection.Viewport, val);
                        _imageAttributes.X = (Single)slen.Value;
                    }
                    val = image.GetPropertyValue("y");
                    if (!string.IsNullOrEmpty(val))
                    {
                        SvgLength slen = new SvgLength(image, "y", SvgLengthDirection.Viewport, val);
                        _imageAttributes.Y = (Single)slen.Value;
                    }
                    val = image.GetPropertyValue("width");
                    if (!string.IsNullOrEmpty(val))
                    {
                        SvgLength slen = new SvgLength(image, "width", SvgLengthDirection.Viewport, val);
                        _imageAttributes.Width = (Single)slen.Value;
                    }
                    val = image.GetPropertyValue("height");
                    if (!string.IsNullOrEmpty(val))
                    {
                        SvgLength slen = new SvgLength(image, "height", SvgLengthDirection.Viewport, val);
                        _imageAttributes.Height = (Single)slen.Value;
                    }

                    // viewBox is read as a raw attribute and parsed by SvgRect into a rectangle.
                    val = image.GetAttribute("viewBox");
                    if (!string.IsNullOrEmpty(val))
                    {
                        SvgRect r = new SvgRect(val);
                        _imageAttributes.ViewBox = r.ToRectangleF();
                    }
                    // The transform list is always replaced, even when the element has no
                    // transform attribute.
                    _transform = new SvgAnimatedTransformList(image.GetAttribute("transform"));

                    GetGraphicsPath().Dispose();
                    // AttributeReader fills in the remaining presentation attributes, and its
                    // result becomes the attribute object for this node.
                    _imageAttributes = (ImgAttributes)AttributeReader.GetAttributes(_imageAttributes, image, _gp);
                    // This call must come after width and height are read, because GetImageFromDom
                    // scales a referenced SVG document by them.
                    _bitmap = GetImageFromDom(image);
                }

            }
        }

        public Image Bitmap
        {
            get { return _bitmap; }
            set { _bitmap = value; }
        }

        public ImgAttributes Attributes
        {
            get { return _imageAttributes; }
            set { _imageAttributes = value; }
        }

        public override void Render(ISvgRenderer renderer)
        {
            // A node that is not displayed or is hidden draws nothing and skips BeforeRender and
            // AfterRender.
            if (_imageAttributes.Display == DisplayEnum.None ||
                _imageAttributes.Visibility == VisibilityEnum.Hidden)
            {
                return;
            }
            // Only a GdiRenderer can draw this node; any other renderer leaves the call without
            // effect.
            GdiRenderer r = renderer as GdiRenderer;
            if (r != null)
            {
                RectangleF vb = r.CurrentViewBox;
                // Nodes whose BoundingRect lies outside the renderer's current view box are culled
                // before any drawing work starts.
                if (!vb.IntersectsWith(BoundingRect))
                {
                    vb = r.CurrentViewBox;
                    if (!vb.Contains(BoundingRect))
                    {
                        return;
                    }
                }
                // BeforeRender and AfterRender bracket every drawing path below, including the one
                // where the cached image is not a Bitmap and nothing is drawn.
                BeforeRender(renderer);
                GetGdiRenderer();
                GraphicsWrapper g = r.GraphicsWrapper;

                // The colour matrix is an identity on red, green and blue, so only alpha changes.
                ImageAttributes imgattrs = new ImageAttributes();
                ColorMatrix clrMatrix = new ColorMatrix();
                clrMatrix.Matrix00 = 1; //red
                clrMatrix.Matrix11 = 1; //green
                clrMatrix.Matrix22 = 1; //blue
                // Any opacity above Single.MinValue scales alpha directly, so 0.5 halves every
                // pixel's alpha; only Single.MinValue itself falls back to fully opaque.
                if (_imageAttributes.Opacity > Single.MinValue)
                {
                    clrMatrix.Matrix33 = _imageAttributes.Opacity; //alpha
                }
                else
                {
                    clrMatrix.Matrix33 = 1;
                }

                // Matrix44 is the homogeneous term of the 5x5 GDI+ colour matrix and must stay 1.
                clrMatrix.Matrix44 = 1;
                imgattrs.SetColorMatrix(clrMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                Rectangle destRect;
                destRect = new Rectangle();
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so 10.5 becomes
                // 10 and 11.5 becomes 12.
                destRect.X = System.Convert.ToInt32(_imageAttributes.X);
                destRect.Y = System.Convert.ToInt32(_imageAttributes.Y);
                destRect.Width = System.Convert.ToInt32(_imageAttributes.Width);
                destRect.Height = System.Convert.ToInt32(_imageAttributes.Height);
                // Only a Bitmap instance is drawn; other Image types skip both branches below.
                Bitmap bmp = _bitmap as Bitmap;
                if (bmp != null)
                {
                    ImgAttributes imgAttr = GetDrawingAttribute() as ImgAttributes;
                    // With a filter attached, the filter output is drawn in place of the
                    // unfiltered image.
                    if (imgAttr != null && imgAttr.Filter != null)
                    {
                        GraphicsUnit unit = GraphicsUnit.Pixel;
                        //Set Source image
                        RectangleF sourceimgrect = bmp.GetBounds(ref unit);
                        // The filter receives its own full-size 32-bit ARGB copy of the bitmap.
                        imgAttr.Filter.SourceImage = bmp.Clone(sourceimgrect, PixelFormat.Format32bppArgb);

                        //Create Area where filter need to apply 
                        if (imgAttr.Filter.Attributes.filterUnits == SvgUnitType.ObjectBoundingBox)
                        {
                            //Set Source image Rectangle
                            sourceimgrect.X = imgAttr.X;
                            // In bounding-box units the region starts at the image's x and y,
                            // while its width and height start from the bitmap's pixel bounds.
                            sourceimgrect.Y = imgAttr.Y;
                            // A value in (0,1] is a fraction of the width and any other value is a
                            // percentage; on a 200-pixel bitmap, x = 0.1 and x = 10 both shift the
                            // region 20 pixels, truncated by the Int32 cast.
                            if (imgAttr.Filter.Attributes.x != 0)
                            {
                                if (imgAttr.Filter.Attributes.x <= 1 && imgAttr.Filter.Attributes.x > 0)
                                {
                                    sourceimgrect.X = sourceimgrect.X + (Int32)(sourceimgrect.Width * imgAttr.Filter.Attributes.x);
                                }
                                else
                                {
                                    sourceimgrect.X = sourceimgrect.X + (Int32)(sourceimgrect.Width * imgAttr.Filter.Attributes.x / 100);

                                }
                            }
                            // y follows the same fraction-or-percentage rule as x, against the
                            // height.
                            if (imgAttr.Filter.Attributes.y != 0)
                            {
                                if (imgAttr.Filter.Attributes.y <= 1 && imgAttr.Filter.Attributes.y > 0)
                                {
                                    sourceimgrect.Y = sourceimgrect.Y + (Int32)(sourceimgrect.Height * imgAttr.Filter.Attributes.y);
                                }
                                else
                                {
                                    sourceimgrect.Y = sourceimgrect.Y + (Int32)(sourceimgrect.Height * imgAttr.Filter.Attributes.y / 100);
                                }
                            }
                            // Width and height scale the bitmap size the same way, so 0.5 or 50 on
                            // 200 pixels gives 100; a zero value leaves the full size.
                            if (imgAttr.Filter.Attributes.width != 0)
                            {
                                if (imgAttr.Filter.Attributes.width <= 1 && imgAttr.Filter.Attributes.width > 0)
                                {
                                    sourceimgrect.Width = (Int32)(sourceimgrect.Width * imgAttr.Filter.Attributes.width);
                                }
                                else
                                {
                                    sourceimgrect.Width = (Int32)(sourceimgrect.Width * imgAttr.Filter.Attributes.width / 100);
                                }
                            }
                            if (imgAttr.Filter.Attributes.height != 0)
                            {
                                if (imgAttr.Filter.Attributes.height <= 1 && imgAttr.Filter.Attributes.height > 0)
                                {
                                    sourceimgrect.Height = (Int32)(sourceimgrect.Height * imgAttr.Filter.Attributes.height);
                                }
                                else
                                {
                                    sourceimgrect.Height = (Int32)(sourceimgrect.Height * imgAttr.Filter.Attributes.height / 100);
                                }

                            }

                        }
                        else
                        {
                            // In any other unit system, the filter's own x, y, width and height
                            // are used directly after rounding to whole pixels.
                            sourceimgrect = Rectangle.Round(new RectangleF(imgAttr.Filter.Attributes.x, imgAttr.Filter.Attributes.y, imgAttr.Filter.Attributes.width, imgAttr.Filter.Attributes.height));
                        }
                        //Set Background Image
                        imgAttr.Filter.BackgroundImage = r.RasterImage.Clone(sourceimgrect, PixelFormat.Format32bppArgb);
                        // The background copy just taken from the renderer's raster and the source
                        // share this single region.
                        imgAttr.Filter.SourceImageRectangle = sourceimgrect;
                        imgAttr.Filter.BackGroundImageRectangle = sourceimgrect;


                        ImageAttributes imgattrsource = new System.Drawing.Imaging.ImageAttributes();
                        // The filtered bitmap is stretched from its full size into the region
                        // rectangle.
                        Bitmap newBmp = imgAttr.Filter.DoFilter(renderer);
                        Rectangle rect = new Rectangle(System.Convert.ToInt32(sourceimgrect.X),
                                                         System.Convert.ToInt32(sourceimgrect.Y),
                                                         System.Convert.ToInt32(sourceimgrect.Width),
                                                         System.Convert.ToInt32(sourceimgrect.Height));
                        // A fresh ImageAttributes is passed here, so the opacity matrix built
                        // above is not used for filtered output.
                        g.DrawImage(this, newBmp, rect, 0, 0, newBmp.Width, newBmp.Height, GraphicsUnit.Pixel, imgattrsource);
                    }
                    else
                    {
                        // Clipping is applied only on this unfiltered path.
                        if (_imageAttributes.ClipPathPaintServer != null)
                        {
                            Clip(g);
                        }
                        // The whole bitmap is stretched into destRect with the opacity matrix
                        // applied.
                        g.DrawImage(this, _bitmap, destRect, 0, 0, _bitmap.Width, _bitmap.Height, GraphicsUnit.Pixel, imgattrs);
                    }
                }
                AfterRender(renderer);
            }
        }
        public override GraphicsPath GetGraphicsPath()
        {
            // The shared base lock serialises path construction with other users of _lockObject.
            lock (_lockObject)
            {
                GraphicsPath retPath = new GraphicsPath();
                RectangleF rect = new RectangleF(_imageAttributes.X, _imageAttributes.Y, _imageAttributes.Width, _imageAttributes.Height);
                retPath.AddRectangle(rect);
                // The caller receives a clone and owns it; the local path is never disposed here.
                return retPath.Clone() as GraphicsPath;
            }
        }
        public ISvgAnimatedTransformList TransformAttribute
        {
            get { return _transform; }
            set
            {
                _transform = value;
                // Clears the cached CTM so the new transform is picked up the next time it is
                // needed.
                InvalidateCTMTransformMatrix();
            }
        }
        public override Matrix GetTransform()
        {
            // The method returns an identity matrix when no transform list has been set.
            Matrix retMat = new Matrix();
            if (_transform != null)
            {
                SvgMatrix animMat = (_transform.AnimVal as SvgTransformList).TotalMatrix;
                // SvgMatrix A to F map in order onto the GDI+ elements m11, m12, m21, m22, dx and
                // dy.
                retMat = new Matrix(animMat.A, animMat.B, animMat.C, animMat.D, animMat.E, animMat.F);
            }
            return retMat;
        }
        /// <summary>
        /// Writes the node back into the DOM, creating and appending an image element under the
        /// container the first time.
        /// </summary>
        public override void UpdateDomElement(ISvgElement pNode)
        {
            SvgElement BaseContainer = pNode as SvgElement;
            if (BaseContainer == null)
            {
                return;
            }
            SvgDocument doc = BaseContainer.OwnerDocument;
            // The document stays Static while attributes are rewritten, and it is reset at the end
            // unless the container check has already returned.
            doc.Static = true;
            SvgImageElement img;
            if (this.DomNode == null)
            {
                img = new SvgImageElement(string.Empty, "image", this.NameSpace, doc);
                DomNode = img;
                BaseContainer.AppendChild(img);
            }
            // If DomNode holds something other than an image element, img is null and nothing is
            // written.
            img = DomNode as SvgImageElement;
            if (img != null)
            {
                // A fixed en-US format with a "." decimal separator keeps the written numbers
                // independent of the current culture.
                NumberFormatInfo NFI = new CultureInfo("en-US", false).NumberFormat;
                NFI.NumberDecimalSeparator = ".";

                AttributeWriter.UpdateDOMDrawingAttributes(_imageAttributes, img);
                // A coordinate or size equal to Single.MaxValue is not written.
                if (_imageAttributes.X != Single.MaxValue)
                {
                    img.SetAttribute("x", _imageAttributes.X.ToString(NFI));
                }
                if (_imageAttributes.Y != Single.MaxValue)
                {
                    img.SetAttribute("y", _imageAttributes.Y.ToString(NFI));
                }
                if (_imageAttributes.Width != Single.MaxValue)
                {
                    img.SetAttribute("width", _imageAttributes.Width.ToString(NFI));
                }
                if (_imageAttributes.Height != Single.MaxValue)
                {
                    img.SetAttribute("height", _imageAttributes.Height.ToString(NFI));
                }
                // The viewBox is written as "left top width height", separated by spaces.
                if (!_imageAttributes.ViewBox.IsEmpty)
                {
                    StringBuilder str = new StringBuilder();

                    str.Append(_imageAttributes.ViewBox.Left.ToString(NFI));
                    str.Append(" ");
                    str.Append(_imageAttributes.ViewBox.Top.ToString(NFI));
                    str.Append(" ");
                    str.Append(_imageAttributes.ViewBox.Width.ToString(NFI));
                    str.Append(" ");
                    str.Append(_imageAttributes.ViewBox.Height.ToString(NFI));
                    img.SetAttribute("viewBox", str.ToString());
                }
                if (_transform != null)
                {
                    // An empty list and an identity total matrix both leave the transform
                    // attribute untouched.
                    if (_transform.AnimVal.NumberOfItems > 0)
                    {
                        Matrix mat = (_transform.AnimVal as SvgTransformList).TotalMatrix.ToMatrix();
                        if (!mat.IsIdentity)
                        {

                            Single[] elements = mat.Elements;
                            // A non-identity transform is written as matrix(a,b,c,d,e,f) from the
                            // six GDI+ elements.
                            img.SetAttribute("transform", "matrix(" + elements[0].ToString(NFI) + "," + elements[1].ToString(NFI) + "," + elements[2].ToString(NFI) + "," + elements[3].ToString(NFI) + "," + elements[4].ToString(NFI) + "," + elements[5].ToString(NFI) + ")");
                        }
                    }
                }
                if (_bitmap != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The bitmap is always re-encoded as PNG and stored as a base64 data URI
                        // in xlink:href, replacing any earlier reference.
                        _bitmap.Save(ms, ImageFormat.Png);
                        byte[] bytes = new byte[ms.Length];
                        ms.Position = 0;
                        ms.Read(bytes, 0, (int)ms.Length);
                        img.SetAttribute("xlink:href", "data:image/png;base64," + Convert.ToBase64String(bytes));
                    }
                }
            }
            doc.Static = false;
        }
    }
}
