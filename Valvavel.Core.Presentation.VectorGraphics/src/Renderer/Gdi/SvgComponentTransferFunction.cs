/*
 * Maps one 8-bit colour channel through a single component transfer function. SetAttributesFromDom
 * reads the function's kind and parameters from an SVG DOM element into _attributes. The Do*
 * methods read that object on every call. Apart from identity, each one scales the byte to [0,1)
 * by dividing by 256, evaluates its function, multiplies by 256, clamps to 0–255 and truncates.
 * GetK picks the step that DoDiscrete uses.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi
{
    public class SvgComponentTransferFunction : SvgFilterPrimitive
    {
        #region fields

        private ComponentTransferFunctionAttributes _attributes;

        #endregion

        #region constructors

        public SvgComponentTransferFunction(string nodeType): base(nodeType)
        {
            _attributes = new ComponentTransferFunctionAttributes();
        }

        #endregion

        #region other

        /// <summary>
        /// Returns the step k with k/n &lt;= oldColor &lt; (k+1)/n for n table values, and anything
        /// at or above (n-1)/n falls into the last step. With four values and 0.6, the loop stops
        /// at i = 2 because 0.5 &lt;= 0.6 &lt; 0.75. An empty list would yield -1, so callers check
        /// for it first.
        /// </summary>
        private int GetK(float oldColor)
        {
            int length = _attributes.Values.Count;
            for (int i = 0; i < length - 1; i++)
                if ((float)i / length <= oldColor && oldColor < ((float)i + 1)/length)
                    return i;
            return length - 1;
        }

        #endregion

        #region properties

        public ComponentTransferFunctionAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        #endregion

        #region set attributes

        /// <summary>
        /// An unrecognized type string leaves Type unchanged. Table values are appended after any
        /// already in Values.
        /// </summary>
        public override void SetAttributesFromDom<T>(T svgEl)
        {
            base.SetAttributesFromDom(svgEl);
            var el = svgEl as SvgComponentTransferFunctionElement;
            if (el != null)
            {
                var type = el.Type.AnimVal;
                switch (type)
                {
                    case "identity":
                        _attributes.Type = FEComponentTransferTypeEnum.Identity;
                        break;
                    case "table":
                        _attributes.Type = FEComponentTransferTypeEnum.Table;
                        break;
                    case "discrete":
                        _attributes.Type = FEComponentTransferTypeEnum.Discrete;
                        break;
                    case "linear":
                        _attributes.Type = FEComponentTransferTypeEnum.Linear;
                        break;
                    case "gamma":
                        _attributes.Type = FEComponentTransferTypeEnum.Gamma;
                        break;
                }
                for (uint i = 0; i < el.TableValues.AnimVal.NumberOfItems; i++)
                {
                    var item = (SvgNumber)el.TableValues.AnimVal.GetItem(i);
                    _attributes.Values.Add(item.Value);
                }
                _attributes.Slope = (float)el.Slope.AnimVal;
                _attributes.Intercept = (float)el.Intercept.AnimVal;
                _attributes.Amplitude = (float)el.Amplitude.AnimVal;
                _attributes.Exponent = (float)el.Exponent.AnimVal;
                _attributes.Offset = (float)el.Offset.AnimVal;
            }
        }

        #endregion

        #region transfer functions

        public static byte DoIdentity(byte parentColor)
        {
            return parentColor;
        }

        /// <summary>
        /// Interpolates linearly between neighbouring table values. With values {0, 1, 0} and input
        /// 64, x = 0.25, n = 2 and k = 0, so the result is (0 + 0.25 × 2 × 1) × 256 = 128. A single
        /// value gives n = 1 and k = 0, and vk1 falls back to vk, so every input maps to that
        /// value.
        /// </summary>
        public byte DoTableValue(byte parentColor)
        {
            var cnt = _attributes.Values.Count;
            if (cnt == 0)
                return parentColor;
            var x = parentColor/(float)256;
            var n = Math.Max(cnt - 1, 1);
            var k = (int)(x * n);
            var vk = (float) _attributes.Values[k];
            float vk1;
            if (k < cnt - 1)
                vk1 = (float) _attributes.Values[k + 1];
            else
                vk1 = vk;
            var c1 = (vk + (x - (float)k / n) * n * (vk1 - vk)) * 256;
            if (c1 > 255)
                c1 = 255;
            if (c1 < 0)
                c1 = 0;
            return (byte)c1;
        }

        public byte DoDiscrete(byte parentColor)
        {
            if (_attributes.Values.Count == 0)
                return parentColor;
            var x = (float)parentColor / 256;
            var k = GetK(x);
            var c1 = (float) _attributes.Values[k] * 256;
            if (c1 > 255)
                c1 = 255;
            if (c1 < 0)
                c1 = 0;
            return (byte)c1;
        }

        /// <summary>
        /// With slope 0.5, intercept 0.25 and input 200: (0.5 × 200 / 256 + 0.25) × 256 = 0.640625
        /// × 256 = 164.
        /// </summary>
        public byte DoLinear(byte parentColor)
        {
            var c1 = (_attributes.Slope * parentColor / 256 + _attributes.Intercept) * 256;
            if (c1 > 255)
                c1 = 255;
            if (c1 < 0)
                c1 = 0;
            return (byte)c1;
        }

        /// <summary>
        /// With amplitude 1, exponent 2, offset 0 and input 128: 0.5² × 256 = 64.
        /// </summary>
        public byte DoGamma(byte parentColor)
        {
            var c1 = (_attributes.Amplitude*(float)Math.Pow(parentColor/(float) 256, _attributes.Exponent) + _attributes.Offset)*256;
            if (c1 > 255)
                c1 = 255;
            if (c1 < 0)
                c1 = 0;
            return (byte)c1;
        }

        #endregion
    }
}
