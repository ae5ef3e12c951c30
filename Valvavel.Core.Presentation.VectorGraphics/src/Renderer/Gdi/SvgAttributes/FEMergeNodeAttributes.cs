/*
 * Names the single input of one merge node, starting as an empty string. It derives from
 * CommonAttributes rather than FilterPrimitiveAttributes, so it does not get the region and result
 * members added there.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEMergeNodeAttributes

    [System.Serializable()]
    public class FEMergeNodeAttributes : CommonAttributes
    {
        private string _in;

        public FEMergeNodeAttributes()
        {
            In = string.Empty;
        }

        public string In
        {
            get { return _in; }
            set { _in = value; }
        }
    }
    #endregion    
}
