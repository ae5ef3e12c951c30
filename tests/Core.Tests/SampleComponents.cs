/*
 * Sample components for the other tests. It holds a greeter interface and one implementation, a
 * second greeter that wraps the first one it gets through its constructor, and an extension type
 * whose class resolver maps an XML element named Extension to it.
 */
using System;
using System.Xml;
using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Components.Fragments;

namespace Core.Tests
{
    public interface IGreeter { string Greet(string name); }

    public class Greeter : IGreeter
    {
        public string Greet(string name) { return "Hello, " + name + "!"; }
    }

    public interface IPoliteGreeter { string Greet(string name); }

    /// <summary>Lives in a fragment that depends on the greeter fragment.</summary>
    public class PoliteGreeter : IPoliteGreeter
    {
        private readonly IGreeter _greeter;
        public PoliteGreeter(IGreeter greeter) { _greeter = greeter; }
        /// <summary>
        /// Puts a prefix before the wrapped greeter's text, so "Ann" gives "Dear guest. Hello,
        /// Ann!".
        /// </summary>
        public string Greet(string name) { return "Dear guest. " + _greeter.Greet(name); }
    }

    /// <summary>The extension the "urn:core-tests:greetings" namespace maps to.</summary>
    public class GreetingExtension : DefaultExtension
    {
        public string Text { get; set; }
    }

    /// <summary>The handler that greetings.extns names for the extension namespace.</summary>
    public class GreetingExtensionResolver : IClassResolver
    {
        public Type ResolveType(IParsingContext parentContext, XmlNode instanceNode)
        {
            // Only the local name is compared, so an element named Extension resolves in any
            // namespace; every other element gives null.
            return instanceNode.LocalName == "Extension" ? typeof(GreetingExtension) : null;
        }

        /// <summary>
        /// There is no mapping from type back to XML; both out values are null.
        /// </summary>
        public void MapType(Type type, out string xmlNamespace, out string xmlName)
        {
            xmlNamespace = null;
            xmlName = null;
        }
    }
}
