/*
 * Script wrapper that hands its base object to ScriptableSvgElement and adds only the
 * IScriptableSvgFontFaceUriElement interface.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgFontFaceUriElement : ScriptableSvgElement, IScriptableSvgFontFaceUriElement
    {
        #region Constructors

        public ScriptableSvgFontFaceUriElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
