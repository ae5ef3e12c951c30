/*
 * Stores a radial gradient's centre, radius and focal point on top of the GradientAttributes base,
 * all starting at zero. Each setter records the old value, stores the new one and raises a change
 * named after the property.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class RadialGradientAttributes : GradientAttributes
    {
        private float _cx;
        private float _cy;
        private float _r;
        /// <summary>
        /// The focal point is kept apart from the centre and nothing here sets it to match Cx and
        /// Cy, so a gradient given only Cx = 50 and Cy = 50 still has its focus at (0, 0).
        /// </summary>
        private float _fx;
        private float _fy;

        public RadialGradientAttributes()
        {
            _cx = 0;
            _cy = 0;
            _r = 0;
            _fx = 0;
            _fy = 0;
        }

        public float Cx
        {
            get { return _cx; }
            set
            {
                var oldValue = _cx;
                _cx = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Cx"));
            }
        }

        public float Cy
        {
            get { return _cy; }
            set
            {
                var oldValue = _cy;
                _cy = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Cy"));
            }
        }

        public float R
        {
            get { return _r; }
            // Any value is stored, including zero or a negative number; no check is made here.
            set
            {
                var oldValue = _r;
                _r = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "R"));
            }
        }

        public float Fx
        {
            get { return _fx; }
            set
            {
                var oldValue = _fx;
                _fx = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Fx"));
            }
        }

        public float Fy
        {
            get { return _fy; }
            set
            {
                var oldValue = _fy;
                _fy = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Fy"));
            }
        }
    }
}
