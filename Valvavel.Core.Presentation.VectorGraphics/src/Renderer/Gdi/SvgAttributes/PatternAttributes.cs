/*
 * Holds a pattern's tile rectangle, view box, unit systems and optional transform, and raises a
 * named change with the old and new values from each setter. The transform is a GDI+ Matrix that
 * is left out of serialization: just before serializing, its six elements are copied into a float
 * array, and after deserializing a new Matrix is rebuilt from that array. A null transform
 * serializes as a null array and comes back null.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [Serializable]
    public class PatternAttributes : CommonAttributes, IPatternAttribute, IDeserializationCallback
    {
        /// <summary>
        /// Excluded from serialization, so after deserialization it holds only what
        /// OnDeserialization rebuilds from _matrixElements.
        /// </summary>
        [NonSerialized] 
        private Matrix _patternTransform;
        /// <summary>
        /// Six values in Matrix.Elements order (m11, m12, m21, m22, dx, dy); this class writes it
        /// only in OnSerializingMethod.
        /// </summary>
        private float[] _matrixElements;
        private SvgUnitType _patternUnits;
        private SvgUnitType _patternContentUnits;
        private float _x;
        private float _y;
        private float _width;
        private float _height;
        private RectangleF _viewBox;

        /// <summary>
        /// Both unit settings default to ObjectBoundingBox and the tile rectangle starts at zero
        /// size; ViewBox is left as an empty rectangle.
        /// </summary>
        public PatternAttributes()
        {
            _patternTransform = null;
            _patternUnits = SvgUnitType.ObjectBoundingBox;
            _patternContentUnits = SvgUnitType.ObjectBoundingBox;
            _x = 0;
            _y = 0;
            _width = 0;
            _height = 0;
        }

        public SvgUnitType PatternUnits
        {
            get { return _patternUnits; }
            set {

                var oldValue = _patternUnits;
                _patternUnits = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "PatternUnits"));
            }
        }

        public SvgUnitType PatternContentUnits
        {
            get { return _patternContentUnits; }
            set
            {
                var oldValue = _patternContentUnits;
                _patternContentUnits = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "PatternContentUnits"));
            }
        }

        public Matrix PatternTransform
        {
            get { return _patternTransform; }
            set
            {
                // Only the reference is swapped; the old Matrix is passed to listeners with the
                // change and is not disposed here.
                var oldValue = _patternTransform;
                _patternTransform = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "PatternTransform"));
            }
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

        public RectangleF ViewBox
        {
            get { return _viewBox; }
            set
            {
                var oldValue = _viewBox;
                _viewBox = value;

                OnChanged(new SvgAttributeChangedEventArgs(oldValue, value, "ViewBox"));
            }
        }

        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // Runs just before the object is written; a null transform stores null, so
            // deserialization leaves the transform null.
            _matrixElements = _patternTransform != null ? _patternTransform.Elements : null;
        }

        #region "IDeserializationCalback

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // The length check guards the six-argument Matrix constructor; an array of any other
            // length leaves _patternTransform null, since the field itself is not serialized. For
            // elements {1, 0, 0, 1, 5, 10} the rebuilt matrix is a translation by (5, 10).
            if (_matrixElements != null && _matrixElements.Length == 6)
            {
                _patternTransform = new Matrix(
                    _matrixElements[0],
                    _matrixElements[1], _matrixElements[2],
                    _matrixElements[3], _matrixElements[4],
                    _matrixElements[5]);
            }
        }

        #endregion
    }
}
