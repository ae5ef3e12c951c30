/*
 * Stores the placement of a group: a view box, a viewport rectangle, position, size and an xlink
 * reference. All of them are reported on change through the inherited OnChanged. Each setter
 * assigns the field and then passes the previous value, the new value and the property name, even
 * when the value is unchanged.
 */
#region Imports

using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using System;
using System.Drawing;

#endregion // Imports

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class GroupAttributes : CommonAttributes
    {
        /// <summary>
        /// Left at RectangleF's default, so both rectangles start with zero location and zero size
        /// until set.
        /// </summary>
        private RectangleF _viewBox;
        private RectangleF _viewPort;
        /// <summary>
        /// X, Y, Width and Height start at 0, since the constructor sets nothing.
        /// </summary>
        private float _x;
        private float _y;
        private float _width;
        private float _height;
        /// <summary>
        /// Starts as an empty string rather than null; the setter stores whatever it is given, null
        /// included.
        /// </summary>
        private string _xlink = string.Empty;

        public GroupAttributes()
            : base()
        {
        }

        public RectangleF ViewBox
        {
            get { return _viewBox; }
            set
            {
                // RectangleF is a struct, so old holds a copy of the previous box that the
                // assignment below does not affect.
                var old = _viewBox;
                _viewBox = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ViewBox"));
            }
        }

        public RectangleF ViewPort
        {
            get { return _viewPort; }
            set
            {
                var old = _viewPort;
                _viewPort = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ViewPort"));
            }
        }

        public float X
        {
            get { return _x; }
            set
            {
                var old = _x;
                _x = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "X"));
            }
        }

        public float Y
        {
            get { return _y; }
            set
            {
                var old = _y;
                _y = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Y"));
            }
        }

        public float Width
        {
            get { return _width; }
            set
            {
                var old = _width;
                _width = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Width"));
            }
        }

        public float Height
        {
            get { return _height; }
            set
            {
                var old = _height;
                _height = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Height"));
            }
        }

        public string XLinkHref
        {
            get
            {
                return _xlink;
            }
            set
            {
                var old = _xlink;
                _xlink = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "XLinkHref"));
            }
        }
    }
}
