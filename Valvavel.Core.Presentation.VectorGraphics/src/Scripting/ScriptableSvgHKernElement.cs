/*
 * Script wrapper that passes its base object to ScriptableSvgElement and adds only
 * IScriptableSvgHKernElement.
 */
namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableSvgHKernElement : ScriptableSvgElement, IScriptableSvgHKernElement
    {
        #region Constructors

        public ScriptableSvgHKernElement(object baseObject)
            : base(baseObject)
        {
        }

        #endregion
    }
}
