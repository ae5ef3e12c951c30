/*
 * Carries the single input reference of one merge entry. SetAttributesFromDom runs the common
 * setup and copies the element's In1 value into Attributes.In, which SvgFEMerge later hands to
 * GetInFromString to fetch the bitmap it draws.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgFEMergeNode: SvgFilterPrimitive
    {
        private FEMergeNodeAttributes _attributes;

        public SvgFEMergeNode(string nodeType) : base(nodeType)
        {
            _attributes = new FEMergeNodeAttributes();
        }
        public FEMergeNodeAttributes Attributes { get => _attributes; set => _attributes = value; }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            /* Set common atttributes. */
            base.SetAttributesFromDom(svgEl);

            SvgFEMergeNodeElement currNode = svgEl as SvgFEMergeNodeElement;

            if (currNode != null)
            {
                // AnimVal is read, so the current animated input name is the one recorded.
                this._attributes.In = currNode.In1.AnimVal;
            }
        }
    }
}
