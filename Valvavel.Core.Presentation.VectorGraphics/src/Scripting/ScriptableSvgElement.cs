using System.Xml;
using Microsoft.JScript;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Events;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;

namespace Valvavel.Core.Presentation.VectorGraphics.Scripting
{
    /// <summary>An SVG element as scripts see it: its attributes, its place in the tree and its listeners.</summary>
    public class ScriptableSvgElement : ScriptableObject, IScriptableSvgElement
    {
        public ScriptableSvgElement(object baseObject)
            : base(baseObject)
        {
        }

        /// <summary>
        /// baseObject must be an XmlElement. The listener methods also need it to implement
        /// IEventTarget.
        /// </summary>
        private XmlElement element
        {
            get { return (XmlElement)baseObject; }
        }

        public string id
        {
            // XmlElement.GetAttribute returns an empty string, not null, for a missing attribute.
            get { return element.GetAttribute("id"); }
            set { element.SetAttribute("id", value); }
        }

        public string localName
        {
            get { return element.LocalName; }
        }

        public string textContent
        {
            // Setting InnerText replaces all child nodes with one text node.
            get { return element.InnerText; }
            set { element.InnerText = value; }
        }

        public IScriptableObject parentNode
        {
            get { return CreateWrapper(element.ParentNode); }
        }

        public IScriptableDocumentView ownerDocument
        {
            get { return (IScriptableDocumentView)CreateWrapper(element.OwnerDocument); }
        }

        public string getAttribute(string name)
        {
            return element.GetAttribute(name);
        }

        public void setAttribute(string name, string value)
        {
            element.SetAttribute(name, value);
        }

        public void removeAttribute(string name)
        {
            element.RemoveAttribute(name);
        }

        public string getAttributeNS(string namespaceUri, string localName)
        {
            // XmlElement takes the local name before the namespace, the reverse of the script
            // order.
            return element.GetAttribute(localName, namespaceUri);
        }

        public void setAttributeNS(string namespaceUri, string qualifiedName, string value)
        {
            // Only the text after the first colon is kept: "xlink:href" gives "href", and "a:b:c"
            // gives "b:c". The namespace, not the prefix, identifies the attribute.
            string localName = qualifiedName.Contains(":") ? qualifiedName.Substring(qualifiedName.IndexOf(':') + 1) : qualifiedName;
            element.SetAttribute(localName, namespaceUri, value);
        }

        public IScriptableObject appendChild(IScriptableObject newChild)
        {
            // The argument must wrap an XmlNode. The node returned by AppendChild is wrapped again
            // for the script.
            return CreateWrapper(element.AppendChild((XmlNode)newChild.BaseObject));
        }

        public IScriptableObject removeChild(IScriptableObject oldChild)
        {
            return CreateWrapper(element.RemoveChild((XmlNode)oldChild.BaseObject));
        }

        /// <summary>A script function as listener: one monitor per function calls it with the event.</summary>
        public void addEventListener(string type, object listener, bool useCapture)
        {
            // Only script closures are registered. Any other listener object is ignored without
            // error.
            Closure closure = listener as Closure;
            if (closure != null)
            {
                ((IEventTarget)baseObject).AddEventListener(type, new EventListener(ClosureEventMonitor.CreateMonitor(closure).EventHandler), useCapture);
            }
        }

        public void removeEventListener(string type, object listener, bool useCapture)
        {
            Closure closure = listener as Closure;
            // Removal must reach the monitor made when the listener was added. A new delegate over
            // that monitor's EventHandler equals the first one, since delegates compare by target
            // and method.
            ClosureEventMonitor monitor = closure == null ? null : ClosureEventMonitor.Find(closure);
            if (monitor != null)
            {
                ((IEventTarget)baseObject).RemoveEventListener(type, new EventListener(monitor.EventHandler), useCapture);
            }
        }
    }
}
