using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// <summary>
    /// A filter: runs its primitives in order on the source graphic (the element rendered
    /// alone) and the background, keeps named results for later "in" references, and gives
    /// back the last result.
    /// </summary>
    [Serializable]
    public class FilterServer : PaintServer
    {
        /// <summary>
        /// Holds the filter region and the unit settings read in the constructor; later edits to
        /// the element do not reach it.
        /// </summary>
        private readonly FilterAttributes _attributes = new FilterAttributes();
        [NonSerialized]
        private readonly SvgFilterElement _filterElement;
        [NonSerialized]
        private Bitmap _sourceImage;
        [NonSerialized]
        private Bitmap _backgroundImage;
        private RectangleF _sourceImageRectangle;
        private RectangleF _backgroundImageRectangle;
        private Rectangle _filterRectangle;
        [NonSerialized]
        private List<SvgFilterPrimitive> _primitives;
        [NonSerialized]
        private Dictionary<string, Bitmap> _interimImages = new Dictionary<string, Bitmap>();
        /// <summary>
        /// Placement of each named result in user space, kept apart from the images so a name can
        /// have a rectangle before its image is stored.
        /// </summary>
        private Dictionary<string, RectangleF> _interimRects = new Dictionary<string, RectangleF>();
        [NonSerialized]
        private Bitmap _lastResult;
        private RectangleF _lastResultRect;

        /// <summary>
        /// The unit checks are exact and case-sensitive: filterUnits is objectBoundingBox and
        /// primitiveUnits is userSpaceOnUse for any other value, missing ones included.
        /// </summary>
        public FilterServer(SvgFilterElement filterElement)
        {
            _filterElement = filterElement;
            _attributes.filterUnits = filterElement.GetAttribute("filterUnits") == "userSpaceOnUse"
                ? SvgUnitType.UserSpaceOnUse : SvgUnitType.ObjectBoundingBox;
            _attributes.primitiveUnits = filterElement.GetAttribute("primitiveUnits") == "objectBoundingBox"
                ? SvgUnitType.ObjectBoundingBox : SvgUnitType.UserSpaceOnUse;
            _attributes.x = ReadNumber("x");
            _attributes.y = ReadNumber("y");
            _attributes.width = ReadNumber("width");
            _attributes.height = ReadNumber("height");
        }

        /// <summary>
        /// Missing or empty gives 0. A percentage returns its number without the sign, so "10%"
        /// gives 10, not 0.1. Other values are lengths resolved against the viewport.
        /// </summary>
        private float ReadNumber(string name)
        {
            string value = _filterElement.GetAttribute(name);
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }
            value = value.Trim();
            if (value.EndsWith("%"))
            {
                return SvgNumber.ParseToFloat(value.Substring(0, value.Length - 1) );
            }
            return (float)new SvgLength(_filterElement, name, SvgLengthDirection.Viewport, value).Value;
        }

        public FilterAttributes Attributes
        {
            get { return _attributes; }
        }

        public Bitmap SourceImage
        {
            get { return _sourceImage; }
            set { _sourceImage = value; }
        }

        public Bitmap BackgroundImage
        {
            get { return _backgroundImage; }
            set { _backgroundImage = value; }
        }

        public RectangleF SourceImageRectangle
        {
            get { return _sourceImageRectangle; }
            set { _sourceImageRectangle = value; }
        }

        public RectangleF BackGroundImageRectangle
        {
            get { return _backgroundImageRectangle; }
            set { _backgroundImageRectangle = value; }
        }

        public Rectangle FilterRectangle
        {
            get { return _filterRectangle; }
            set { _filterRectangle = value; }
        }

        public override Brush GetBrush(RectangleF bounds)
        {
            return null;
        }

        /// <summary>
        /// Built once, on first use, in document order. Only child elements the renderer maps to a
        /// filter primitive are kept; text, comments and other elements are skipped.
        /// </summary>
        private List<SvgFilterPrimitive> Primitives
        {
            get
            {
                if (_primitives == null)
                {
                    _primitives = new List<SvgFilterPrimitive>();
                    // This renderer only maps elements to rendering nodes; nothing is drawn with
                    // it.
                    GdiRenderer renderer = new GdiRenderer();
                    foreach (XmlNode child in _filterElement.ChildNodes)
                    {
                        SvgElement element = child as SvgElement;
                        SvgFilterPrimitive primitive = element == null ? null : renderer.GetRenderingNode(element) as SvgFilterPrimitive;
                        if (primitive != null)
                        {
                            // Each primitive gets this filter, so it can reach the inputs and
                            // results kept here.
                            primitive.ParentFilter = this;
                            primitive.SetAttributesFromDom(element);
                            primitive.DomNode = element;
                            _primitives.Add(primitive);
                        }
                    }
                }
                return _primitives;
            }
        }

        /// <summary>
        /// Gives each primitive its region: its x, y, width and height where set (relative to the
        /// source rectangle), else the filter region.
        /// </summary>
        public void SetPrimitivesRectangle()
        {
            foreach (SvgFilterPrimitive primitive in Primitives)
            {
                FilterPrimitiveAttributes a = primitive.Attributes;
                RectangleF rect = _filterRectangle;
                // Both width and height must be positive to use the primitive's own region.
                // Setting only one leaves the whole filter region. Example: source at (10, 20) and
                // x=5, y=5, width=30, height=40 gives (15, 25, 30, 40).
                if (a.Width > 0 && a.Height > 0)
                {
                    rect = new RectangleF(_sourceImageRectangle.X + a.X, _sourceImageRectangle.Y + a.Y, a.Width, a.Height);
                }
                primitive.PrimitiveRectangle = rect;
            }
        }

        /// <summary>Runs the primitives; the result covers FilterRectangle.</summary>
        public Bitmap DoFilter(ISvgRenderer renderer)
        {
            // Results from an earlier run must not be read. A null last result makes the first
            // primitive's empty "in" read the source graphic.
            _interimImages.Clear();
            _interimRects.Clear();
            _lastResult = null;
            foreach (SvgFilterPrimitive primitive in Primitives)
            {
                RectangleF resultRect = RectangleF.Empty;
                Bitmap result = primitive.DoPrimitiveFilter(ref resultRect);
                string name = primitive.Attributes.Result;
                // A rectangle the primitive already stored under this name through
                // SetInterimImageRect is kept; this only adds one when none exists.
                if (result != null && !string.IsNullOrEmpty(name) && !_interimRects.ContainsKey(name))
                {
                    // A named result is placed where the primitive put it.
                    _interimRects[name] = resultRect;
                }
                // A primitive that returns null leaves the earlier last result in place.
                if (result != null)
                {
                    _lastResult = result;
                    _lastResultRect = resultRect;
                }
            }
            // Null when there are no primitives or none of them gave an image.
            if (_lastResult == null)
            {
                return null;
            }
            // The result is placed on a bitmap of the filter region's size.
            Bitmap output = new Bitmap(Math.Max(1, _filterRectangle.Width), Math.Max(1, _filterRectangle.Height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(output))
            {
                // An empty rectangle means the primitive gave no placement; the result then sits
                // at the source graphic's origin.
                RectangleF place = _lastResultRect.IsEmpty ? new RectangleF(_sourceImageRectangle.Location, _lastResult.Size) : _lastResultRect;
                // Subtracting the region's origin makes the placement region-relative. A region at
                // (100, 50) and a result at (110, 60) draws at (10, 10), at the result's own pixel
                // size.
                g.DrawImage(_lastResult, place.X - _filterRectangle.X, place.Y - _filterRectangle.Y, _lastResult.Width, _lastResult.Height);
            }
            return output;
        }

        /// <summary>
        /// The image an "in" attribute names: SourceGraphic, SourceAlpha, BackgroundImage,
        /// BackgroundAlpha, a named result, or (empty) the previous result.
        /// </summary>
        public Bitmap GetInFromString(string input, ref RectangleF rect)
        {
            // A null "in" is treated like an empty one.
            switch (input ?? string.Empty)
            {
                case "SourceGraphic":
                    rect = _sourceImageRectangle;
                    return _sourceImage;
                case "SourceAlpha":
                    rect = _sourceImageRectangle;
                    return AlphaOnly(_sourceImage);
                case "BackgroundImage":
                    rect = _backgroundImageRectangle;
                    return _backgroundImage;
                case "BackgroundAlpha":
                    rect = _backgroundImageRectangle;
                    return AlphaOnly(_backgroundImage);
                // An empty "in" reads the previous result; for the first primitive, that is the
                // source graphic.
                case "":
                    if (_lastResult != null)
                    {
                        rect = _lastResultRect;
                        return _lastResult;
                    }
                    rect = _sourceImageRectangle;
                    return _sourceImage;
                // An unknown name falls back to the source graphic. A name with an image but no
                // rectangle leaves the caller's rect as it was.
                default:
                    Bitmap named;
                    if (_interimImages.TryGetValue(input, out named))
                    {
                        RectangleF namedRect;
                        if (_interimRects.TryGetValue(input, out namedRect))
                        {
                            rect = namedRect;
                        }
                        return named;
                    }
                    rect = _sourceImageRectangle;
                    return _sourceImage;
            }
        }

        /// <summary>
        /// Returns a new bitmap that the caller owns: black, with the input's alpha per pixel. Null
        /// input gives null.
        /// </summary>
        private static Bitmap AlphaOnly(Bitmap image)
        {
            if (image == null)
            {
                return null;
            }
            Bitmap alpha = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    alpha.SetPixel(x, y, Color.FromArgb(image.GetPixel(x, y).A, 0, 0, 0));
                }
            }
            return alpha;
        }

        /// <summary>
        /// An unnamed image only becomes the last result. A named one also replaces an earlier
        /// image of the same name.
        /// </summary>
        public void SetInterimImage(Bitmap image, string result)
        {
            if (!string.IsNullOrEmpty(result))
            {
                _interimImages[result] = image;
            }
            _lastResult = image;
        }

        /// <summary>
        /// A rectangle with no name is not kept.
        /// </summary>
        public void SetInterimImageRect(RectangleF rect, string result)
        {
            if (!string.IsNullOrEmpty(result))
            {
                _interimRects[result] = rect;
            }
        }
    }
}
