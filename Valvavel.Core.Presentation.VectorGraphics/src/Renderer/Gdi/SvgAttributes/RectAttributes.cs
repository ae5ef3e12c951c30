/*
 * Holds a rectangle's position, size and corner radii, raising a named change with the old and new
 * values from each setter. The four-argument constructor sets position and size directly without
 * raising changes; the corner radii start at zero and change only through Rx and Ry.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Rectangle attributes
    /// </summary>
    [Serializable]
    public class RectAttributes : CommonAttributes
    {
        /// <summary>
        /// Top left X coordinate
        /// </summary>
        private float _x;
        /// <summary>
        /// Top left Y coordinate
        /// </summary>
        private float _y;
        /// <summary>
        /// Width and height are not set by the parameterless constructor and so start at the float
        /// default of zero.
        /// </summary>
        private float _width;
        private float _height;
        private float _rx;
        private float _ry;

        public RectAttributes()
        {
            _rx = 0;
            _ry = 0;
            _x = 0;
            _y = 0;
        }

        /// <summary>
        /// Runs the parameterless constructor first, which zeroes position and radii, then writes
        /// the four arguments, so RectAttributes(10, 20, 100, 50) spans (10, 20) to (110, 70).
        /// </summary>
        public RectAttributes(float x, float y, float width, float height)
            : this()
        {
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        public float X
        {
            get { return _x; }
            set
            {
                var oldValue = _x;
                _x = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "X"));
            }
        }

        public float Y
        {
            get { return _y; }
            set
            {
                var oldValue = _y;
                _y = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Y"));
            }
        }

        public float Width
        {
            get { return _width; }
            set
            {
                var oldValue = _width;
                _width = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Width"));
            }
        }

        public float Height
        {
            get { return _height; }
            set
            {
                var oldValue = _height;
                _height = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Height"));
            }
        }

        /// <summary>
        /// Rx and Ry are independent: setting Rx to 5 leaves Ry at 0, and this class does not copy
        /// one into the other.
        /// </summary>
        public float Rx
        {
            get { return _rx; }
            set
            {
                var oldValue = _rx;
                _rx = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Rx"));
            }
        }

        public float Ry
        {
            get { return _ry; }
            set
            {
                var oldValue = _ry;
                _ry = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Ry"));
            }
        }
    }
}
