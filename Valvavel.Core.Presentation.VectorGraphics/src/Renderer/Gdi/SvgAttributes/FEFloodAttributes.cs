/*
 * Holds the color and opacity of a flood filter primitive and combines them into one GDI+ color
 * through ArgbColor. Every write clamps the opacity to 0–1. The color type is stored next to them
 * as given.
 */
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEFloodAttributes

    [System.Serializable()]
    public class FEFloodAttributes : FilterPrimitiveAttributes
    {
        private Color _floodColor;
        private float _floodOpacity;
        private SvgColorType _colorType;

        public FEFloodAttributes()
        {
            FloodColor = Color.Black;
            FloodOpacity = 1.0f;
        }

        #region Properties

        /// <summary>
        /// Values below 0 become 0 and values above 1 become 1, so 1.4 stores 1 and 0.3 is kept.
        /// </summary>
        public float FloodOpacity
        {
            get { return _floodOpacity; }
            set
            {
                _floodOpacity = value;
                if (_floodOpacity < 0)
                {
                    _floodOpacity = 0;
                }
                else if (_floodOpacity > 1.0F)
                {
                    _floodOpacity = 1.0F;
                }
            }
        }
        public Color FloodColor
        {
            get { return _floodColor; }
            set { _floodColor = value; }
        }
        public SvgColorType ColorType
        {
            get { return _colorType; }
            set { _colorType = value; }
        }

        #endregion

        /// <summary>
        /// Scales opacity to a 0–255 alpha and truncates, so 0.5 gives 127, not 128. The clamp
        /// keeps alpha within the 0–255 range that Color.FromArgb accepts. The red, green and blue
        /// parts come from FloodColor, whose own alpha is replaced.
        /// </summary>
        public Color ArgbColor
        {
            get
            {
                int iAlpha = (int)(FloodOpacity * 255);
                iAlpha = iAlpha > 255 ? 255 : iAlpha < 0 ? 0 : iAlpha;
                return Color.FromArgb(iAlpha, FloodColor);
            }
        }
    }

    #endregion    
}
