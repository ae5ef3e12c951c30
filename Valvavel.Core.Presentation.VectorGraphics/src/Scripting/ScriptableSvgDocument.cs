using System.Xml;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>The document as scripts see it.</summary>
    public class ScriptableSvgDocument : ScriptableDocumentView, IScriptableSvgDocument
    {
        public ScriptableSvgDocument(object baseObject)
            : base(baseObject)
        {
        }

        public IScriptableSvgElement rootElement
        {
            // The cast to IScriptableSvgElement fails if CreateWrapper returns any other wrapper
            // kind for the root.
            get { return (IScriptableSvgElement)CreateWrapper(((SvgDocument)baseObject).RootElement); }
        }

        public IScriptableSvgElement documentElement
        {
            get { return (IScriptableSvgElement)CreateWrapper(((SvgDocument)baseObject).DocumentElement); }
        }

        public IScriptableSvgElement getElementById(string elementId)
        {
            return (IScriptableSvgElement)CreateWrapper(((SvgDocument)baseObject).GetElementById(elementId));
        }

        public IScriptableObject createElementNS(string namespaceUri, string qualifiedName)
        {
            // The argument order flips here. Scripts pass the namespace first, while
            // XmlDocument.CreateElement takes the qualified name first.
            return CreateWrapper(((SvgDocument)baseObject).CreateElement(qualifiedName, namespaceUri));
        }

        public IScriptableObject createTextNode(string data)
        {
            return CreateWrapper(((SvgDocument)baseObject).CreateTextNode(data));
        }
    }
}
