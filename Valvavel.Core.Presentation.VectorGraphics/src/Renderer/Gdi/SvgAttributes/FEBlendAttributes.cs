/*
 * Carries the blend mode and the second input name of a blend filter primitive, on top of the
 * region and result settings inherited from FilterPrimitiveAttributes. The mode starts as Normal
 * and can be set from attribute text through SetModeFromString.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEBlendAttributes

    [System.Serializable()]
    public class FEBlendAttributes : FilterPrimitiveAttributes
    {
        private SvgFilterBlendMode _mode;
        private string _in2;

        public FEBlendAttributes()
        {
            Mode = SvgFilterBlendMode.Normal;
            // The second input starts as an empty string rather than null.
            In2 = string.Empty;
        }

        public SvgFilterBlendMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        public string In2
        {
            get { return _in2; }
            set { _in2 = value; }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Only the four lowercase names select their mode,
        /// and anything else falls back to Normal, including "Multiply", an empty string or null.
        /// </summary>
        public void SetModeFromString(string str)
        {
            switch (str)
            {
                case "multiply":
                    Mode = SvgFilterBlendMode.Multiply;
                    break;
                case "screen":
                    Mode = SvgFilterBlendMode.Screen;
                    break;
                case "darken":
                    Mode = SvgFilterBlendMode.Darken;
                    break;
                case "lighten":
                    Mode = SvgFilterBlendMode.Lighten;
                    break;
                default:
                    Mode = SvgFilterBlendMode.Normal;
                    break;
            }
        }
    }

    #endregion    
}
