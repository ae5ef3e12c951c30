/*
 * Holds the position, size and view box of an image and exposes them through IImageAttribute. Each
 * setter writes the field and then calls the inherited OnChanged with the previous value, the new
 * value and the property name. Anything OnChanged reads therefore already sees the update.
 */
#region Imports

using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using System;
using System.Drawing;

#endregion // Imports

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class ImgAttributes : CommonAttributes, IImageAttribute
    {
        private float _x;
        private float _y;
        private float _width;
        private float _height;
        private RectangleF _viewBox;

        /// <summary>
        /// Sets the four position and size fields to 0 explicitly. ViewBox is not touched and keeps
        /// RectangleF's default, an empty rectangle at the origin.
        /// </summary>
        public ImgAttributes()
            : base()
        {
            _x = 0;
            _y = 0;
            _width = 0;
            _height = 0;
        }

        public float X
        {
            get
            {
                return _x;
            }
            set
            {
                // The previous value is captured before the write because OnChanged is called only
                // after the field has already changed.
                var old = _x;
                _x = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "X"));
            }
        }

        public float Y
        {
            get
            {
                return _y;
            }
            set
            {
                var old = _y;
                _y = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Y"));
            }
        }

        public float Width
        {
            get
            {
                return _width;
            }
            set
            {
                var old = _width;
                _width = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Width"));
            }
        }

        public float Height
        {
            get
            {
                return _height;
            }
            set
            {
                var old = _height;
                _height = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Height"));
            }
        }

        public RectangleF ViewBox
        {
            get { return _viewBox; }
            set
            {
                var old = _viewBox;
                _viewBox = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "ViewBox"));
            }
        }
    }
}
