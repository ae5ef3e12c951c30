/*
 * Exposes a view to scripts: document casts the wrapped object to IAbstractView, reads its
 * Document and returns it wrapped by ScriptableObject.CreateWrapper.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Views;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableAbstractView : ScriptableObject, IScriptableAbstractView
    {
        #region Constructors

        public ScriptableAbstractView(object baseObject)
            : base(baseObject)
        {
        }

        #endregion

        #region IScriptableAbstractView Members

        public IScriptableDocumentView document
        {
            get
            {
                object returnValue = ((IAbstractView)baseObject).Document;
                // A missing document comes back as null rather than being passed to CreateWrapper.
                if (returnValue == null)
                    return null;
                return (IScriptableDocumentView)ScriptableObject.CreateWrapper(returnValue);
            }
        }

        #endregion
    }
}
