/*
 * Holds a path's segment list, its stated length and its start, middle and end marker nodes. Each
 * setter saves the old value, stores the new one and raises a named change carrying both.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class PathAttributes : CommonAttributes, IMarkerAttribute
    {
        /// <summary>
        /// Path info
        /// </summary>
        private ISvgPathSegList _pathSegList;

        /// <summary>
        /// Stays at zero unless assigned; nothing in this class derives it from the segment list.
        /// </summary>
        private float _pathLength;

        private SvgMarkerGraphicsNode _markerStart;
        private SvgMarkerGraphicsNode _markerMid;
        private SvgMarkerGraphicsNode _markerEnd;

        public PathAttributes() { }

        public SvgMarkerGraphicsNode MarkerStart
        {
            get { return _markerStart; }
            // The previous marker, possibly null, is passed with the change alongside the new one.
            set { var oldValue = _markerStart;
                _markerStart = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerStart")); }
        }

        public SvgMarkerGraphicsNode MarkerMid
        {
            get { return _markerMid; }
            set { var oldValue = _markerMid;
                _markerMid = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerMid")); }
        }

        public SvgMarkerGraphicsNode MarkerEnd
        {
            get { return _markerEnd; }
            set { var oldValue = _markerEnd;
                _markerEnd = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerEnd")); }
        }

        /// <summary>
        /// Only assignment raises a change here; editing segments inside the current list does not
        /// pass through this setter.
        /// </summary>
        public ISvgPathSegList PathSegList
        {
            get { return _pathSegList; }
            set
            {
                var oldValue = _pathSegList;
                _pathSegList = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "PathSegList"));
            }
        }

        public float PathLength
        {
            get { return _pathLength; }
            set { var oldValue = _pathLength;
                _pathLength = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "PathLength"));
            }
        }
    }
}
