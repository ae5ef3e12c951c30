/*
 * Supplies the light direction for lighting filters. SetAttributesFromDom reads azimuth and
 * elevation from a distant-light element, and GetLVector turns them into a unit vector stored in
 * the light source's per-pixel array.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    using System;
    using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
    using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;
    using System.Drawing.Imaging;

    /// <summary>
    /// Uses a distant light source for the lighting.
    /// </summary>
    public class SvgFEDistantLight : SvgLightSource
    {
        FEDistantLightAttributes _attributes;

        public SvgFEDistantLight(string nodetype)
            : base(nodetype)
        {
            _attributes = new FEDistantLightAttributes();
        }

        public FEDistantLightAttributes Attributes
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
            base.SetAttributesFromDom<T>(svgEl);
            SvgFEDistantLightElement fe = svgEl as SvgFEDistantLightElement;
            if (fe != null)
            {
                // Values are narrowed to float and stay in degrees until GetLVector converts them.
                _attributes.Elevation = (float)fe.Elevation.AnimVal;
                _attributes.Azimuth = (float)fe.Azimuth.AnimVal;
            }
        }

        protected override void GetLVector(int x, int y)
        {
            // Azimuth and elevation are given in degrees.
            double azimuth = _attributes.Azimuth * Math.PI / 180.0;
            double elevation = _attributes.Elevation * Math.PI / 180.0;
            // The direction is the same for every pixel, with x and y only choosing the slot.
            // Azimuth 0 and elevation 90 give about (0, 0, 1).
            _l[x, y].X = (float)(Math.Cos(azimuth) * Math.Cos(elevation));
            _l[x, y].Y = (float)(Math.Sin(azimuth) * Math.Cos(elevation));
            _l[x, y].Z = (float)Math.Sin(elevation);
            // The components already form a unit vector, so Normalize only absorbs rounding.
            _l[x, y].Normalize();
        }
    }
}
