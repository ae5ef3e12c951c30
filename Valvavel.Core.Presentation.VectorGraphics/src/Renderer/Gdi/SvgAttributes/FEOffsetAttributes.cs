/*
 * Holds the input name and the horizontal and vertical shift of an offset filter primitive. The
 * shift starts at 0, 0 and accepts any float, including negative values and NaN.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEOffsetAttributes

    [System.Serializable()]
    public class FEOffsetAttributes : FilterPrimitiveAttributes
    {
        private string _in1;
        private float _dx;
        private float _dy;

        public FEOffsetAttributes()
        {
            In1 = string.Empty;
            Dx = 0;
            Dy = 0;
        }

        public float Dx
        {
            get { return _dx; }
            set { _dx = value; }
        }
        public float Dy
        {
            get { return _dy; }
            set { _dy = value; }
        }
        public string In1
        {
            get { return _in1; }
            set { _in1 = value; }
        }
    }

    #endregion    
}
