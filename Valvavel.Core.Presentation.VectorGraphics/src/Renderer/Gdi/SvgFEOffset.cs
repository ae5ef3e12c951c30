/*
 * Moves one input bitmap by Dx and Dy. SetAttributesFromDom reads the input name and offsets.
 * DoPrimitiveFilter fetches the input from the parent filter, draws it into a bitmap the size of
 * the primitive rectangle at its own position plus the shift, and, when Result is non-empty,
 * stores that bitmap with the parent filter for later primitives.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System.Drawing;
using System.Drawing.Imaging;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    #region SVGFEOffsetElement
    /// SVGFEOffsetElement provides input to 
    /// SVGFilterPrimitiveStandardAttributes::x,
    /// SVGFilterPrimitiveStandardAttributes::y,
    /// SVGFilterPrimitiveStandardAttributes::width and
    /// SVGFilterPrimitiveStandardAttributes::height.
    /// A filter primitive which moves the input image a distance "dx" and "dy" units respectively.
    public class SvgFEOffset: SvgFilterPrimitive
    {
        private FEOffsetAttributes _attributes;
        private RectangleF _in1Rect;
        public SvgFEOffset(string nodeType): base(nodeType)
        {
            _attributes = new FEOffsetAttributes();
        }

        private Bitmap DoOffset(ref RectangleF resultRect)
        {
            // _in1Rect receives the input's placement; the offset is measured from it.
            Bitmap inBitmap = ParentFilter.GetInFromString(_attributes.In1, ref _in1Rect);
            Bitmap resultBitmap = null;

            resultRect = PrimitiveRectangle;
            if (inBitmap != null)
            {
                // The result is sized by truncating the primitive rectangle, so parts of the input
                // moved past its edges are clipped.
                resultBitmap = new Bitmap((int)resultRect.Width, (int)resultRect.Height, PixelFormat.Format32bppPArgb);
                // Worked example: an input at X 20 over a result at X 10 with Dx 5 is drawn at X
                // 15.
                Graphics resultGraphics = Graphics.FromImage(resultBitmap);
                // The input is placed where its own rectangle lies in the result, then shifted.
                resultGraphics.DrawImage(inBitmap, _in1Rect.X - resultRect.X + _attributes.Dx, _in1Rect.Y - resultRect.Y + _attributes.Dy);
                resultGraphics.Dispose();
            }
            return resultBitmap;
        }

        public FEOffsetAttributes Attributes { get => _attributes; set => _attributes = value; }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            /* Set common atttributes. */
            base.Attributes = _attributes;
            base.SetAttributesFromDom(svgEl);

            SvgFEOffsetElement currNode = svgEl as SvgFEOffsetElement;

            if (currNode != null)
            {
                // Dx and Dy are taken from their animated values and cast to float.
                this._attributes.In1 = currNode.In1.AnimVal;
                this._attributes.Dx = (float)currNode.Dx.AnimVal;
                this._attributes.Dy = (float)currNode.Dy.AnimVal;
            }
        }

        public override Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            Bitmap result = DoOffset(ref resultRect);
            // When the input cannot be resolved the result is null, and nothing is stored under
            // Result.
            if(result==null)
            {
                return result;
            }

            // Save bitmap for future ops. 
            if (!string.IsNullOrEmpty(this._attributes.Result))
            {
                ParentFilter.SetInterimImage(result, _attributes.Result);
            }
            return result;
        }
    }
    #endregion
}
