/*
 * Script wrapper that passes its base object to ScriptableSvgElement and adds only
 * IScriptableSvgMetadataElement.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgMetadataElement : ScriptableSvgElement, IScriptableSvgMetadataElement
    {
        #region Constructors

        public ScriptableSvgMetadataElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
