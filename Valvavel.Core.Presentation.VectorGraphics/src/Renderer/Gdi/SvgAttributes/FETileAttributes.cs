/*
 * Holds the single input name of a tile filter primitive, starting as an empty string, alongside
 * the region and result members inherited from FilterPrimitiveAttributes.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FETileAttributes

    [System.Serializable()]
    public class FETileAttributes : FilterPrimitiveAttributes
    {
        private string _in1;

        public FETileAttributes()
        {
            In1 = string.Empty;
        }

        public string In1
        {
            get { return _in1; }
            set { _in1 = value; }
        }
    }
    #endregion    
}
