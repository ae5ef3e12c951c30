/*
 * Holds a polyline's point list and its start, middle and end marker nodes. Each setter keeps the
 * previous value and raises a change named after the property with both values, while the
 * constructor that takes a list stores it silently.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class PolylineAttributes : CommonAttributes, IMarkerAttribute
    {
        /// <summary>
        /// Points of the polyline
        /// </summary>
        private ISvgPointList _points;

        private SvgMarkerGraphicsNode _markerStart;
        private SvgMarkerGraphicsNode _markerMid;
        private SvgMarkerGraphicsNode _markerEnd;

        public PolylineAttributes() { }

        /// <summary>
        /// Chains to the empty constructor and keeps the given list reference, null included, with
        /// no change raised.
        /// </summary>
        public PolylineAttributes(ISvgPointList points) : this()
        {
            _points = points;
        }

        public SvgMarkerGraphicsNode MarkerStart
        {
            get { return _markerStart; }
            set
            {
                // The marker fields start null and may be set back to null; each assignment still
                // raises a change.
                var oldValue = _markerStart;
                _markerStart = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerStart"));
            }
        }

        public SvgMarkerGraphicsNode MarkerMid
        {
            get { return _markerMid; }
            set
            {
                var oldValue = _markerMid;
                _markerMid = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerMid"));
            }
        }

        public SvgMarkerGraphicsNode MarkerEnd
        {
            get { return _markerEnd; }
            set
            {
                var oldValue = _markerEnd;
                _markerEnd = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerEnd"));
            }
        }

        public ISvgPointList Points
        {
            get { return _points; }
            // Replacing the list raises a change with both references; editing the current list in
            // place does not reach this setter.
            set { var oldValue = _points;
                      _points = value;

                      OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Points"));        
            }
        }
    }
}
