/*
 * Represents a switch element as a plain group. Only the reading of attributes from an
 * SvgSwitchElement is defined here, and rendering, child handling and writing back to the DOM all
 * come from SvgG.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;


namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements
{
    [Serializable]
    public class SvgSwitch : SvgG
    {
        public SvgSwitch(string nodeType) : base(nodeType)
        {
        }

        /// <summary>
        /// Input that is not an SvgSwitchElement is ignored. The transform list is rebuilt from the
        /// attribute on every call, so an absent attribute still replaces the old list. x, y, width
        /// and height change only when their value is present.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgSwitchElement element = svgEl as SvgSwitchElement;
            if (element != null)
            {
                Attributes = (GroupAttributes)AttributeReader.GetAttributes(Attributes, element);
                _transform = new SvgAnimatedTransformList(element.GetAttribute("transform"));
                string attVal = element.GetPropertyValue("x");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "x", SvgLengthDirection.Horizontal, attVal);
                    Attributes.X = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("y");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "y", SvgLengthDirection.Vertical, attVal);
                    Attributes.Y = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("width");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "width", SvgLengthDirection.Horizontal, attVal);
                    Attributes.Width = (float)svgLength.Value;
                }
                attVal = element.GetPropertyValue("height");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgLength svgLength = new SvgLength(element, "height", SvgLengthDirection.Vertical, attVal);
                    Attributes.Height = (float)svgLength.Value;
                }

                // The viewBox is parsed by SvgRect; when it is absent, the previous ViewBox is
                // kept.
                attVal = element.GetAttribute("viewBox");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgRect viewBoxRect = new SvgRect(attVal);
                    Attributes.ViewBox = viewBoxRect.ToRectangleF();
                }
            }
        }
    }
}
