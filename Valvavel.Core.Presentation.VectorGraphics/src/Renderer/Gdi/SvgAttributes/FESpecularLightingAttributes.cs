/*
 * Holds the settings of a specular lighting filter primitive: input name, light color, surface
 * scale, specular constant and exponent, and kernel unit lengths. As in the diffuse version, an
 * out-of-range constant or kernel length is replaced by 1, while the exponent setter pins the
 * exponent to a fixed range.
 */
using System.Drawing;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FESpecularLightingAttributes

    [System.Serializable()]
    public class FESpecularLightingAttributes : FilterPrimitiveAttributes
    {
        private string _in1;
        private Color _lightingColor;
        private float _surfaceScale;
        private float _specularConstant;
        private float _specularExponent;
        private float _kernelUnitLengthX;
        private float _kernelUnitLengthY;

        /// <summary>
        /// Defaults are white light with every number set to 1. These values are assigned through
        /// the properties, and 1 passes every setter check unchanged.
        /// </summary>
        public FESpecularLightingAttributes()
        {
            In1 = "";
            LightingColor = Color.White;
            SurfaceScale = 1.0F;
            SpecularConstant = 1.0F;
            SpecularExponent = 1.0F;
            KernelUnitLengthX = 1.0F;
            KernelUnitLengthY = 1.0F;
        }

        public string In1
        {
            get { return _in1; }
            set { _in1 = value; }
        }
        public Color LightingColor
        {
            get { return _lightingColor; }
            set { _lightingColor = value; }
        }
        public float SurfaceScale
        {
            get { return _surfaceScale; }
            set { _surfaceScale = value; }
        }
        /// <summary>
        /// A negative constant becomes 1, while zero and positive values are kept.
        /// </summary>
        public float SpecularConstant
        {
            get { return _specularConstant; }
            set
            {
                _specularConstant = value;
                if (_specularConstant < 0.0f) _specularConstant = 1.0f;
            }
        }
        /// <summary>
        /// Values below 1 become 0 and values above 128 become 128, so 0.5 stores 0, 200 stores 128
        /// and 20 is kept. NaN fails both comparisons and is stored as NaN.
        /// </summary>
        public float SpecularExponent
        {
            get { return _specularExponent; }
            set
            {
                _specularExponent = value;
                _specularExponent = _specularExponent < 1.0f ? 0.0f : _specularExponent;
                _specularExponent = _specularExponent > 128.0f ? 128.0f : _specularExponent;
            }
        }
        /// <summary>
        /// Zero or negative lengths become 1, so -1 stores 1 and 0.25 is kept.
        /// </summary>
        public float KernelUnitLengthX
        {
            get { return _kernelUnitLengthX; }
            set
            {
                _kernelUnitLengthX = value;
                if (_kernelUnitLengthX <= 0.0f) _kernelUnitLengthX = 1.0f;
            }
        }
        /// <summary>
        /// Same rule as the X length.
        /// </summary>
        public float KernelUnitLengthY
        {
            get { return _kernelUnitLengthY; }
            set
            {
                _kernelUnitLengthY = value;
                if (_kernelUnitLengthY <= 0.0f) _kernelUnitLengthY = 1.0f;
            }
        }
    }
    #endregion    
}
