/*
 * Holds what one SVG filter primitive needs in the GDI renderer: its subregion and its result and
 * input names, its owning filter, and the bitmap it produced. SetAttributesFromDom copies the
 * element's current animated values into one shared attributes object. A subclass overrides
 * DoPrimitiveFilter to produce the output bitmap. SetResult then publishes the protected
 * _resultImage to the parent filter under the Result name.
 */
using System;
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgFilterPrimitive : GraphicsNode
    {
        /// <summary>
        /// A single object serves as both the drawing and the graphics attribute, so replacing it
        /// through Attributes changes what both getters return.
        /// </summary>
        private FilterPrimitiveAttributes _attributes;
        private RectangleF _primitiveRect = RectangleF.Empty;
        private FilterServer _parentFilter = null;
        protected Bitmap _resultImage = null;

        public SvgFilterPrimitive(string nodeType)
            : base(nodeType)
        {
            _attributes = new FilterPrimitiveAttributes();
        }

        protected override Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.IDrawingAttribute GetDrawingAttribute()
        {
            if (_attributes != null)
            {
                return _attributes;
            }

            return null;
        }

        protected override Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces.IGraphicsAttribute GetGraphicsAttribute()
        {
            if (_attributes != null)
            {
                return _attributes;
            }

            return null;
        }

        public RectangleF PrimitiveRectangle
        {
            get { return _primitiveRect; }
            set { _primitiveRect = value; }
        }

        public FilterServer ParentFilter
        {
            get { return _parentFilter; }
            set { _parentFilter = value; }
        }

        public FilterPrimitiveAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        /// <summary>
        /// The base node is set up first. Primitive-specific values are copied only when the
        /// element exposes the standard filter-primitive attributes; any other element leaves the
        /// current attributes unchanged. Animated values are used, so an animation in progress is
        /// reflected, and the region values are converted to float.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {

            base.SetAttributesFromDom(svgEl);
            SVGFilterPrimitiveStandardAttributes filterEl = svgEl as SVGFilterPrimitiveStandardAttributes;

            if (filterEl != null)
            {
                _attributes.X = Convert.ToSingle(filterEl.X.AnimVal.Value);
                _attributes.Y = Convert.ToSingle(filterEl.Y.AnimVal.Value);
                _attributes.Width = Convert.ToSingle(filterEl.Width.AnimVal.Value);
                _attributes.Height = Convert.ToSingle(filterEl.Height.AnimVal.Value);
                _attributes.Result = filterEl.Result.AnimVal;
                // Only the first input (In1) is recorded here.
                _attributes.In = filterEl.In1.AnimVal;
            }
        }

        /// <summary>
        /// Nothing is published unless there is both a non-empty Result name and a produced bitmap.
        /// ParentFilter must already be set whenever both exist.
        /// </summary>
        public void SetResult()
        {
            if (!String.IsNullOrEmpty(_attributes.Result) && _resultImage != null)
            {
                _parentFilter.SetInterimImage(_resultImage, _attributes.Result);
            }
        }

        /// <summary>
        /// The base primitive produces nothing: it clears the caller's rectangle and returns null.
        /// Overrides return their bitmap and report its area through resultRect.
        /// </summary>
        public virtual Bitmap DoPrimitiveFilter(ref RectangleF resultRect)
        {
            resultRect = RectangleF.Empty;
            return null;
        }

    }
}
