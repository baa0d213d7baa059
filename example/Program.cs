/*
 * Reads the schema named by the first argument, compiles it, maps namespace URIs to prefixes, asks
 * XsdParsing for the best global element's index, and flattens that element into field,
 * multi-value and optional lists printed one line per field. When more arguments follow, it loads
 * the template from the second, transforms the document read from the third and prints the result
 * that Transform hands back through its ref argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Cybevex.Model;

namespace Infiniti.XmlHandling.Example
{
    /// <summary>
    /// Lists the fields of a schema's best root element and, given a template and a document,
    /// prints the transformed document.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Without a schema path there is nothing to parse, so it prints usage and exits with
            // 1.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- SCHEMA.xsd [TEMPLATE.xslt INPUT.xml]");
                return 1;
            }

            XmlSchema xsd;
            using (XmlReader reader = XmlReader.Create(args[0]))
            {
                xsd = XmlSchema.Read(reader, null);
            }
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(xsd);
            // GlobalElements is only filled by Compile, so this must run before the root lookup
            // below.
            schemaSet.Compile();

            // The schema's own xmlns declarations give the prefixes; the default namespace has none.
            Dictionary<string, string> namespaces = new Dictionary<string, string>();
            foreach (XmlQualifiedName ns in xsd.Namespaces.ToArray())
            {
                // The default namespace declaration has an empty prefix and is skipped; if two
                // prefixes bind one URI, the later one wins.
                if (ns.Name.Length > 0)
                    namespaces[ns.Namespace] = ns.Name;
            }
            string targetNamespace = xsd.TargetNamespace;

            int rootIndex = XsdParsing.FindBestRootIndex(schemaSet, targetNamespace, namespaces);
            // The index only means something against GlobalElements.Values enumerated exactly as
            // here, which is also how the tests read it.
            XmlSchemaElement root = schemaSet.GlobalElements.Values.Cast<XmlSchemaElement>().ElementAt(rootIndex);
            string rootName = XsdParsing.GetNodeDisplayName(root.QualifiedName, namespaces);

            List<XmlField> fields = new List<XmlField>();
            List<string> multiValueFields = new List<string>();
            List<string> optionalFields = new List<string>();
            // The two true flags turn on document generation and prefixes on qualified attributes.
            XsdParsing.ParseElement(schemaSet, root, targetNamespace, fields, multiValueFields, rootName, namespaces, optionalFields, true, true);

            Console.WriteLine("Root: " + rootName);
            foreach (XmlField field in fields)
            {
                Console.WriteLine("{0}\t{1}\t{2}\trepeated={3}\toptional={4}", field.Name, field.Type, field.GetFieldType().Name, field.IsRepeated, optionalFields.Contains(field.Name));
            }
            Console.WriteLine("Multi-value fields: " + string.Join(", ", multiValueFields));

            if (args.Length > 1)
            {
                XDocument xmlDom = XDocument.Load(args[2]);
                IXmlTransform transform = new XmlTransform();
                using (Stream xsltStream = File.OpenRead(args[1]))
                {
                    transform.LoadTemplate(xsltStream);
                }
                transform.Transform(ref xmlDom);
                Console.WriteLine(xmlDom);
            }
            return 0;
        }
    }
}
