/*
 * Keeps the shared settings of a gradient for derived gradient types: stops, unit type, transform
 * and spread method. Each property change is reported through the inherited OnChanged with the old
 * value, the new value and the name. The GDI+ Matrix field is excluded from serialization, so the
 * transform travels as a plain float array. OnSerializingMethod copies the matrix elements out
 * before serialization, and OnDeserialization rebuilds the Matrix from them once the object graph
 * has been read back.
 */
#region Imports

using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

#endregion // Imports

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    [System.Serializable]
    public abstract class GradientAttributes : CommonAttributes, IGradientAttribute, IDeserializationCallback
    {
        private SvgSpreadMethod _spreadMethod;
        [System.NonSerialized]
        private Matrix _gradientTransform;
        private float[] _matrixElements;
        private SvgStop[] _stops;
        private SvgUnitType _gradientunits;

        /// <summary>
        /// Defaults are Pad spreading, no transform and ObjectBoundingBox units; Stops stays null
        /// until assigned.
        /// </summary>
        public GradientAttributes()
        {
            _spreadMethod = SvgSpreadMethod.Pad;
            _gradientTransform = null;
            _gradientunits = SvgUnitType.ObjectBoundingBox;
        }

        public SvgStop[] Stops
        {
            get { return _stops; }
            set
            {
                var old = _stops;
                _stops = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "Stops"));
            }
        }

        public SvgUnitType GradientUnits
        {
            get { return _gradientunits; }
            set
            {
                var old = _gradientunits;
                _gradientunits = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "GradientUnits"));
            }
        }

        /// <summary>
        /// The setter keeps the given Matrix instance itself, so later changes made directly on
        /// that object are not reported through OnChanged.
        /// </summary>
        public Matrix GradientTransform
        {
            get { return _gradientTransform; }
            set
            {
                var old = _gradientTransform;
                _gradientTransform = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "GradientTransform"));
            }
        }

        public SvgSpreadMethod SpreadMethod
        {
            get { return _spreadMethod; }
            set
            {
                var old = _spreadMethod;
                _spreadMethod = value;
                OnChanged(new SvgAttributeChangedEventArgs(old, value, "SpreadMethod"));
            }
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // Matrix.Elements returns the six values m11, m12, m21, m22, dx, dy in that order. A
            // null transform stores null, and after deserialization the transform then stays null.
            _matrixElements = _gradientTransform != null ? _gradientTransform.Elements : null;
        }

        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
        {
            // Only a six-element array is turned back into a Matrix. For example, the identity
            // {1,0,0,1,0,0} becomes new Matrix(1,0,0,1,0,0); anything else leaves the
            // non-serialized field at null.
            if (_matrixElements != null && _matrixElements.Length == 6)
            {
                _gradientTransform = new Matrix(
                    _matrixElements[0],
                    _matrixElements[1],
                    _matrixElements[2],
                    _matrixElements[3],
                    _matrixElements[4],
                    _matrixElements[5]);
            }
        }
    }
}
