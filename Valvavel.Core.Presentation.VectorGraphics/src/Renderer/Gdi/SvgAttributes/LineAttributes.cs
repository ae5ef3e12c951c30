/*
 * Holds the two end points of a straight line and its three optional marker nodes, and reports
 * each assignment through the inherited OnChanged call. Each setter saves the old value, stores
 * the new one, then raises a change carrying both values and the property name, so a listener sees
 * a field that already holds the new value. The constructors write the fields directly and raise
 * no change.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Line attributes
    /// </summary>
    [Serializable]
    public class LineAttributes : CommonAttributes, IMarkerAttribute
    {
        ///<summary>
        /// Start coordinate
        ///</summary>
        private float _x1;

        ///<summary>
        /// End coordinate
        ///</summary>
        private float _x2;

        ///<summary>
        /// Start coordinate
        ///</summary>
        private float _y1;

        ///<summary>
        /// End coordinat
        ///</summary>
        private float _y2;

        /// <summary>
        /// The start, middle and end markers are plain references that may stay null; no
        /// constructor sets them, so they start null.
        /// </summary>
        private SvgMarkerGraphicsNode _markerStart;
        private SvgMarkerGraphicsNode _markerMid;
        private SvgMarkerGraphicsNode _markerEnd;

        public LineAttributes()
        {
            _x1 = 0;
            _y1 = 0;
            _x2 = 0;
            _y2 = 0;
        }

        /// <summary>
        /// Chains to the parameterless constructor and then overwrites all four coordinates, so for
        /// (1, 2, 3, 4) the line runs from (1, 2) to (3, 4).
        /// </summary>
        public LineAttributes(float x1, float y1, float x2, float y2)
            : this()
        {
            _x1 = x1;
            _x2 = x2;
            _y1 = y1;
            _y2 = y2;
        }

        public SvgMarkerGraphicsNode MarkerStart
        {
            get { return _markerStart; }
            // The old value is read before the store, so the change carries the previous marker,
            // which may be null, alongside the new one.
            set { var oldValue = _markerStart;
                  _markerStart = value;
                  OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerStart"));
            }
        }

        public SvgMarkerGraphicsNode MarkerMid
        {
            get { return _markerMid; }
            set { var oldValue = _markerMid;
                  _markerMid = value;
                  OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerMid"));
            }
        }

        public SvgMarkerGraphicsNode MarkerEnd
        {
            get { return _markerEnd; }
            set {var oldValue = _markerEnd;
                 _markerEnd = value;
                 OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "MarkerEnd"));}
        }

        public float X1
        {
            get { return _x1; }
            set
            {
                // The change is raised even when the new value equals the old one; setting X1 from
                // 5 to 5 still raises a change with 5 as both the old and the new value.
                var oldValue = _x1;
                _x1 = value;
                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "X1"));
            }
        }

        public float X2
        {
            get { return _x2; }
            set { var oldValue = _x2;
                      _x2 = value;
                        OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "X2"));
            }
        }

        public float Y1
        {
            get { return _y1; }
            set { var oldValue = _y1;
                  _y1 = value;
                  OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Y1"));
            }
        }

        public float Y2
        {
            get { return _y2; }
            set { var oldValue = _y2;
                  _y2 = value;
                  OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "Y2"));
            }
        }
    }
}
