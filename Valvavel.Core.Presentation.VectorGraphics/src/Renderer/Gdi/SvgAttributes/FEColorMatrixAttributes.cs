/*
 * Holds the settings of a color matrix filter primitive: the matrix type, the list of numbers
 * given for it, and helpers that read the first number as a hue rotation or a saturation amount.
 * ColorMatrixValues separately keeps a 4×5 matrix as a flat 20-element array in row-major order,
 * starting as identity. Its two indexers drop out-of-range writes and return NaN for out-of-range
 * reads.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region ColorMatrixValues

    [System.Serializable()]
    public class ColorMatrixValues
    {
        /// <summary>
        /// Rows of five: element (i, j) sits at i * 5 + j, so (2, 4) is index 14. The diagonal ones
        /// leave each channel unchanged, and the fifth column holds zero offsets.
        /// </summary>
        private float[] _matrix =
        {
            1.0F, 0, 0, 0, 0,
            0, 1.0F, 0, 0, 0,
            0, 0, 1.0F, 0, 0,
            0, 0, 0, 1.0F, 0
        };

        /// <summary>
        /// Set by either indexer whenever element (0, 0) is written.
        /// </summary>
        private bool _isA00Changed;

        /// <summary>
        /// Reading outside rows 0–3 or columns 0–4 returns NaN instead of throwing, and writing
        /// there stores nothing.
        /// </summary>
        public float this[byte i, byte j]
        {
            get
            {
                if (i < 4 && j < 5)
                {
                    return _matrix[i * 5 + j];
                }
                return float.NaN;
            }
            set
            {
                if (i < 4 && j < 5)
                {
                    _matrix[i * 5 + j] = value;
                }
                if (i == 0 && j == 0)
                {
                    _isA00Changed = true;
                }
            }
        }

        /// <summary>
        /// Flat access to the same array, where idx 0–19 maps directly. For example, idx 7 is row
        /// 1, column 2.
        /// </summary>
        public float this[byte idx]
        {
            get
            {
                if (idx < 20)
                {
                    return _matrix[idx];
                }
                return float.NaN;
            }
            set
            {
                if (idx < 20)
                {
                    _matrix[idx] = value;
                }
                if (idx == 0)
                {
                    _isA00Changed = true;
                }
            }
        }
    }
    #endregion    

    #region FEColorMatrixAttributes

    [System.Serializable()]
    public class FEColorMatrixAttributes : FilterPrimitiveAttributes
    {
        private SvgFilterColorMatrix _type;
        private SvgNumberList _values;

        public FEColorMatrixAttributes()
        {
            Type = SvgFilterColorMatrix.Matrix;
            _values = new SvgNumberList();
        }

        public SvgFilterColorMatrix Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public SvgNumberList Values
        {
            get { return _values; }
            set { _values = value; }
        }

        /// <summary>
        /// Returns the first number only when it is finite and not float.MinValue. An empty list,
        /// NaN, an infinity or float.MinValue all give 0.
        /// </summary>
        public float ValueHueRotate
        {
            get
            {
                if (_values.NumberOfItems > 0)
                {
                    var f = _values.GetItem(0).Value;
                    if (!float.IsNaN(f) && !float.IsInfinity(f) && float.MinValue != f)
                    {
                        return f;
                    }
                    return 0;
                }
                return 0;
            }
        }
        /// <summary>
        /// Clamps the first number to 0–1, so 1.5 gives 1 and -0.2 gives 0, while an empty list
        /// gives 1. A NaN value fails both comparisons and is returned as NaN.
        /// </summary>
        public float ValueSaturate
        {
            get
            {
                if (_values.NumberOfItems > 0)
                {
                    var val = _values.GetItem(0).Value;
                    if (val < 0.0f)
                        return 0.0f;
                    if (val > 1.0f)
                        return 1.0f;
                    return val;
                }
                return 1.0f;
            }
        }

        /// <summary>
        /// The mixed-case "hueRotate" must match exactly. Unknown text or null falls back to
        /// Matrix.
        /// </summary>
        public void SetTypeFromString(string str)
        {
            switch (str)
            {
                case "saturate":
                    Type = SvgFilterColorMatrix.Saturate;
                    break;
                case "hueRotate":
                    Type = SvgFilterColorMatrix.Huerotate;
                    break;
                case "luminanceToAlpha":
                    Type = SvgFilterColorMatrix.LuminanceToAlpha;
                    break;
                default:
                    Type = SvgFilterColorMatrix.Matrix;
                    break;
            }
        }

    }
    #endregion    
}
