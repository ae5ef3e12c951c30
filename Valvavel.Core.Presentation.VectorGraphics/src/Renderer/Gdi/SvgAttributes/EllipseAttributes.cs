/*
 * Holds the centre (Cx, Cy) and the two radii (Rx, Ry) of an ellipse as floats, on top of
 * CommonAttributes. Each property setter stores the new value first. It then calls the inherited
 * OnChanged with the previous value, the new value and the property name, so the field already
 * holds the new value when OnChanged runs.
 */
#region Imports

using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using System;

#endregion // Imports

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class EllipseAttributes : CommonAttributes
    {
        private float _cx;
        private float _cy;
        private float _rx;
        private float _ry;

        public EllipseAttributes()
            : base()
        {
            _rx = 0;
            _ry = 0;
            _cx = 0;
            _cy = 0;
        }

        /// <summary>
        /// Chains to the parameterless constructor, which zeroes all four fields. It then writes
        /// the fields directly rather than through the properties, so building an instance this way
        /// makes no OnChanged calls.
        /// </summary>
        public EllipseAttributes(float cx, float cy, float rx, float ry)
            : this()
        {
            _cx = cx;
            _cy = cy;
            _rx = rx;
            _ry = ry;
        }

        public float Cx
        {
            get { return _cx; }
            set
            {
                var old = _cx;
                _cx = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Cx"));
            }
        }

        public float Cy
        {
            get { return _cy; }
            set
            {
                var old = _cy;
                _cy = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Cy"));
            }
        }

        public float Rx
        {
            get { return _rx; }
            set
            {
                var old = _rx;
                _rx = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Rx"));
            }
        }

        public float Ry
        {
            get { return _ry; }
            set
            {
                var old = _ry;
                _ry = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Ry"));
            }
        }

    }
}
