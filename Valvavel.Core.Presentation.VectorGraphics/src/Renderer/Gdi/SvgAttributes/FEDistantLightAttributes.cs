/*
 * Holds the azimuth and elevation of a distant light source. Both start at 0 and are stored
 * without any range check, so values above 360 or below 0 are kept as given.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEDistantLightAttributes

    [System.Serializable()]
    public class FEDistantLightAttributes : FilterPrimitiveAttributes
    {
        private float _azimuth;
        private float _elevation;

        public FEDistantLightAttributes()
        {
            Azimuth = 0;
            Elevation = 0;
        }

        public float Azimuth
        {
            get { return _azimuth; }
            set { _azimuth = value; }
        }
        public float Elevation
        {
            get { return _elevation; }
            set { _elevation = value; }
        }
    }

    #endregion    
}
