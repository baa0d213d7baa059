/*
 * Walks a compiled XmlSchemaSet and lists the element and attribute paths it allows, each as an
 * XmlField carrying its type name. ParseElement seeds a set keyed by field name and recurses
 * through ParseElementInternal, ParseType and ParseParticle, which join element names with a
 * backslash and attributes with a dot while filling the caller's lists of repeating and optional
 * paths. The namespaces map from URI to prefix decides how each name is shown. FindBestRootIndex
 * runs the same walk from each global element to find the one yielding the most fields.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Infiniti.XmlHandling
{
    public class XsdParsing
    {
        private static void ParseType(XmlSchemaSet schema, XmlSchemaType schemaType, string targetNamespace, HashSet<XmlField> availableFields, List<string> multiValueFields, string currentPath, Dictionary<string, string> namespaces, List<string> optionalFields, bool isXmlDocumentGeneration, bool attributeNamespaces)
        {
            // A simple type or a null from a failed GlobalTypes lookup adds nothing. For a complex
            // type, child elements come from the compiled content particle and attributes from the
            // type's own list; names already in the set are dropped.
            if (schemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = (XmlSchemaComplexType)schemaType;
                ParseParticle(schema, complexType.ContentTypeParticle, targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                AddAttributesToPath(schema, availableFields, currentPath, complexType.Attributes, namespaces, attributeNamespaces);

                // ContentModel is set when the type derives through simpleContent or
                // complexContent; each of the four branches walks the base type at the same path,
                // so its fields join this element's, then adds attributes declared on the
                // derivation itself.
                if (complexType.ContentModel != null)
                {
                    if (complexType.ContentModel.Content is XmlSchemaSimpleContentExtension)
                    {
                        if (!((XmlSchemaSimpleContentExtension)complexType.ContentModel.Content).BaseTypeName.IsEmpty)
                        {
                            // The base name keeps its own namespace. If no global type matches,
                            // the lookup gives null and the recursive call does nothing.
                            var newQualifiedName = ((XmlSchemaSimpleContentExtension)complexType.ContentModel.Content).BaseTypeName;
                            ParseType(schema, (XmlSchemaType)schema.GlobalTypes[newQualifiedName], targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                        }

                        AddAttributesToPath(schema, availableFields, currentPath, ((XmlSchemaSimpleContentExtension)complexType.ContentModel.Content).Attributes, namespaces, attributeNamespaces);
                    }
                    else if (complexType.ContentModel.Content is XmlSchemaSimpleContentRestriction)
                    {
                        if (!((XmlSchemaSimpleContentRestriction)complexType.ContentModel.Content).BaseTypeName.IsEmpty)
                        {
                            var newQualifiedName = ((XmlSchemaSimpleContentRestriction)complexType.ContentModel.Content).BaseTypeName;
                            ParseType(schema, (XmlSchemaType)schema.GlobalTypes[newQualifiedName], targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                        }

                        AddAttributesToPath(schema, availableFields, currentPath, ((XmlSchemaSimpleContentRestriction)complexType.ContentModel.Content).Attributes, namespaces, attributeNamespaces);
                    }
                    else if (complexType.ContentModel.Content is XmlSchemaComplexContentExtension)
                    {
                        if (!((XmlSchemaComplexContentExtension)complexType.ContentModel.Content).BaseTypeName.IsEmpty)
                        {
                            var newQualifiedName = ((XmlSchemaComplexContentExtension)complexType.ContentModel.Content).BaseTypeName;
                            ParseType(schema, (XmlSchemaType)schema.GlobalTypes[newQualifiedName], targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                        }
                        AddAttributesToPath(schema, availableFields, currentPath, ((XmlSchemaComplexContentExtension)complexType.ContentModel.Content).Attributes, namespaces, attributeNamespaces);
                    }
                    else if (complexType.ContentModel.Content is XmlSchemaComplexContentRestriction)
                    {
                        if (!((XmlSchemaComplexContentRestriction)complexType.ContentModel.Content).BaseTypeName.IsEmpty)
                        {
                            var newQualifiedName = ((XmlSchemaComplexContentRestriction)complexType.ContentModel.Content).BaseTypeName;
                            ParseType(schema, (XmlSchemaType)schema.GlobalTypes[newQualifiedName], targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                        }

                        AddAttributesToPath(schema, availableFields, currentPath, ((XmlSchemaComplexContentRestriction)complexType.ContentModel.Content).Attributes, namespaces, attributeNamespaces);
                    }
                }
            }
        }

        /// <summary>
        /// Adds each attribute as currentPath.name with its XmlTypeCode name as type, so an
        /// attribute code on Order becomes Order.code. AttributeSchemaType is filled only after the
        /// schema set is compiled.
        /// </summary>
        private static void AddAttributesToPath(XmlSchemaSet schema, HashSet<XmlField> availableFields, string currentPath, XmlSchemaObjectCollection attributes, Dictionary<string, string> namespaces, bool attributeNamespaces)
        {
            foreach (XmlSchemaObject sa in attributes)
            {
                if (sa is XmlSchemaAttribute)
                {
                    XmlSchemaAttribute att = (XmlSchemaAttribute)sa;
                    // With attributeNamespaces false a locally named attribute keeps its bare
                    // name; a referenced attribute has no Name and takes the prefixed form, as
                    // does every attribute when attributeNamespaces is true.
                    if (!attributeNamespaces && att.Name != null)
                    {
                        availableFields.Add(new XmlField(currentPath + "." + att.Name, att.AttributeSchemaType.TypeCode.ToString(), false, false));
                    }
                    else
                    {
                        availableFields.Add(new XmlField(currentPath + "." + GetNodeDisplayName(att.QualifiedName, namespaces), att.AttributeSchemaType.TypeCode.ToString(), false, false));
                    }
                }
                else if (sa is XmlSchemaAttributeGroupRef)
                {
                    // A group reference is resolved by searching the schemas for its namespace;
                    // the first one holding the group is expanded at the same path and the search
                    // stops, and nested group references are followed by the recursion.
                    foreach (XmlSchema sch in schema.Schemas(((XmlSchemaAttributeGroupRef)sa).RefName.Namespace))
                    {
                        if (sch.AttributeGroups.Contains(((XmlSchemaAttributeGroupRef)sa).RefName))
                        {
                            XmlSchemaAttributeGroup sag = (XmlSchemaAttributeGroup)sch.AttributeGroups[((XmlSchemaAttributeGroupRef)sa).RefName];
                            AddAttributesToPath(schema, availableFields, currentPath, sag.Attributes, namespaces, attributeNamespaces);
                            break;
                        }
                    }
                }
            }
        }

        public static string GetNodeDisplayName(XmlQualifiedName name, Dictionary<string, string> namespaces)
        {
            // With namespaces {urn:x: x}, Order in urn:x shows as x:Order, while a name in an
            // unlisted namespace shows bare.
            if (namespaces.ContainsKey(name.Namespace))
                return namespaces[name.Namespace] + ":" + name.Name;
            else
                return name.Name;
        }

        public static string GetNodeDisplayName(string namespaceUri, string name, Dictionary<string, string> namespaces)
        {
            if (namespaces.ContainsKey(namespaceUri))
                return namespaces[namespaceUri] + ":" + name;
            else
                return name;
        }

        private static void ParseParticle(XmlSchemaSet schema, XmlSchemaParticle particle, string targetNamespace, HashSet<XmlField> availableFields, List<string> multiValueFields, string currentPath, Dictionary<string, string> namespaces, List<string> optionalFields, bool isXmlDocumentGeneration, bool attributeNamespaces)
        {
            // Sequence, choice and all groups are walked; any other particle, such as the empty
            // particle of a type without element content, adds nothing.
            if (particle is XmlSchemaGroupBase)
            {
                foreach (XmlSchemaObject so in ((XmlSchemaGroupBase)particle).Items)
                {
                    if (so is XmlSchemaElement)
                    {
                        XmlSchemaElement elem = (XmlSchemaElement)so;
                        string fieldName = null;
                        // At the start of a walk the element name alone is the path; below it the
                        // name is appended after a backslash.
                        if (currentPath.Length == 0)
                        {
                            fieldName = GetNodeDisplayName(elem.QualifiedName, namespaces);
                        }
                        else
                        {
                            // A name already on the path is skipped; later siblings are still listed.
                            if (CircularCheck(currentPath, GetNodeDisplayName(elem.QualifiedName, namespaces)))
                                continue;

                            fieldName = currentPath + "\\" + GetNodeDisplayName(elem.QualifiedName, namespaces);
                        }

                        // For document generation the entry is neither namespace-free nor
                        // repeated, and an element that may occur more than once, unbounded
                        // included, gets a second XsdRange entry with IsRepeated true. Otherwise
                        // NoNamespace is true for an element in no namespace and IsRepeated
                        // follows maxOccurs alone.
                        if (isXmlDocumentGeneration)
                        {
                            availableFields.Add(new XmlField(fieldName, elem.ElementSchemaType.TypeCode.ToString(), false, false));

                            if (elem.MaxOccurs > 1 || elem.MinOccurs > 1)
                            {
                                availableFields.Add(new XmlField(fieldName + XmlField.XsdRange, elem.ElementSchemaType.TypeCode.ToString(), false, true));
                            }
                        }
                        else
                            availableFields.Add(new XmlField(fieldName, elem.ElementSchemaType.TypeCode.ToString(), string.IsNullOrEmpty(elem.QualifiedName.Namespace), elem.MaxOccurs > 1));

                        // These lists are kept apart from the set: maxOccurs above 1 puts the path
                        // in multiValueFields, and being directly inside a choice or having
                        // minOccurs 0 puts it in optionalFields.
                        if (elem.MaxOccurs > 1)
                            multiValueFields.Add(fieldName);

                        if (particle is XmlSchemaChoice || elem.MinOccurs == 0)
                            optionalFields.Add(fieldName);

                        // The element's own path becomes the current path, so its children and
                        // attributes are named beneath it.
                        ParseElementInternal(schema, elem, targetNamespace, availableFields, multiValueFields, fieldName, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                    }
                    else if (so is XmlSchemaGroupBase)
                    {
                        // A nested group keeps the same path, so its elements become siblings of
                        // this group's elements.
                        ParseParticle(schema, (XmlSchemaParticle)so, targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
                    }
                }
            }
        }

        private static bool CircularCheck(string currentPath, string elementName)
        {
            // Both strings are wrapped in backslashes so only whole segments match: with path
            // Order\Item, name Item finds \Item\ in \Order\Item\ and returns true, while Ite does
            // not. Without this, a type containing itself would recurse without end.
            return ("\\" + currentPath + "\\").Contains("\\" + elementName + "\\");
        }

        public static void ParseElement(XmlSchemaSet schema, XmlSchemaElement elm, string targetNamespace, List<XmlField> availableFields, List<string> multiValueFields, string currentPath, Dictionary<string, string> namespaces, List<string> optionalFields, bool isXmlDocumentGeneration, bool attributeNamespaces)
        {
            // Duplicates within this walk collapse in a fresh set, the first added kept; the
            // survivors are appended to the caller's list without checking what it already holds.
            HashSet<XmlField> newFields = new HashSet<XmlField>(new XmlFieldComparer());
            ParseElementInternal(schema, elm, targetNamespace, newFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
            availableFields.AddRange(newFields);
        }

        private static void ParseElementInternal(XmlSchemaSet schema, XmlSchemaElement elm, string targetNamespace, HashSet<XmlField> availableFields, List<string> multiValueFields, string currentPath, Dictionary<string, string> namespaces, List<string> optionalFields, bool isXmlDocumentGeneration, bool attributeNamespaces)
        {
            // Complex types are walked; for a simple type only a built-in XSD type yields a field
            // here, while anonymous or user-defined simple types yield none.
            if (elm.ElementSchemaType is XmlSchemaComplexType)
            {
                ParseType(schema, elm.ElementSchemaType, targetNamespace, availableFields, multiValueFields, currentPath, namespaces, optionalFields, isXmlDocumentGeneration, attributeNamespaces);
            }
            else
            {
                if (elm.SchemaTypeName.Namespace == XmlSchema.Namespace)
                {
                    string fieldName = null;
                    if (currentPath.Length == 0)
                    {
                        fieldName = GetNodeDisplayName(elm.QualifiedName, namespaces);
                    }
                    else
                    {
                        // When reached from ParseParticle or FindBestRootIndex, currentPath
                        // already ends with this element's name, so this returns; a field is added
                        // here only when the walk begins with an empty path.
                        if (CircularCheck(currentPath, GetNodeDisplayName(elm.QualifiedName, namespaces)))
                            return;
                        fieldName = currentPath + "\\" + GetNodeDisplayName(elm.QualifiedName, namespaces);
                    }
                    // Here the type is the schema type's local name, such as dateTime, rather than
                    // an XmlTypeCode name; XmlField matches both case-insensitively.
                    availableFields.Add(new XmlField(fieldName, elm.SchemaTypeName.Name, string.IsNullOrEmpty(elm.QualifiedName.Namespace), false));
                }
            }
        }

        public static int FindBestRootIndex(XmlSchemaSet schemaSet, string targetNamespace, Dictionary<string, string> namespaces)
        {
            // Returns the position in GlobalElements.Values order of the element yielding the most
            // fields. The comparison is strict, so ties keep the earlier element, and an empty set
            // or all-zero counts give 0.
            List<XmlField> newFields = new List<XmlField>();
            int index = 0;
            int highestCount = 0;
            int bestIndex = 0;
            foreach (XmlSchemaElement elem in schemaSet.GlobalElements.Values)
            {
                // Each path starts at the element's own display name, with document generation and
                // namespaced attributes on; the name lists are fresh and discarded.
                ParseElement(schemaSet, elem, targetNamespace, newFields, new List<string>(), GetNodeDisplayName(elem.QualifiedName, namespaces), namespaces, new List<string>(), true, true);
                if (newFields.Count > highestCount)
                {
                    bestIndex = index;
                    highestCount = newFields.Count;
                }
                index++;
                // Clearing keeps each count to a single root element.
                newFields.Clear();
            }
            return bestIndex;
        }
    }
}
