/*
 * Holds how a marker is placed and scaled: its reference point, size, view box, orientation and
 * units. Each setter keeps the old value, stores the new one and raises a change named after the
 * property, with no range or sign check, so zero or negative sizes are stored as given. No
 * constructor assigns a field, so every number starts at zero, ViewBox starts as an empty
 * rectangle, and the unit and orientation fields start at their type's default value.
 */
using System;
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class MarkerAttributes : CommonAttributes
    {
        private SvgMarkerUnit _markerunits;
        private float _refX;
        private float _refY;
        private float _markerWidth;
        private float _markerHeight;
        private RectangleF _viewBox;
        /// <summary>
        /// Orient and OrientAngle are stored separately and this class does not keep them in step,
        /// so setting one leaves the other as it was.
        /// </summary>
        private SvgMarkerOrient _orient;
        private float _orientAngle;

        public MarkerAttributes()
        {
        }

        public float RefX
        {
            get { return _refX; }
            set
            {
                float oldValue = _refX;
                _refX = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "RefX"));
            }
        }

        public float RefY
        {
            get { return _refY; }
            set
            {
                var oldValue = _refY;
                _refY = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "RefY"));
            }
        }

        public float MarkerWidth
        {
            get { return _markerWidth; }
            set
            {
                var oldValue = _markerWidth;
                _markerWidth = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerWidth"));
            }
        }

        public float MarkerHeight
        {
            get { return _markerHeight; }
            set
            {
                var oldValue = _markerHeight;
                _markerHeight = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerHeight"));
            }
        }

        public RectangleF ViewBox
        {
            get { return _viewBox; }
            set
            {
                // RectangleF is a struct, so oldValue is an independent copy and the change keeps
                // the previous box after the field is replaced.
                var oldValue = _viewBox;
                _viewBox = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ViewBox"));
            }
        }

        public SvgMarkerOrient Orient
        {
            get { return _orient; }
            set
            {
                var oldValue = _orient;
                _orient = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Orient"));
            }
        }

        public float OrientAngle
        {
            get { return _orientAngle; }
            set
            {
                var oldValue = _orientAngle;
                _orientAngle = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "OrientAngle"));
            }
        }

        public SvgMarkerUnit MarkerUnits
        {
            get { return _markerunits;  }
            set
            {
                var oldValue = _markerunits;
                _markerunits = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerUnits"));
            }
        }
    }
}
