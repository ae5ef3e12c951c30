/*
 * Holds the position, target point, specular exponent and cone angle of a spot light source. It
 * derives from CommonAttributes, and none of its setters check or clamp values.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FESpotLightAttributes

    [System.Serializable()]
    public class FESpotLightAttributes : CommonAttributes
    {
        private float _x;
        private float _y;
        private float _z;
        private float _pointsAtX;
        private float _pointsAtY;
        private float _pointsAtZ;
        private float _specularExponent;
        private float _limitingConeAngle;

        /// <summary>
        /// Position and target both start at the origin and the exponent starts at 1. The cone
        /// angle starts at float.MinValue rather than 0, so a cone angle that was never assigned
        /// reads as float.MinValue.
        /// </summary>
        public FESpotLightAttributes()
        {
            X = 0;
            Y = 0;
            Z = 0;
            PointsAtX = 0;
            PointsAtY = 0;
            PointsAtZ = 0;
            SpecularExponent = 1;
            LimitingConeAngle = float.MinValue;
        }

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }
        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }
        public float Z
        {
            get { return _z; }
            set { _z = value; }
        }
        public float PointsAtX
        {
            get { return _pointsAtX; }
            set { _pointsAtX = value; }
        }
        public float PointsAtY
        {
            get { return _pointsAtY; }
            set { _pointsAtY = value; }
        }
        public float PointsAtZ
        {
            get { return _pointsAtZ; }
            set { _pointsAtZ = value; }
        }
        /// <summary>
        /// Stored as given, unlike the exponent in FESpecularLightingAttributes, whose setter pins
        /// it to a range.
        /// </summary>
        public float SpecularExponent
        {
            get { return _specularExponent; }
            set { _specularExponent = value; }
        }
        public float LimitingConeAngle
        {
            get { return _limitingConeAngle; }
            set { _limitingConeAngle = value; }
        }
    }
    #endregion    
}
