/*
 * Holds the X, Y and Z position of a point light source. All three start at 0 and are stored
 * without checks.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEPointLightAttributes

    [System.Serializable()]
    public class FEPointLightAttributes : FilterPrimitiveAttributes
    {
        private float _x;
        private float _y;
        private float _z;

        public FEPointLightAttributes()
        {
            X = 0;
            Y = 0;
            Z = 0;
        }

        /// <summary>
        /// This X, and Y below, hide the X and Y inherited from FilterPrimitiveAttributes. Code
        /// that holds the object as FilterPrimitiveAttributes reads the base members instead of
        /// these.
        /// </summary>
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
    }
    #endregion    
}
