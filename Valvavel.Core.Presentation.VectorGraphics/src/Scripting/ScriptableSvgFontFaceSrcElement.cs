/*
 * Script wrapper that hands its base object to ScriptableSvgElement and adds only the
 * IScriptableSvgFontFaceSrcElement interface.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgFontFaceSrcElement : ScriptableSvgElement, IScriptableSvgFontFaceSrcElement
    {
        #region Constructors

        public ScriptableSvgFontFaceSrcElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
