/*
 * Script wrapper that passes its base object to ScriptableSvgElement and adds only
 * IScriptableSvgVKernElement.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgVKernElement : ScriptableSvgElement, IScriptableSvgVKernElement
    {
        #region Constructors

        public ScriptableSvgVKernElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
