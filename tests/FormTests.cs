/*
 * Checks two helpers. LocalizedUtil.LocalizedComponent sets a named property, either on the
 * control held in a named field or on the object itself. SystemFunction.OutputInfopathXML rewrites
 * an InfoPath XML file into a stream. The nested Form keeps web controls in private fields and
 * also has its own properties. This lets one test cover control properties, the object's own
 * properties when the field name is blank, and the silent no-op for unknown names.
 */
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI.WebControls;
using System.Xml;
using Xunit;

namespace Tiger.Common.Tests
{
    public class FormTests
    {
        /// <summary>
        /// The fields list and label are the names LocalizedComponent is given; the public List and
        /// Label properties only let the asserts read them.
        /// </summary>
        private class Form
        {
            private DropDownList list = new DropDownList();
            private Label label = new Label();
            public int Width { get; set; }
            public StringCollection Lines { get; } = new StringCollection();
            public DropDownList List { get { return list; } }
            public Label Label { get { return label; } }
        }

        [Fact]
        public void LocalizedComponentSetsFieldsAndOwnProperties()
        {
            Form f = new Form();
            f.List.Items.Add("old");
            // Item markup replaces the list's items rather than adding to them: "old" is gone,
            // leaving exactly two.
            LocalizedUtil.LocalizedComponent(f, "list", "Items", "<Item Text=\"One\" Value=\"1\"/><Item Text=\"Two\" Value=\"2\"/>");
            Assert.Equal(2, f.List.Items.Count);
            Assert.Equal("Two", f.List.Items[1].Text);
            Assert.Equal("2", f.List.Items[1].Value);

            // The text value is converted to the property's type, here "120px" to a pixel Unit.
            LocalizedUtil.LocalizedComponent(f, "label", "Width", "120px");
            Assert.Equal(Unit.Pixel(120), f.Label.Width);
            LocalizedUtil.LocalizedComponent(f, "label", "Text", "Hello");
            Assert.Equal("Hello", f.Label.Text);

            // A whitespace or empty field name targets Form's own properties. For Lines, the item
            // markup keeps only each Text, with or without a Value.
            LocalizedUtil.LocalizedComponent(f, " ", "Width", "42");
            Assert.Equal(42, f.Width);
            LocalizedUtil.LocalizedComponent(f, "", "Lines", "<Item Text=\"a\" Value=\"1\"/><Item Text=\"b\"/>");
            Assert.Equal(new[] { "a", "b" }, new ArrayList(f.Lines).ToArray());

            // An unknown field or property is ignored without an exception and changes nothing.
            LocalizedUtil.LocalizedComponent(f, "missing", "Text", "x");
            LocalizedUtil.LocalizedComponent(f, "label", "NoSuchProperty", "x");
            Assert.Equal("Hello", f.Label.Text);
        }

        /// <summary>
        /// Values are keyed by XPath using the my prefix from ns. A path with no matching node is
        /// skipped, and a node that gets no value keeps its text.
        /// </summary>
        [Fact]
        public void InfopathOutputSetsSolutionAndNodes()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\"?><?mso-infoPathSolution solutionVersion=\"0\" href=\"old\"?>"
                + "<my:form xmlns:my=\"urn:test\"><my:name>?</my:name><my:age>0</my:age></my:form>");
            Hashtable ns = new Hashtable();
            ns["my"] = "urn:test";
            Hashtable values = new Hashtable();
            values["/my:form/my:name"] = "Tom";
            values["/my:form/my:missing"] = "x";
            MemoryStream output = new MemoryStream();
            SystemFunction.OutputInfopathXML(file, "1.0.0.7", "http://forms/template.xsn", ns, values, output);

            XmlDocument doc = new XmlDocument();
            // The UTF-8 output can begin with a byte order mark, which LoadXml rejects, so the
            // mark is trimmed before parsing.
            doc.LoadXml(System.Text.Encoding.UTF8.GetString(output.ToArray()).TrimStart('\uFEFF'));
            // The solution processing instruction gets the given version and template link, plus a
            // productVersion that the input lacked.
            string pi = doc.SelectSingleNode("processing-instruction('mso-infoPathSolution')").Value;
            Assert.Contains("solutionVersion=\"1.0.0.7\"", pi);
            Assert.Contains("productVersion=\"11.0.6565\"", pi);
            Assert.Contains("href=\"http://forms/template.xsn\"", pi);
            Assert.Equal("Tom", doc.DocumentElement.FirstChild.InnerText);
            Assert.Equal("0", doc.DocumentElement.LastChild.InnerText);
            File.Delete(file);
        }
    }
}
