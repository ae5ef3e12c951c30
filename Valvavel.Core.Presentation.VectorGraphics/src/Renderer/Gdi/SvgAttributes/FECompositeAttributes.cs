/*
 * Holds the settings of a composite filter primitive: the operator, the four arithmetic
 * coefficients K1–K4 and the name of the second input. SetOperatorFromString maps attribute text
 * to the operator and falls back to Over. Each coefficient setter replaces NaN or float.MinValue
 * with 0, and the fields are written only through those setters, so a coefficient never holds NaN.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FECompositeAttributes

    [System.Serializable()]
    public class FECompositeAttributes : FilterPrimitiveAttributes
    {
        private SvgFilterCompositeOperator _operator;
        private float _k1;
        private float _k2;
        private float _k3;
        private float _k4;
        private string _in2;

        /// <summary>
        /// Defaults are Over, all coefficients 0 and an empty second input. The coefficients are
        /// assigned through the properties, so they pass the same checks as later writes.
        /// </summary>
        public FECompositeAttributes()
        {
            Operator = SvgFilterCompositeOperator.Over;
            K1 = 0;
            K2 = 0;
            K3 = 0;
            K4 = 0;
            In2 = string.Empty;
        }

        public SvgFilterCompositeOperator Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }
        /// <summary>
        /// NaN and float.MinValue both become 0, so 0.5 is kept while float.NaN stores 0.
        /// Infinities and other negative values are kept as given. K2–K4 follow the same rule.
        /// </summary>
        public float K1
        {
            get { return _k1; }
            set { _k1 = float.IsNaN(value) || (value == float.MinValue) ? 0 : value; }
        }
        public float K2
        {
            get { return _k2; }
            set { _k2 = float.IsNaN(value) || (value == float.MinValue) ? 0 : value; }
        }
        public float K3
        {
            get { return _k3; }
            set { _k3 = float.IsNaN(value) || (value == float.MinValue) ? 0 : value; }
        }
        public float K4
        {
            get { return _k4; }
            set { _k4 = float.IsNaN(value) || (value == float.MinValue) ? 0 : value; }
        }
        public string In2
        {
            get { return _in2; }
            set { _in2 = value; }
        }

        /// <summary>
        /// Exact lowercase match only. Anything else gives Over, including null or "Over".
        /// </summary>
        public void SetOperatorFromString(string str)
        {
            switch (str)
            {
                case "in":
                    Operator = SvgFilterCompositeOperator.In;
                    break;
                case "out":
                    Operator = SvgFilterCompositeOperator.Out;
                    break;
                case "atop":
                    Operator = SvgFilterCompositeOperator.Atop;
                    break;
                case "xor":
                    Operator = SvgFilterCompositeOperator.Xor;
                    break;
                case "arithmetic":
                    Operator = SvgFilterCompositeOperator.Arithmetic;
                    break;
                default:
                    Operator = SvgFilterCompositeOperator.Over;
                    break;
            }
        }
    }

    #endregion    
}
