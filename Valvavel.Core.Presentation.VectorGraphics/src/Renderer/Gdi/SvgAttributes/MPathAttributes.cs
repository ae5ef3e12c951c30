/*
 * Holds the href of an SVG mpath element, as an unresolved string, on top of CommonAttributes.
 */
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes.Interfaces;

namespace Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi.SvgAttributes
{
    public class MPathAttributes : CommonAttributes, ICoreAttribute
    {
        #region href

        private string href;

        public string Href
        {
            get { return href; }
            set { href = value; }
        }

        #endregion
    }
}
