/*
 * Builds the rendering node for a link element as a group. From a transformable DOM element it
 * reads the group attributes, the transform list and the xlink:href target; for any other element
 * type it changes nothing.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements {
    [Serializable()]
    public class SvgA : SvgG {
        public SvgA(string nodeType) : base(nodeType) {
        }

        /// <summary>
        /// The href is stored after AttributeReader has rebuilt Attributes, so the reader's result
        /// does not replace it.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl) {
            SvgTransformableElement el = svgEl as SvgTransformableElement;
            if (el != null) {
                base.Attributes = (GroupAttributes)AttributeReader.GetAttributes(base.Attributes, el, null);
                base._transform = new SvgAnimatedTransformList(el.GetAttribute("transform"));
                base.Attributes.XLinkHref = el.GetAttribute("xlink:href");
            }
        }
    }
}
