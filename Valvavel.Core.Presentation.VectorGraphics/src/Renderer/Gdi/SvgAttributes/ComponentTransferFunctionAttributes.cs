/*
 * Holds the settings of one component transfer function as a mutable bag: a type from
 * FEComponentTransferTypeEnum, a list of values, and the slope, intercept, amplitude, exponent and
 * offset numbers. No setter checks or clamps its input, so any float, including NaN, is stored as
 * given.
 */
using System.Collections;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region ComponentTransferFunctionAttributes

    [System.Serializable()]
    public class ComponentTransferFunctionAttributes : FilterPrimitiveAttributes
    {
        private FEComponentTransferTypeEnum _type;
        /// <summary>
        /// Created empty at construction, but the Values setter stores whatever reference it is
        /// given, including null.
        /// </summary>
        private ArrayList _values = new ArrayList();
        private float _slope;
        private float _intercept;
        private float _amplitude;
        private float _exponent;
        private float _offset;

        /// <summary>
        /// Starts as Identity with slope, amplitude and exponent 1 and intercept and offset 0, so a
        /// linear term slope × C + intercept leaves a component unchanged (1 × C + 0 = C).
        /// </summary>
        public ComponentTransferFunctionAttributes()
        {
            _type = FEComponentTransferTypeEnum.Identity;
            _slope = 1;
            _intercept = 0;
            _amplitude = 1;
            _exponent = 1;
            _offset = 0;
        }

        public FEComponentTransferTypeEnum Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public ArrayList Values
        {
            get { return _values; }
            set { _values = value; }
        }
        public float Slope
        {
            get { return _slope; }
            set { _slope = value; }
        }
        public float Intercept
        {
            get { return _intercept; }
            set { _intercept = value; }
        }
        public float Amplitude
        {
            get { return _amplitude; }
            set { _amplitude = value; }
        }
        public float Exponent
        {
            get { return _exponent; }
            set { _exponent = value; }
        }
        public float Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }
    }

    #endregion    
}
