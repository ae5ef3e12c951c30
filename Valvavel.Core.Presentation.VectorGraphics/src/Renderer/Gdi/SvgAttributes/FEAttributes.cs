/*
 * Holds the parameters of three SVG filter primitives, feConvolveMatrix, feMerge and
 * feComponentTransfer, plus feDisplacementMap, as serializable objects derived from
 * FilterPrimitiveAttributes. The property setters are where out-of-range input is corrected.
 * Order, bias, target and scale each replace an invalid value with a fixed or derived default
 * instead of throwing. The displacement-map holder also turns the channel letters R, G and B into
 * SvgFilterChannelSelector values.
 */
using System;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    /// <summary>
    /// Summary description for FEConvolveMatrixAttributes.
    /// </summary>
    [Serializable]
    public class FEConvolveMatrixAttributes : FilterPrimitiveAttributes
    {
        /// <summary>
        /// The kernel size in columns and rows; the setters replace any value of 0 or less with 3.
        /// </summary>
        private long _orderX;
        private long _orderY;
        private float[,] _kernelMatrix;
        private float _divisor;
        private float _bias;
        private long _targetX;
        private long _targetY;
        private uint _edgeMode;
        private long _kernelUnitLengthX;
        private long _kernelUnitLengthY;
        private bool _preserveAlpha;

        public long OrderX
        {
            get { return _orderX; }
            // Any value of 0 or less, such as 0 or -2, becomes 3.
            set { _orderX = value > 0 ? value : 3; }
        }

        public long OrderY
        {
            get { return _orderY; }
            set { _orderY = value > 0 ? value : 3; }
        }

        /// <summary>
        /// Not checked against OrderX and OrderY, so a matrix of a different size can be assigned.
        /// </summary>
        public float[,] KernelMatrix
        {
            get { return _kernelMatrix; }
            set { _kernelMatrix = value; }
        }

        public float Divisor
        {
            get { return _divisor; }
            set { _divisor = value; }
        }

        public float Bias
        {
            get { return _bias; }
            // Only values strictly between -256 and 256 are kept; for example 300 or -256 become
            // 0.
            set { _bias = value > -256 && value < 256 ? value : 0; }
        }

        public long TargetX
        {
            get { return _targetX; }
            // Checked against the current _orderX, so OrderX must be set first. An out-of-range
            // value falls back to the centre, OrderX / 2; with OrderX 3, a TargetX of 5 or -1
            // becomes 1.
            set { _targetX = value >= 0 && value < _orderX ? value : _orderX/2; }
        }

        public long TargetY
        {
            get { return _targetY; }
            set { _targetY = value >= 0 && value < _orderY ? value : _orderY/2; }
        }

        public uint EdgeMode
        {
            get { return _edgeMode; }
            set { _edgeMode = value; }
        }

        public long KernelUnitLengthX
        {
            get { return _kernelUnitLengthX; }
            set { _kernelUnitLengthX = value; }
        }

        public long KernelUnitLengthY
        {
            get { return _kernelUnitLengthY; }
            set { _kernelUnitLengthY = value; }
        }

        public bool PreserveAlpha
        {
            get { return _preserveAlpha; }
            set { _preserveAlpha = value; }
        }
        /// <summary>
        /// Sets the orders before the targets because the target setters validate against them;
        /// this gives a 3x3 kernel of zeros with its target at the centre (1, 1).
        /// </summary>
        public FEConvolveMatrixAttributes()
        {
            OrderX = 3;
            OrderY = 3;
            KernelMatrix = new float[OrderX, OrderY];
            Divisor = 1;
            Bias = 0;
            TargetX = OrderX / 2;
            TargetY = OrderY / 2;
            KernelUnitLengthX = 1;
            KernelUnitLengthY = 1;
            PreserveAlpha = false;
        }
    }

    /// <summary>
    /// Summary description for FEMergeAttributes.
    /// </summary>
    [Serializable]
    public class FEMergeAttributes : FilterPrimitiveAttributes
    {
        /// <summary>
        /// Has no parameters of its own beyond those of FilterPrimitiveAttributes.
        /// </summary>
        public FEMergeAttributes()
        {
        }
    }

    /// <summary>
    /// Summary description for FEComponentTransferAttributes.
    /// </summary>
    [Serializable]
    public class FEComponentTransferAttributes : FilterPrimitiveAttributes
    {
        /// <summary>
        /// Has no parameters of its own; it relies on FilterPrimitiveAttributes.
        /// </summary>
        public FEComponentTransferAttributes()
        {
        }
    }

    /// <summary>
    /// Summary description for FEDisplacementMapAttributes.
    /// </summary>
    [Serializable]
    public class FEDisplacementMapAttributes : FilterPrimitiveAttributes
    {
        private float _scale;
        private SvgFilterChannelSelector _xChannelSelector;
        private SvgFilterChannelSelector _yChannelSelector;
        private string _in2;

        /// <summary>
        /// Defaults are scale 0, both channel selectors on A, and an empty second input.
        /// </summary>
        public FEDisplacementMapAttributes()
        {
            Scale = 0;
            XChannelSelector = SvgFilterChannelSelector.A;
            YChannelSelector = SvgFilterChannelSelector.A;
            In2 = string.Empty;
        }

        public float Scale
        {
            get { return _scale; }
            set
            {
                // NaN and float.MinValue both become 0, so an unparsed or unset scale produces no
                // displacement.
                _scale = (float.IsNaN(value) || value == float.MinValue) ? 0 : value;
            }
        }

        public SvgFilterChannelSelector XChannelSelector
        {
            get { return _xChannelSelector; }
            set { _xChannelSelector = value; }
        }

        public SvgFilterChannelSelector YChannelSelector
        {
            get { return _yChannelSelector; }
            set { _yChannelSelector = value; }
        }

        public string In2
        {
            get { return _in2; }
            set { _in2 = value; }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "R", "G" and "B" map to their channel, while "r",
        /// "A", an empty string or null all give A.
        /// </summary>
        public SvgFilterChannelSelector GetChannelSelectorFromString(string str)
        {
            switch (str)
            {
                case "R":
                    return SvgFilterChannelSelector.R;
                case "G":
                    return SvgFilterChannelSelector.G;
                case "B":
                    return SvgFilterChannelSelector.B;
                default:
                    return SvgFilterChannelSelector.A;
            }
        }

        public void SetXChannelSelectorFromString(string str)
        {
            XChannelSelector = GetChannelSelectorFromString(str);
        }

        public void SetYChannelSelectorFromString(string str)
        {
            YChannelSelector = GetChannelSelectorFromString(str);
        }
    }
}
