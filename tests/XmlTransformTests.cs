/*
 * Exercises XmlTransform through IXmlTransform: a loaded template's output replaces the caller's
 * document reference, and calling Transform with no template throws.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Cybevex.Model;
using Infiniti.XmlHandling;
using Xunit;

namespace Infiniti.XmlHandling.Tests
{
    public class XmlTransformTests
    {
        /// <summary>
        /// Matches the Order root and emits one Total holding the sum of every Line's qty
        /// attribute.
        /// </summary>
        const string Xslt = @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>
  <xsl:template match='/Order'><Total><xsl:value-of select='sum(Line/@qty)'/></Total></xsl:template>
</xsl:stylesheet>";

        [Fact]
        public void TransformReplacesCallersDocumentWithResult()
        {
            IXmlTransform transform = new XmlTransform();
            transform.LoadTemplate(new MemoryStream(Encoding.UTF8.GetBytes(Xslt)));
            var input = XDocument.Parse("<Order><Line qty='2'/><Line qty='3'/></Order>");
            // A second reference shows that only doc is repointed: 2 + 3 gives Total 5 while input
            // still holds Order.
            var doc = input;

            transform.Transform(ref doc);

            Assert.Equal("<Total>5</Total>", doc.ToString());
            Assert.Equal("Order", input.Root.Name.LocalName);
        }

        [Fact]
        public void TransformBeforeLoadTemplateThrows()
        {
            IXmlTransform transform = new XmlTransform();
            var doc = new XDocument(new XElement("Order"));

            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // test.
            var ex = Assert.Throws<Exception>(() => transform.Transform(ref doc));
            Assert.Equal("Template not loaded", ex.Message);
        }
    }
}
