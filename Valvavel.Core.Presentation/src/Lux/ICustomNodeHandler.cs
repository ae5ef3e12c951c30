/*
 * Plug-in contract for XML elements: a handler is notified when registered with or removed from a
 * deserializer, processes nodes, and reports the components it produced.
 */
using System.Collections.Generic;
using System.Xml;
using Valvavel.Core.Common.XmlMapper;
using System.ComponentModel;

namespace Valvavel.Core.Presentation.Lux
{
    public interface ICustomNodeHandler
    {
        void ProcessNode(IParsingContext parsingContext, XmlElement node);
        void OnRegistered(IDeserializer deserializer);
        void OnUnregistered(IDeserializer deserializer);
        IList<IComponent> DeserializedComponents();
    }
}
