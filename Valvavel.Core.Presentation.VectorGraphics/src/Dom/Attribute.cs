using System.Xml;

namespace Valvavel.Core.Presentation.VectorGraphics.Dom
{
    public interface IAttribute
    {
        string Name { get; }
        string Value { get; set; }
        XmlElement OwnerElement { get; }
    }

    /// <summary>The attributes the SVG document makes.</summary>
    public class Attribute : XmlAttribute, IAttribute
    {
        /// <summary>
        /// IAttribute's Name, Value and OwnerElement are all met by the members XmlAttribute
        /// already has.
        /// </summary>
        public Attribute(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }
    }
}
