/*
 * Compiles small inline schemas and checks how XsdParsing flattens a global element into paths: a
 * backslash joins child elements, a dot adds an attribute, and prefixes come from the shared
 * namespace map. Parse wraps compile, lookup and ParseElement with fresh lists, and Names sorts
 * paths so assertions ignore emission order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Infiniti.XmlHandling;
using Xunit;

namespace Infiniti.XmlHandling.Tests
{
    public class XsdParsingTests
    {
        /// <summary>
        /// Order has a repeating Line with a qualified id attribute and an optional Note; Ping is a
        /// lone string element that FindBestRootIndex should pass over.
        /// </summary>
        const string OrderXsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:o' elementFormDefault='qualified'>
  <xs:element name='Ping' type='xs:string'/>
  <xs:element name='Order'>
    <xs:complexType><xs:sequence>
      <xs:element name='Line' maxOccurs='unbounded'>
        <xs:complexType>
          <xs:sequence><xs:element name='Qty' type='xs:int'/></xs:sequence>
          <xs:attribute name='id' type='xs:string' form='qualified'/>
        </xs:complexType>
      </xs:element>
      <xs:element name='Note' type='xs:string' minOccurs='0'/>
    </xs:sequence></xs:complexType>
  </xs:element>
</xs:schema>";

        /// <summary>
        /// No target namespace, so every path here is unprefixed; each element covers one rule:
        /// extension, attribute group, choice, a recursive ref and a simple global element.
        /// </summary>
        const string RulesXsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:attributeGroup name='Audit'><xs:attribute name='by' type='xs:string'/></xs:attributeGroup>
  <xs:complexType name='Base'>
    <xs:sequence><xs:element name='X' type='xs:string'/></xs:sequence>
    <xs:attribute name='a' type='xs:int'/>
  </xs:complexType>
  <xs:element name='Derived'><xs:complexType><xs:complexContent><xs:extension base='Base'>
    <xs:sequence><xs:element name='Y' type='xs:string'/></xs:sequence>
    <xs:attribute name='b' type='xs:string'/>
  </xs:extension></xs:complexContent></xs:complexType></xs:element>
  <xs:element name='Audited'><xs:complexType><xs:attributeGroup ref='Audit'/></xs:complexType></xs:element>
  <xs:element name='Pick'><xs:complexType><xs:choice>
    <xs:element name='P' type='xs:string'/><xs:element name='Q' type='xs:string'/>
  </xs:choice></xs:complexType></xs:element>
  <xs:element name='Node'><xs:complexType><xs:sequence>
    <xs:element name='Value' type='xs:string'/><xs:element ref='Node' minOccurs='0'/><xs:element name='Tail' type='xs:string'/>
  </xs:sequence></xs:complexType></xs:element>
  <xs:element name='Count' type='xs:int'/>
</xs:schema>";

        const string PartyXsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:b'>
  <xs:complexType name='Priced'><xs:simpleContent><xs:extension base='xs:decimal'>
    <xs:attribute name='currency' type='xs:string'/>
  </xs:extension></xs:simpleContent></xs:complexType>
  <xs:complexType name='Party'>
    <xs:sequence><xs:element name='Name' type='xs:string'/></xs:sequence>
    <xs:attribute name='id' type='xs:int'/>
  </xs:complexType>
</xs:schema>";

        /// <summary>
        /// The import has no schemaLocation, so b:Priced and b:Party resolve only because Compile
        /// adds PartyXsd to the same set.
        /// </summary>
        const string ImportingXsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:b='urn:b' targetNamespace='urn:o'>
  <xs:import namespace='urn:b'/>
  <xs:element name='Price'><xs:complexType><xs:simpleContent><xs:extension base='b:Priced'>
    <xs:attribute name='tax' type='xs:decimal'/>
  </xs:extension></xs:simpleContent></xs:complexType></xs:element>
  <xs:element name='Buyer'><xs:complexType><xs:complexContent><xs:restriction base='b:Party'>
    <xs:sequence><xs:element name='Name' type='xs:string'/></xs:sequence>
  </xs:restriction></xs:complexContent></xs:complexType></xs:element>
</xs:schema>";

        /// <summary>
        /// Only urn:o has a prefix; local elements without elementFormDefault='qualified' have no
        /// namespace, so Buyer's Name stays unprefixed.
        /// </summary>
        static readonly Dictionary<string, string> Namespaces = new Dictionary<string, string> { { "urn:o", "o" } };

        /// <summary>
        /// Passing null as the namespace takes each schema's own targetNamespace.
        /// </summary>
        static XmlSchemaSet Compile(params string[] xsds)
        {
            var set = new XmlSchemaSet();
            foreach (var xsd in xsds)
                set.Add(null, XmlReader.Create(new StringReader(xsd)));
            set.Compile();
            return set;
        }

        static (List<XmlField> fields, List<string> multi, List<string> optional) Parse(string xsd, string ns, string name, string currentPath, bool isXmlDocumentGeneration = false, bool attributeNamespaces = false)
        {
            var set = Compile(xsd);
            var elm = (XmlSchemaElement)set.GlobalElements[new XmlQualifiedName(name, ns)];
            var fields = new List<XmlField>();
            var multi = new List<string>();
            var optional = new List<string>();
            XsdParsing.ParseElement(set, elm, ns, fields, multi, currentPath, Namespaces, optional, isXmlDocumentGeneration, attributeNamespaces);
            return (fields, multi, optional);
        }

        static string[] Names(List<XmlField> fields) => fields.Select(f => f.Name).OrderBy(n => n).ToArray();

        [Fact]
        public void ParseElementListsPathsWithRepeatedAndOptionalFields()
        {
            var (fields, multi, optional) = Parse(OrderXsd, "urn:o", "Order", "o:Order");

            // Line is listed as a field itself besides its attribute and its Qty child.
            Assert.Equal(new[] { @"o:Order\o:Line", @"o:Order\o:Line.id", @"o:Order\o:Line\o:Qty", @"o:Order\o:Note" }, Names(fields));
            Assert.Equal("Int", fields.Single(f => f.Name == @"o:Order\o:Line\o:Qty").Type);
            Assert.True(fields.Single(f => f.Name == @"o:Order\o:Line").IsRepeated);
            // Only the unbounded Line counts as multi-value; Note occurs at most once.
            Assert.Equal(new[] { @"o:Order\o:Line" }, multi);
            // Note alone has minOccurs 0; Line and Qty default to 1.
            Assert.Equal(new[] { @"o:Order\o:Note" }, optional);
        }

        [Fact]
        public void FindBestRootIndexPicksElementWithMostFields()
        {
            var set = Compile(OrderXsd);

            // Order flattens to four fields and Ping to one, so Order's index is expected.
            int index = XsdParsing.FindBestRootIndex(set, "urn:o", Namespaces);

            Assert.Equal("Order", set.GlobalElements.Values.Cast<XmlSchemaElement>().ElementAt(index).Name);
        }

        [Fact]
        public void DocumentGenerationAddsRepeatField()
        {
            var (fields, _, _) = Parse(OrderXsd, "urn:o", "Order", "o:Order", isXmlDocumentGeneration: true);

            // With document generation the repeat flag moves from Line to a separate Line_Repeat
            // field, and the non-repeating Note gets no such field.
            Assert.False(fields.Single(f => f.Name == @"o:Order\o:Line").IsRepeated);
            Assert.True(fields.Single(f => f.Name == @"o:Order\o:Line_Repeat").IsRepeated);
            Assert.DoesNotContain(fields, f => f.Name == @"o:Order\o:Note_Repeat");
        }

        [Fact]
        public void AttributeNamespacesPrefixesQualifiedAttribute()
        {
            var (fields, _, _) = Parse(OrderXsd, "urn:o", "Order", "o:Order", attributeNamespaces: true);

            // id is declared form='qualified', so with the flag its name gains the o prefix after
            // the dot; without it the path is o:Order\o:Line.id.
            Assert.Contains(fields, f => f.Name == @"o:Order\o:Line.o:id");
        }

        [Fact]
        public void ComplexContentExtensionBringsBaseFieldsAndAttributes()
        {
            var (fields, _, _) = Parse(RulesXsd, "", "Derived", "Derived");

            // The base type contributes X and a alongside the extension's own Y and b.
            Assert.Equal(new[] { @"Derived.a", @"Derived.b", @"Derived\X", @"Derived\Y" }, Names(fields));
        }

        [Fact]
        public void BaseTypeFromImportedNamespaceBringsItsAttributes()
        {
            var set = Compile(PartyXsd, ImportingXsd);
            var fields = new List<XmlField>();
            foreach (var name in new[] { "Price", "Buyer" })
                XsdParsing.ParseElement(set, (XmlSchemaElement)set.GlobalElements[new XmlQualifiedName(name, "urn:o")], "urn:o", fields, new List<string>(), "o:" + name, Namespaces, new List<string>(), false, false);

            // Price has simple content, so only attributes show: currency from Priced and its own
            // tax. Buyer's restriction lists its own Name and still carries id from Party; both
            // elements fill one list.
            Assert.Equal(new[] { @"o:Buyer.id", @"o:Buyer\Name", "o:Price.currency", "o:Price.tax" }, Names(fields));
        }

        [Fact]
        public void AttributeGroupReferenceAddsItsAttributes()
        {
            var (fields, _, _) = Parse(RulesXsd, "", "Audited", "Audited");

            // An element with only an attribute group reference yields just the group's attribute.
            Assert.Equal(new[] { "Audited.by" }, Names(fields));
        }

        [Fact]
        public void EveryChoiceElementIsOptional()
        {
            var (_, _, optional) = Parse(RulesXsd, "", "Pick", "Pick");

            // Both choice members are optional even though each has the default minOccurs of 1,
            // since only one of them may appear.
            Assert.Equal(new[] { @"Pick\P", @"Pick\Q" }, optional);
        }

        [Fact]
        public void RecursiveElementStopsAtCycle()
        {
            var (fields, _, _) = Parse(RulesXsd, "", "Node", "Node");

            // The ref back to Node is neither listed nor followed, yet Tail after it is still
            // listed, so parsing carries on past the cycle.
            Assert.Equal(new[] { @"Node\Tail", @"Node\Value" }, Names(fields));
        }

        [Fact]
        public void GlobalElementOfBuiltInTypeGivesOneFieldNamedBySchemaType()
        {
            // An empty currentPath leaves the element name alone as the field name.
            var (fields, _, _) = Parse(RulesXsd, "", "Count", "");

            var field = Assert.Single(fields);
            Assert.Equal("Count", field.Name);
            // Here the type keeps the schema's lowercase name, unlike the nested Qty field
            // expected as Int.
            Assert.Equal("int", field.Type);
        }
    }
}
