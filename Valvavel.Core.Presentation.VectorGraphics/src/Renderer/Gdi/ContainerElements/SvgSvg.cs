/*
 * Renders an svg element as a group that also clips to its own viewport. Attributes are read the
 * same way as in SvgG, but from an SvgSvgElement and with transform and viewBox taken through
 * GetPropertyValue. BeforeRender runs the full group setup, then intersects the clip with the
 * scaled viewport, measured in the parent's coordinates.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
using System;
using System.Drawing;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.ContainerElements
{
    [Serializable]
    public class SvgSvg : SvgG
    {
        public SvgSvg(string nodeType) : base(nodeType)
        {
        }

        /// <summary>
        /// Clips to X,Y and the scaled width and height, enlarged by one unit on each side, within
        /// the clip already set; an empty area sets no clip.
        /// </summary>
        private void ClipToViewBox(GraphicsWrapper gr)
        {
            // Example: X=0, Y=0, Width 100, Height 50 and ScaleX 2 give 0,0,200,50; Inflate(1,1)
            // moves each side out by one, which gives -1,-1,202,52.
            RectangleF viewbox = new RectangleF(_groupAttributes.X, _groupAttributes.Y, _groupAttributes.Width * _scaleX, _groupAttributes.Height * _scaleY);
            if (!viewbox.IsEmpty)
            {
                viewbox.Inflate(1, 1);
                gr.Graphics.SetClip(viewbox, System.Drawing.Drawing2D.CombineMode.Intersect);
            }
        }

        /// <summary>
        /// Input that is not an SvgSvgElement is ignored. The transform is rebuilt on every call,
        /// and lengths are replaced only when present.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            SvgSvgElement element = svgEl as SvgSvgElement;
            if (element != null)
            {
                Attributes = (GroupAttributes)AttributeReader.GetAttributes(Attributes, element);
                _transform = new SvgAnimatedTransformList(element.GetPropertyValue("transform"));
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

                attVal = element.GetPropertyValue("viewBox");
                if (!string.IsNullOrEmpty(attVal))
                {
                    SvgRect viewBoxRect = new SvgRect(attVal);
                    Attributes.ViewBox = viewBoxRect.ToRectangleF();
                }
            }
        }

        /// <summary>
        /// The clip is set after the base call saves state, but in the parent's coordinates, so it
        /// is dropped when that state is restored.
        /// </summary>
        public override void BeforeRender(ISvgRenderer renderer)
        {
            GraphicsWrapper gWrapper = ((GdiRenderer)renderer).GraphicsWrapper;
            // Graphics.Transform returns a copy, so this keeps the parent's transform from before
            // the base call changes it.
            var parentTransform = gWrapper != null ? gWrapper.Graphics.Transform : null;

            base.BeforeRender(renderer);
            if (gWrapper != null)
            {
                var ownTransform = gWrapper.Graphics.Transform;
                // The parent transform is put back only while the clip is set, and the group's own
                // transform is then restored so the children draw in group space.
                gWrapper.Graphics.Transform = parentTransform;
                ClipToViewBox(gWrapper);
                gWrapper.Graphics.Transform = ownTransform;
            }
        }
    }
}
