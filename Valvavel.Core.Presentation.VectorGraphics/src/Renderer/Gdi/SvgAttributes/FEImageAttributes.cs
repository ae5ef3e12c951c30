/*
 * Holds how an image filter primitive fits its image into its region: the alignment from
 * SvgPreserveAspectRatioType and the choice between meet and slice. The defaults are XMidYMid with
 * Meet, and both settings are stored as given.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    #region FEImageAttributes

    [System.Serializable()]
    public class FEImageAttributes : FilterPrimitiveAttributes
    {
        private SvgPreserveAspectRatioType _preserveAspectRatio;
        private SvgMeetOrSlice _meetOrSlice;

        public FEImageAttributes()
        {
            PreserveAspectRatio = SvgPreserveAspectRatioType.XMidYMid;
            MeetOrSlice = SvgMeetOrSlice.Meet;
        }

        public SvgPreserveAspectRatioType PreserveAspectRatio
        {
            get { return _preserveAspectRatio; }
            set { _preserveAspectRatio = value; }
        }
        public SvgMeetOrSlice MeetOrSlice
        {
            get { return _meetOrSlice; }
            set { _meetOrSlice = value; }
        }
    }

    #endregion    
}
