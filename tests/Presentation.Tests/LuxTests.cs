using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Valvavel.Core.Common.XmlMapper;
using Valvavel.Core.Presentation.Lux;
using Valvavel.Core.Presentation.MosaicoWrapper;
using Valvavel.Core.Presentation.UniversalDataBinding;
using Xunit;

namespace Presentation.Tests
{
    /// <summary>The root object of a Lux screen: its methods handle the screen's events.</summary>
    public class LuxTestForm : Form, IComponentConnector
    {
        public readonly Dictionary<string, object> Members = new Dictionary<string, object>();
        public int OkClicks;

        /// <summary>
        /// Every created object is recorded under its ID. This makes components that are not in
        /// Controls, such as dataBinding and help, reachable.
        /// </summary>
        public void Connect(string objectName, object createdComponent) { Members[objectName] = createdComponent; }
        private void OnFormLoad(object sender, EventArgs e) { }
        /// <summary>
        /// Handlers may be private; the screen binds events to the root object's methods by name.
        /// </summary>
        private void OnOk(object sender, EventArgs e) { OkClicks++; }
    }

    public class LuxTests
    {
        /// <summary>
        /// The default namespace resolves control types, and the lux prefix marks Lux attributes
        /// and tags.
        /// </summary>
        private const string Ns = "xmlns=\"http://www.tallatix.de/lux/default\" xmlns:lux=\"http://www.tallatix.de/lux/2005\"";

        [Fact]
        public void LoadFromFile_BuildsTheScreenWithLinksIncludeTagsStylesEventsAndProvidedProperties()
        {
            LuxTestForm form = new LuxTestForm();
            // LoadFromFile fills the instance it is given and returns that same instance.
            Assert.Same(form, LuxDeserializerWrapper.LoadFromFile(form, "presentation/main.lux"));

            Assert.Equal("Presentation example", form.Text);                  // {lux:Resource} from the linked resources
            Assert.Equal("Name:", form.Controls["nameLabel"].Text);           // {lux:File}
            TextBox nameBox = Assert.IsType<TextBox>(form.Controls["nameBox"]); // include instruction
            Button ok = (Button)form.Controls["okButton"];
            Assert.Equal(Color.Gold, ok.BackColor);                           // linked style, both templates
            Assert.Equal(120, ok.Width);
            Assert.Same(ok, form.AcceptButton);                               // {lux:Ref}
            form.Show();
            ok.PerformClick();
            Assert.Equal(1, form.OkClicks);                                   // event bound to the root's handler
            form.Close();
            DataBindingComponent binding = Assert.IsType<DataBindingComponent>(form.Members["dataBinding"]);
            Assert.Equal("Text=Customer.Name", binding.GetLuxDataBinding(nameBox)); // ProvideProperty
            Assert.Equal("Closes the window", ((HelpProvider)form.Members["help"]).GetHelpString(ok));
        }

        [Fact]
        public void XamlParserAndLoadFromVfs_BuildFormsWithoutOuterInstance()
        {
            Form form = (Form)new XamlParser().GetObjectFromXmlString(
                "<Form " + Ns + " Text=\"Plain\"><Controls><Button lux:ID=\"b\" Name=\"b\" Text=\"Go\"/></Controls></Form>");
            Assert.Equal("Plain", form.Text);
            Assert.Equal("Go", form.Controls["b"].Text);

            // With a null outer instance, the root element itself creates the form. The "file:"
            // prefix selects the file system path.
            Form vfsForm = (Form)LuxDeserializerWrapper.LoadFromVFS(null, "file:presentation/plain.lux");
            Assert.Equal("From the file system", vfsForm.Text);
        }

        /// <summary>
        /// The rows cover a duplicate lux:ID, a missing resource and an unresolved Ref. They also
        /// cover an unknown ProvideProperty target, a ProvideProperty outside an extender, and an
        /// include placed before the root.
        /// </summary>
        [Theory]
        [InlineData("<Form " + Ns + "><Controls><Button lux:ID=\"x\"/><Button lux:ID=\"x\"/></Controls></Form>", typeof(LuxDeserializerException), "is already used by another element")]
        [InlineData("<Form " + Ns + " Text=\"{lux:Resource Missing}\"/>", typeof(ResourceException), "There is no resource named 'Missing'")]
        [InlineData("<Form " + Ns + " Text=\"{lux:Ref nobody}\"/>", typeof(TagHandlerException), "There is no object with the ID 'nobody'")]
        [InlineData("<Form " + Ns + "><lux:Components><HelpProvider><lux:ProvideProperty TargetControl=\"none\" Name=\"HelpString\" Value=\"v\"/></HelpProvider></lux:Components></Form>", typeof(ComponentHandlerException), "no object with the ID 'none'")]
        [InlineData("<Form " + Ns + "><Controls><Label><lux:ProvideProperty TargetControl=\"x\" Name=\"ToolTip\" Value=\"v\"/></Label></Controls></Form>", typeof(ComponentHandlerException), "must be placed inside an extender provider")]
        [InlineData("<?include file:presentation/namebox.xml?><Form " + Ns + "/>", typeof(LuxDeserializerException), "is not allowed outside the root element")]
        public void InvalidScreens_AreRefusedWithTheirMessage(string lux, Type exceptionType, string message)
        {
            Exception e = Record.Exception(() => new XamlParser().GetObjectFromXmlString(lux));
            // The expected exception may be wrapped, so the loop walks inner exceptions until the
            // type matches. If nothing matches, e ends up null and NotNull fails.
            while (e != null && !exceptionType.IsInstanceOfType(e))
                e = e.InnerException;
            Assert.NotNull(e);
            Assert.Contains(message, e.Message);
        }
    }
}
