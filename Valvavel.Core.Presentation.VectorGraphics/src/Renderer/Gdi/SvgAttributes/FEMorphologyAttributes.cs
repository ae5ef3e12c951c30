/*
 * Holds the settings of a morphology filter primitive: erode or dilate, its input name, and a
 * radius for each axis plus a single radius. All three radii start at 0, and any negative radius
 * written later is raised to 0.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEMorphologyAttributes

    [System.Serializable()]
    public class FEMorphologyAttributes : FilterPrimitiveAttributes
    {
        private SvgMorphologyOperator _operator;
        private float _radiusX;
        private float _radiusY;
        private float _radius;
        private string _in1;

        public FEMorphologyAttributes()
        {
            Operator = SvgMorphologyOperator.Erode;
            RadiusX = 0;
            RadiusY = 0;
            Radius = 0;
            In1 = string.Empty;
        }

        public SvgMorphologyOperator Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }
        public string In1
        {
            get { return _in1; }
            set { _in1 = value; }
        }

        /// <summary>
        /// Negative values become 0, so -1 stores 0 and 2 is kept. NaN fails the test and is stored
        /// as NaN.
        /// </summary>
        public float RadiusX
        {
            get { return _radiusX; }
            set
            {
                _radiusX = value;
                if (_radiusX < 0) _radiusX = 0;
            }
        }
        public float RadiusY
        {
            get { return _radiusY; }
            set
            {
                _radiusY = value;
                if (_radiusY < 0) _radiusY = 0;
            }
        }
        /// <summary>
        /// Same floor at 0 as the per-axis radii. The three radii are stored independently, and
        /// setting one does not change another.
        /// </summary>
        public float Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                if (_radius < 0) _radius = 0;
            }
        }

        /// <summary>
        /// Only the exact text "dilate" selects Dilate. Every other string gives Erode, including
        /// null and "Dilate".
        /// </summary>
        public void SetOperatorFromString(string str)
        {
            Operator = str == "dilate" ? SvgMorphologyOperator.Dilate : SvgMorphologyOperator.Erode;
        }
    }

    #endregion    
}
