/*
 * Exposes a document view to scripts: defaultView casts the wrapped object to IDocumentView, reads
 * its DefaultView and returns it wrapped by ScriptableObject.CreateWrapper.
 */
using Valvavel.Core.Presentation.VectorGraphics.Dom.Views;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    public class ScriptableDocumentView : ScriptableObject, IScriptableDocumentView
    {
        #region Constructors

        public ScriptableDocumentView(object baseObject)
            : base(baseObject)
        {
        }

        #endregion

        #region IScriptableDocumentView Members

        public IScriptableAbstractView defaultView
        {
            get
            {
                object returnValue = ((IDocumentView)baseObject).DefaultView;
                // A missing default view comes back as null rather than being passed to
                // CreateWrapper.
                if (returnValue == null)
                    return null;
                return (IScriptableAbstractView)ScriptableObject.CreateWrapper(returnValue);
            }
        }

        #endregion
    }
}
