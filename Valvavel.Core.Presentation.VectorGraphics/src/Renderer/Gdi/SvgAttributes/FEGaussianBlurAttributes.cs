/*
 * Holds the horizontal and vertical standard deviations of a Gaussian blur, both starting at 0.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEGaussianBlurAttributes

    [System.Serializable()]
    public class FEGaussianBlurAttributes : FilterPrimitiveAttributes
    {
        private float _stdDeviationX;
        private float _stdDeviationY;

        public FEGaussianBlurAttributes()
        {
            StdDeviationX = 0;
            StdDeviationY = 0;
        }

        /// <summary>
        /// Negative or NaN values become 0, so -3 stores 0 and 2.5 is kept. Positive infinity
        /// passes through.
        /// </summary>
        public float StdDeviationX
        {
            get { return _stdDeviationX; }
            set
            {
                _stdDeviationX = value;
                if (_stdDeviationX < 0 || float.IsNaN(_stdDeviationX)) _stdDeviationX = 0;
            }
        }
        /// <summary>
        /// Same rule as StdDeviationX, applied to the vertical deviation.
        /// </summary>
        public float StdDeviationY
        {
            get { return _stdDeviationY; }
            set
            {
                _stdDeviationY = value;
                if (_stdDeviationY < 0 || float.IsNaN(_stdDeviationY)) _stdDeviationY = 0;
            }
        }
    }

    #endregion    
}
