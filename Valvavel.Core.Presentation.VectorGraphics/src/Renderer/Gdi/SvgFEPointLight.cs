using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    /// X Location of the light source in the coordinate system established by attribute primitiveUnits on the filter element.
    /// Y Location of the light source in the coordinate system established by attribute primitiveUnits on the filter element.
    /// Z Location of the light source in the coordinate system established by attribute primitiveUnits on the filter element.
    public class SvgFEPointLight: SvgLightSource
    {
        private FEPointLightAttributes _attributes;

        public SvgFEPointLight(string nodetype):base(nodetype)
        {
            _attributes = new FEPointLightAttributes();
        }
        public FEPointLightAttributes Attributes { get => _attributes; set => _attributes = value; }
        

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            /* Set common atttributes. */
            base.SetAttributesFromDom(svgEl);

            SvgFEPointLightElement currNode = svgEl as SvgFEPointLightElement;

            if (currNode != null)
            {
                this._attributes.X = (float)currNode.X.AnimVal;
                this._attributes.Y = (float)currNode.Y.AnimVal;
                this._attributes.Z = (float)currNode.Z.AnimVal;
            }
        }
        /// <summary>
        /// The surface height is the input alpha scaled to 0..1, so at light z 1 a fully opaque
        /// pixel sits level with the light.
        /// </summary>
        protected override void GetLVector(int x, int y)
        {
            this._l[x, y].X = _attributes.X - x; // L vector.
            this._l[x, y].Y = _attributes.Y - y; // L vector.
            this._l[x, y].Z = _attributes.Z - this._aIn[x, y] / 255f; // L vector.
            // Normalised so only direction matters: a light at (10, 0, 0) seen from pixel (7, 0)
            // with zero alpha gives (1, 0, 0).
            this._l[x, y].Normalize();
        }
    }
}
