/*
 * Produces a bitmap filled with a single color. SetAttributesFromDom copies the flood color, its
 * color type and its opacity from the element. DoPrimitiveFilter fills a new image the size of the
 * primitive rectangle, without reading any input image, and caches it under the result name when
 * one is set.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

    public class SvgFEFlood : SvgFilterPrimitive
    {
        FEFloodAttributes _attributes;


        public SvgFEFlood(string nodeType)
            : base(nodeType)
        {
            _attributes = new FEFloodAttributes();
        }

        private Bitmap DoPrimitiveFilterInternal(ref RectangleF resultRect)
        {
            // The incoming rectangle is replaced by this primitive's own rectangle, so the caller
            // learns the region the flood covers.
            resultRect = this.PrimitiveRectangle;
            // Width and height are truncated to int, so a 10.7 by 5.2 rectangle gives a 10 by 5
            // bitmap.
            Bitmap resultImage = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppArgb);
            Graphics gr = Graphics.FromImage(resultImage);
            // The fill uses the attributes' ArgbColor, not FloodColor directly.
            SolidBrush brush = new SolidBrush(_attributes.ArgbColor);
            gr.FillRectangle(brush, 0, 0, resultRect.Width, resultRect.Height);
            gr.Dispose();
            return resultImage;
        }


        public FEFloodAttributes Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            //Set base attributes too
            base.Attributes = _attributes;
            base.SetAttributesFromDom<T>(svgEl);
            SvgFEFloodElement fe = svgEl as SvgFEFloodElement;
            if (fe != null)
            {
                // The color is read through an RgbColor cast as a GDI color, while the color type
                // and the float opacity are stored alongside it.
                _attributes.FloodColor = ((RgbColor)fe.FloodColor.RgbColor).GdiColor;
                _attributes.ColorType = fe.FloodColor.ColorType;
                _attributes.FloodOpacity = (float)fe.FloodOpacity.AnimVal;
            }
        }
        
        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap result = DoPrimitiveFilterInternal(ref resultRect);
            //Store the output of the current filter primitive in a buffer, to be retrivied later
            //as input for another filter primtive
            if (!string.IsNullOrEmpty(_attributes.Result))
            {
                // A non-empty Result name lets later primitives take this flood as their input.
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }
            return result;
        }
    }
}
