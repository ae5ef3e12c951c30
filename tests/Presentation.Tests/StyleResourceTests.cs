using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Valvavel.Core.Presentation.Lux;
using Xunit;

namespace Presentation.Tests
{
    public class StyleResourceTests
    {
        /// <summary>
        /// Both namespaces are needed. The root must be in the lux namespace, and the style and
        /// resource elements in the default one.
        /// </summary>
        private const string Ns = "xmlns:lux=\"http://www.tallatix.de/lux/2005\" xmlns=\"http://www.tallatix.de/lux/default\"";

        private static XmlDocument Doc(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void StyleAndResourceProviders_ParseTheirDocumentsAndGiveNamedEntries()
        {
            StyleProvider styles = new StyleProvider();
            // Setter values are strings converted to the property's type: "150" becomes the int
            // Width and "Red" becomes a Color.
            styles.ParseStyleDocument(Doc("<lux:Styles " + Ns + "><Style Name=\"Wide\"><Templates><Template TargetType=\"Button\"><PropertySetters>"
                + "<PropertySetter Name=\"Width\" Value=\"150\"/><PropertySetter Name=\"ForeColor\" Value=\"Red\"/></PropertySetters></Template></Templates></Style></lux:Styles>"));
            Button button = new Button();
            Assert.True(styles["Wide"].CanApply(button));
            // CanApply compares the template's TargetType with the control's type, so a Label is
            // refused.
            Assert.False(styles["Wide"].CanApply(new Label()));
            styles["Wide"].Apply(button);
            Assert.Equal(150, button.Width);
            Assert.Equal(Color.Red, button.ForeColor);

            ResourceProvider resources = new ResourceProvider();
            resources.ParseResourceDocument(Doc("<lux:Resources " + Ns + "><Resource Name=\"Accent\" Type=\"Color\" Value=\"Gold\"/>"
                + "<Resource Name=\"Size\" Type=\"Size\" Value=\"30, 40\"/></lux:Resources>"));
            // Each resource's Type attribute decides the conversion, e.g. "30, 40" as Size gives
            // width 30 and height 40.
            Assert.Equal(Color.Gold, resources["Accent"].Value);
            Assert.Equal(new Size(30, 40), resources["Size"].Value);

            ResourceProvider merged = new ResourceProvider();
            // Entries copied in by MergeProvider are looked up by the same names as in the source
            // provider.
            merged.MergeProvider(resources);
            Assert.Equal(Color.Gold, merged["Accent"].Value);
        }

        [Theory]
        [InlineData("<lux:Styles " + Ns + "><Style Name=\"A\"/><Style Name=\"A\"/></lux:Styles>", "A style named 'A' already exists")]
        [InlineData("<lux:Styles " + Ns + "><Style/></lux:Styles>", "The style has no name")]
        [InlineData("<Styles " + Ns + "/>", "is not a valid style definition document")]
        public void InvalidStyleDocuments_AreRefused(string xml, string message)
        {
            // Style documents are checked while parsing, so a broken document throws here and no
            // later lookup is needed.
            StyleException e = Assert.Throws<StyleException>(() => new StyleProvider().ParseStyleDocument(Doc(xml)));
            Assert.Contains(message, e.Message);
        }

        [Theory]
        [InlineData("<Resource Name=\"R\" Type=\"Int32\"/>", "The resource has no value")]
        [InlineData("<Resource Name=\"R\" Value=\"1\"/>", "The resource has no type")]
        [InlineData("<Label Name=\"R\"/>", "does not define a resource")]
        public void InvalidResources_AreRefusedWhenUsed(string resource, string message)
        {
            ResourceProvider resources = new ResourceProvider();
            // A bad resource still parses. Its error only shows when it is looked up.
            resources.ParseResourceDocument(Doc("<lux:Resources " + Ns + ">" + resource + "</lux:Resources>"));
            Exception e = Record.Exception(() => resources["R"]);
            // The ResourceException may arrive wrapped in other exceptions, so the inner-exception
            // chain is walked until it is found.
            while (e != null && !(e is ResourceException))
                e = e.InnerException;
            Assert.NotNull(e);
            Assert.Contains(message, e.Message);
        }
    }
}
