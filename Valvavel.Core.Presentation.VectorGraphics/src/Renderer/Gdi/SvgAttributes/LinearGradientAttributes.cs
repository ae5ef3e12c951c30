/*
 * Stores the two end points of a linear gradient's axis on top of the shared gradient attributes
 * from GradientAttributes, and raises a named change with the old and new values whenever a
 * coordinate is assigned.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class LinearGradientAttributes : GradientAttributes
    {
        private float _x1;
        private float _x2;
        private float _y1;
        private float _y2;

        public LinearGradientAttributes()
        {
            _x1 = 0;
            _x2 = 0;
            _y1 = 0;
            _y2 = 0;
        }

        public float X1
        {
            get { return _x1; }
            set
            {
                // Reads the old value through the getter, which returns the field unchanged, so it
                // must run before the store; setting X1 from 0 to 0.5 raises a change with 0 and
                // 0.5 under "X1".
                float oldValue = X1;
                _x1 = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "X1")); 
            }
        }

        public float X2
        {
            get { return _x2; }
            set
            {
                float oldValue = X2;
                _x2 = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "X2"));
            }
        }

        public float Y1
        {
            get { return _y1; }
            set
            {
                float oldValue = Y1;
                _y1 = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Y1"));
            }
        }

        public float Y2
        {
            get { return _y2; }
            set
            {
                float oldValue = Y2;
                _y2 = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Y2"));
            }
        }
    }
}
