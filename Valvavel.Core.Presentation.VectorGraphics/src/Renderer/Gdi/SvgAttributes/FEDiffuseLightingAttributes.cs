/*
 * Stores the settings of a diffuse lighting filter primitive: input name, light color, surface
 * scale, diffuse constant and kernel unit lengths. When a number is out of range, the setter puts
 * back the default of 1 instead of clamping to the nearest allowed value.
 */
using System.Drawing;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEDiffuseLightingAttributes

    [System.Serializable()]
    public class FEDiffuseLightingAttributes : FilterPrimitiveAttributes
    {
        private string _in1;
        private Color _lightingColor;
        private float _surfaceScale;
        private float _diffuseConstant;
        private float _kernelUnitLengthX;
        private float _kernelUnitLengthY;

        /// <summary>
        /// Defaults are white light with every number set to 1, all assigned through the checking
        /// setters.
        /// </summary>
        public FEDiffuseLightingAttributes()
        {
            In1 = "";
            LightingColor = Color.White;
            SurfaceScale = 1.0F;
            DiffuseConstant = 1.0F;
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
        /// A negative constant is replaced by 1, not by 0, while zero itself is kept. So -0.5
        /// stores 1 and 0 stores 0.
        /// </summary>
        public float DiffuseConstant
        {
            get { return _diffuseConstant; }
            set
            {
                _diffuseConstant = value;
                if (_diffuseConstant < 0.0f) _diffuseConstant = 1.0f;
            }
        }
        /// <summary>
        /// Zero or negative lengths become 1, so 0 or -2 stores 1 and 0.5 is kept. NaN fails the
        /// comparison and is stored unchanged.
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
