/*
 * Holds a polygon's point list and its start, middle and end marker nodes. The point list may be
 * given at construction without raising a change, or assigned later through Points, which raises a
 * change carrying the old and new list.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Polygon attributes
    /// </summary>
    [Serializable]
    public class PolygonAttributes : CommonAttributes, IMarkerAttribute
    {
        /// <summary>
        /// Points of the polygon
        /// </summary>
        private ISvgPointList _points;

        private SvgMarkerGraphicsNode _markerStart;
        private SvgMarkerGraphicsNode _markerMid;
        private SvgMarkerGraphicsNode _markerEnd;

        public PolygonAttributes() { }

        /// <summary>
        /// Stores the given list reference as is, including null, without raising a change.
        /// </summary>
        public PolygonAttributes(ISvgPointList points)
            : this()
        {
            _points = points;
        }

        public SvgMarkerGraphicsNode MarkerStart
        {
            get { return _markerStart; }
            set
            {
                // Markers start null; each assignment, including one of null, raises a change with
                // the previous node.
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
            // Only assignment raises a change here; points added to or removed from the current
            // list do not pass through this setter.
            set { var oldValue = _points;
                  _points = value;

                  OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Points"));
            }
        }
    }
}
