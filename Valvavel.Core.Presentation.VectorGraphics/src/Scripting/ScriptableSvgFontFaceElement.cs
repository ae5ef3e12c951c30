/*
 * Script wrapper that passes its base object to ScriptableSvgElement and adds only
 * IScriptableSvgFontFaceElement.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgFontFaceElement : ScriptableSvgElement, IScriptableSvgFontFaceElement
    {
        #region Constructors

        public ScriptableSvgFontFaceElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
