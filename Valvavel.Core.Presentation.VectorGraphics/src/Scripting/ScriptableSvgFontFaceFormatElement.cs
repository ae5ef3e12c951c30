/*
 * Script wrapper that hands its base object to ScriptableSvgElement and adds only the
 * IScriptableSvgFontFaceFormatElement interface.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgFontFaceFormatElement : ScriptableSvgElement, IScriptableSvgFontFaceFormatElement
    {
        #region Constructors

        public ScriptableSvgFontFaceFormatElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
