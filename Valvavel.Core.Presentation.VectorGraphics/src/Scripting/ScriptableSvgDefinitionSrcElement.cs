/*
 * Script wrapper that hands its base object to ScriptableSvgElement and adds only the
 * IScriptableSvgDefinitionSrcElement interface.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgDefinitionSrcElement : ScriptableSvgElement, IScriptableSvgDefinitionSrcElement
    {
        #region Constructors

        public ScriptableSvgDefinitionSrcElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
