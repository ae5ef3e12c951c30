using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Valvavel.Core.Common.XmlMapper;
using Xunit;

namespace Core.Tests.Model
{
    public class Product
    {
        public string Title { get; set; }
        public decimal Price { get; set; }
    }

    public class Shop
    {
        private readonly List<Product> _products = new List<Product>();
        public string Name { get; set; }
        public int Rank { get; set; }
        public Type ItemType { get; set; }
        public Image Logo { get; set; }
        public List<Product> Products { get { return _products; } }
        public string Note { get; set; }
    }

    public class Stall
    {
        public Stall(string owner) { Owner = owner; }
        public string Owner { get; private set; }
        public int Size { get; set; }
    }
}

namespace Core.Tests
{
    using Core.Tests.Model;

    public class XmlMapperTests
    {
        private const string Ns = "urn:core-tests:shop";

        private static XmlMapper NewMapper()
        {
            var mapper = new XmlMapper();
            mapper.AddNamespace(Ns, typeof(Shop));
            return mapper;
        }

        /// <summary>
        /// Every document is a Shop root in the mapped namespace with Name and ItemType set;
        /// callers may replace the default Rank attribute.
        /// </summary>
        private static XmlDocument Doc(string body, string attributes = "Rank='3'")
        {
            var doc = new XmlDocument();
            // ItemType='Product' is resolved inside the mapped namespace, so it reads back as
            // typeof(Product).
            doc.LoadXml("<Shop xmlns='" + Ns + "' Name='Corner' ItemType='Product' " + attributes + ">" + body + "</Shop>");
            return doc;
        }

        [Fact]
        public void XmlIsMappedToObjectsOfTheMappedNamespace()
        {
            var logo = new Bitmap(3, 2);
            logo.SetPixel(1, 1, Color.Red);
            // The logo travels as the converter's text form, and the read image must keep its size
            // and its red pixel.
            string logoText = (string)new ImageTypeConverter().ConvertTo(logo, typeof(string));
            var created = new List<object>();
            var mapper = NewMapper();
            // ObjectCreated fires for nested objects too, not only for the root.
            mapper.ObjectCreated += (s, e) => created.Add(e.ParsingContext.RelatedObject);

            var shop = (Shop)mapper.ProcessXmlDoc(Doc(
                "<Products><Product Title='Tea' Price='2.5' /><Product Title='Cake' Price='4' /></Products>",
                "Rank='3' Note='open daily' Logo='" + logoText + "'"));

            Assert.Equal("Corner", shop.Name);
            Assert.Equal(3, shop.Rank);
            Assert.Equal(typeof(Product), shop.ItemType);
            Assert.Equal(new[] { "Tea", "Cake" }, shop.Products.ConvertAll(p => p.Title));
            Assert.Equal(2.5m, shop.Products[0].Price);
            Assert.Equal("open daily", shop.Note);
            Assert.Equal(new Size(3, 2), shop.Logo.Size);
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)shop.Logo).GetPixel(1, 1).ToArgb());
            Assert.Contains(shop, created);
            Assert.Contains(shop.Products[1], created);

            // ReadNode maps a single element without the Shop around it.
            var product = (Product)NewMapper().ReadNode(Doc("<Product Title='Single' Price='1' />").DocumentElement.FirstChild);
            Assert.Equal("Single", product.Title);
        }

        [Fact]
        public void NodeFiltersSkipTheNodesTheyName()
        {
            const string products = "<Products><Product Title='Tea' /><Product Title='Cake' /></Products><Product Title='Pie' />";
            // The XPath filter skips only Cake. Filtering "Products" drops that element and all
            // its children, so only the direct Pie is left.
            var shop = (Shop)NewMapper().ProcessXmlDoc(Doc(products), new XPathNodeFilter("//*[@Title='Cake']"), null);
            Assert.Equal(new[] { "Tea", "Pie" }, shop.Products.ConvertAll(p => p.Title));
            shop = (Shop)NewMapper().ProcessXmlDoc(Doc(products), new DefaultNodeFilter("Products"), null);
            Assert.Equal(new[] { "Pie" }, shop.Products.ConvertAll(p => p.Title));
        }

        /// <summary>
        /// An unknown element, a value that cannot be converted and an attribute with no member
        /// must each raise their own mapper exception.
        /// </summary>
        [Theory]
        [InlineData("<Unknown />", "", typeof(NoDataMemberException))]
        [InlineData("", "Rank='many'", typeof(TypeConversionException))]
        [InlineData("", "Colour='red'", typeof(NoDataMemberException))]
        public void UnmappableXmlIsRefusedWithAMapperException(string body, string attributes, Type expected)
        {
            var mapper = NewMapper();
            // Without this setting an attribute with no matching member such as Colour would not
            // be an error.
            mapper.MustMapAllAttrs = true;
            var ex = Assert.ThrowsAny<XmlMapperException>(() => mapper.ProcessXmlDoc(Doc(body, attributes)));
            Assert.IsType(expected, ex);
        }

        [Fact]
        public void AConstructorElementAfterACommentIsUsedForCreation()
        {
            var doc = new XmlDocument();
            // Stall has no parameterless constructor, so the constructor element supplies owner;
            // the comment in front of it must be skipped.
            doc.LoadXml("<Stall xmlns='" + Ns + "' xmlns:m='" + XmlMapperBase.DeserializerNamespace + "' xmlns:s='urn:sys' Size='2'><!-- by hand -->"
                + "<m:constructor><m:Parameter Name='owner' Type='s:String' Value='Ann' /></m:constructor></Stall>");
            var mapper = NewMapper();
            // Parameter types written with the s prefix resolve through the namespace of string.
            mapper.AddNamespace("urn:sys", typeof(string));

            var stall = (Stall)mapper.ProcessXmlDoc(doc);

            Assert.Equal("Ann", stall.Owner);
            Assert.Equal(2, stall.Size);
        }

        [Fact]
        public void DocumentsAreValidatedAgainstTheAddedSchema()
        {
            const string xsd = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='" + Ns + "' elementFormDefault='qualified'>" +
                "<xs:element name='Shop'><xs:complexType><xs:attribute name='Name' type='xs:string' use='required' /><xs:attribute name='Rank' type='xs:int' /></xs:complexType></xs:element></xs:schema>";
            Func<string, object> read = xml =>
            {
                var mapper = NewMapper();
                // The schema requires Name and types Rank as int.
                mapper.AddValidationSchema(null, new MemoryStream(Encoding.UTF8.GetBytes(xsd)));
                IParsingContext context;
                return mapper.CreateObject(new MemoryStream(Encoding.UTF8.GetBytes(xml)), null, out context);
            };

            Assert.Equal(7, ((Shop)read("<Shop xmlns='" + Ns + "' Name='A' Rank='7' />")).Rank);
            // This document has no Name and a Rank that is not an int, so validation rejects it.
            Assert.Throws<SchemaValidationException>(() => read("<Shop xmlns='" + Ns + "' Rank='x' />"));
        }
    }
}
