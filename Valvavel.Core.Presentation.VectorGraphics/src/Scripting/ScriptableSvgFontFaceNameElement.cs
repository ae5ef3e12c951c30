/*
 * Script wrapper that hands its base object to ScriptableSvgElement and adds only the
 * IScriptableSvgFontFaceNameElement interface.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgFontFaceNameElement : ScriptableSvgElement, IScriptableSvgFontFaceNameElement
    {
        #region Constructors

        public ScriptableSvgFontFaceNameElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
