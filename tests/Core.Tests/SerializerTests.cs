using System;
using System.Xml;
using Core.Tests.Model;
using Valvavel.Core.Common.Serializer;
using Valvavel.Core.Common.XmlMapper;
using Xunit;

namespace Core.Tests
{
    public class SerializerTests
    {
        private const string Ns = "urn:core-tests:shop";
        /// <summary>Maps the model types to elements of the shop namespace.</summary>
        private class ShopResolver : IClassResolver
        {
            /// <summary>
            /// Only MapType is exercised here, since this resolver is used only for writing.
            /// </summary>
            public Type ResolveType(IParsingContext parentContext, XmlNode instanceNode) { return null; }

            public void MapType(Type type, out string xmlNamespace, out string xmlName)
            {
                // Only model types get an element name; every other type gets null for both name
                // and namespace.
                bool model = type.Namespace == typeof(Shop).Namespace;
                xmlNamespace = model ? Ns : null;
                xmlName = model ? type.Name : null;
            }
        }

        [Fact]
        public void ObjectsWrittenToXmlAreReadBackByTheMapper()
        {
            // The "<" in Note checks that text needing escaping comes back unchanged.
            var shop = new Shop { Name = "Corner", Rank = 4, Note = "x < y" };
            shop.Products.Add(new Product { Title = "Tea", Price = 2.5m });
            shop.Products.Add(new Product { Title = "Cake", Price = 4m });

            var serializer = new XmlSerializer();
            serializer.AddClassResolver(new ShopResolver());
            XmlDocument doc = serializer.SerializeObject(shop);
            Assert.Equal("urn:core-tests:shop", doc.DocumentElement.NamespaceURI);

            var mapper = new XmlMapper();
            // The mapper finds the model types through the namespace mapped to Shop.
            mapper.AddNamespace(Ns, typeof(Shop));
            var read = (Shop)mapper.ProcessXmlDoc(doc);
            Assert.Equal("Corner", read.Name);
            Assert.Equal(4, read.Rank);
            Assert.Equal("x < y", read.Note);
            Assert.Equal(new[] { "Tea", "Cake" }, read.Products.ConvertAll(p => p.Title));
            Assert.Equal(4m, read.Products[1].Price);
        }

        [Fact]
        public void AValueWithoutAnXmlNameIsRefused()
        {
            // Without a resolver Shop has no XML name, so serializing is refused.
            Assert.Throws<XmlSerializerException>(() => new XmlSerializer().SerializeObject(new Shop()));
        }
    }
}
