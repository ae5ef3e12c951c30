/*
 * Models an SVG spot light for the lighting filters. SetAttributesFromDom copies the position,
 * target point, specular exponent and cone angle from the DOM element. GetLVector fills the
 * direction array _l for one pixel, and GetLightVector fills the colour array _light for that
 * pixel. GetLightVector reads _l[x, y], so GetLVector must run for a pixel first.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Css;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    internal class SvgFESpotLight : SvgLightSource
    {
        private FESpotLightAttributes _attributes;

        internal SvgFESpotLight(String nodetype)
            : base(nodetype)
        {
            _attributes = new FESpotLightAttributes();
        }

        /// <summary>
        /// Returns the unit spot axis from the light position towards PointsAt. The pixel
        /// coordinates do not enter the result, so every pixel gets the same vector.
        /// </summary>
        private Vector GetSVector(int x, int y)
        {
            Vector s = new Vector();


            s.X = _attributes.PointsAtX - _attributes.X;
            s.Y = _attributes.PointsAtY - _attributes.Y;
            s.Z = _attributes.PointsAtZ - _attributes.Z;
            s.Normalize();

            return s;
        }

        private bool IsInCone(int x, int y)
        {
            Vector xAxis = new Vector();
            xAxis.X = 1;

            Vector yAxis = new Vector();
            yAxis.Y = 1;
            
            Vector zAxis = new Vector();
            zAxis.Z = 1;

            Vector negS = new Vector();
            negS.X = _attributes.X - _attributes.PointsAtX;
            negS.Y = _attributes.Y - _attributes.PointsAtY;
            negS.Z = _attributes.Z - _attributes.PointsAtZ;

            // Math.Tan takes radians, so the cone angle in degrees is scaled by pi/180.
            float cameraAzimuth = (float)(_attributes.LimitingConeAngle * 0.01745329);

            // The pixel's offset from the PointsAt point is compared with a radius of tan(angle) *
            // Z. For example, an angle of 45 and Z of 100 give radius 100, and an offset of (60,
            // 80) has squared length 10000, which is within the limit.
            x -= (int)_attributes.PointsAtX;
            y -= (int)_attributes.PointsAtY;
            float distance = _attributes.Z;

            if (x * x + y * y <= System.Math.Pow(System.Math.Tan(cameraAzimuth), 2) * distance * distance)
                return true;
            else
                return false;
        }

        protected override void GetLVector(int x, int y)
        {
            // The direction points from the surface point to the light. The surface height is the
            // input alpha scaled to 0..1.
            _l[x, y].X = _attributes.X - x;
            _l[x, y].Y = _attributes.Y - y;
            _l[x, y].Z = _attributes.Z - _aIn[x, y] / 255.0f;
            _l[x, y].Normalize();
        }

        protected override void GetLightVector(int x, int y)
        {
            // The cone test applies only when LimitingConeAngle is non-negative. Outside the cone,
            // _l becomes zero, so the dot below is 0. That leads to the else branch, where
            // Math.Pow(0, exponent) keeps the colour at zero for a positive exponent.
            if (_attributes.LimitingConeAngle >= 0 && !IsInCone(x, y))
            {
                _light[x, y].X = 0;
                _light[x, y].Y = 0;
                _light[x, y].Z = 0;
                _l[x, y] = _light[x, y];
            }

            float dot = Vector.Dot(_l[x, y], GetSVector(x, y));

            // L points towards the light and S points away from it, so a positive dot means the
            // pixel lies behind the spot direction and gets no light.
            if (dot > 0)
            {
                _light[x, y].X = 0;
                _light[x, y].Y = 0;
                _light[x, y].Z = 0;
                return;
            }
            else
            {
                // The colour falls off as (-dot)^SpecularExponent. For example, a dot of -0.8 with
                // exponent 1 scales red 255 to 204.
                _light[x, y].X = (float)(_lightingColor.R * System.Math.Pow(-dot, _attributes.SpecularExponent));
                _light[x, y].Y = (float)(_lightingColor.G * System.Math.Pow(-dot, _attributes.SpecularExponent));
                _light[x, y].Z = (float)(_lightingColor.B * System.Math.Pow(-dot, _attributes.SpecularExponent));
            }
        }

        public FESpotLightAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public override void SetAttributesFromDom<T>(T svgEl)
        {
            // The base reads its shared settings first. The spot-light fields are filled only when
            // the element really is an SvgFESpotLightElement.
            base.SetAttributesFromDom<T>(svgEl);

            SvgFESpotLightElement element = svgEl as SvgFESpotLightElement;

            if (element != null)
            {
                _attributes.X = (float)element.X.AnimVal;
                _attributes.Y = (float)element.Y.AnimVal;
                _attributes.Z = (float)element.Z.AnimVal;
                _attributes.PointsAtX = (float)element.PointsAtX.AnimVal;
                _attributes.PointsAtY = (float)element.PointsAtY.AnimVal;
                _attributes.PointsAtZ = (float)element.PointsAtZ.AnimVal;
                _attributes.SpecularExponent = (float)element.SpecularExponent.AnimVal;
                _attributes.LimitingConeAngle = (float)element.LimitingConeAngle.AnimVal;
            }
        }
    }
}
