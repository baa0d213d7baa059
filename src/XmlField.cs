/*
 * Describes one field found in an XSD as a path Name, a schema type name and two flags, and turns
 * that type name into the CLR type used to hold its values. XsdParsing builds these objects and
 * gathers them in a HashSet that uses XmlFieldComparer, so two fields with the same Name count as
 * one whatever their type or flags.
 */
using System;
using System.Collections.Generic;

namespace Infiniti.XmlHandling
{
    public class XmlField
    {
        /// <summary>
        /// The type constants are the lowercased names of XmlTypeCode members and built-in XSD
        /// types, so the lowercased text in Type can be matched against them directly.
        /// </summary>
        public const string STRINGTYPE = "string";
        public const string DATETYPE = "date";
        public const string DATETIMETYPE = "datetime";
        public const string FLOATTYPE = "float";
        public const string DECIMALTYPE = "decimal";
        public const string DOUBLETYPE = "double";
        public const string BYTETYPE = "byte";
        public const string INTTYPE = "int";
        public const string INTEGERTYPE = "integer";
        public const string LONGTYPE = "long";
        public const string NEGATIVEINTEGERTYPE = "negativeinteger";
        public const string NONNEGATIVEINTEGERTYPE = "nonnegativeinteger";
        public const string NONPOSITIVEINTEGERTYPE = "nonpositiveinteger";
        public const string POSITIVEINTEGERTYPE = "positiveinteger";
        public const string SHORTTYPE = "short";
        public const string UNSIGNEDLONGTYPE = "unsignedlong";
        public const string UNSIGNEDINTTYPE = "unsignedint";
        public const string UNSIGNEDSHORTTYPE = "unsignedshort";
        public const string UNSIGNEDBYTETYPE = "unsignedbyte";
        /// <summary>
        /// Suffix appended to a repeating element's path to name the extra entry XsdParsing adds,
        /// so Order\Item gives Order\Item_Repeat.
        /// </summary>
        public const string XsdRange = "_Repeat";

        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsRepeated { get; set; }
        public bool NoNamespace { get; set; }

        public XmlField(string fieldName, string fieldType, bool noNamespace, bool isRepeated)
        {
            Name = fieldName;
            Type = fieldType;
            NoNamespace = noNamespace;
            IsRepeated = isRepeated;
        }

        public XmlField Clone()
        {
            return new XmlField(Name, Type, NoNamespace, IsRepeated);
        }

        public Type GetFieldType()
        {
            return GetFieldType(Type);
        }

        public static Type GetFieldType(string type)
        {
            // Matching ignores case: XmlTypeCode.DateTime.ToString() gives DateTime and the schema
            // type name gives dateTime, and both lower to datetime. Unmatched names such as
            // Boolean or None fall through to string.
            switch (type.ToLowerInvariant())
            {
                case STRINGTYPE:
                    return typeof(string);
                case DECIMALTYPE:
                case FLOATTYPE:
                // unsignedLong can reach 18446744073709551615, beyond long, and decimal holds that
                // range.
                case UNSIGNEDLONGTYPE:
                case DOUBLETYPE:
                    return typeof(decimal);
                case UNSIGNEDBYTETYPE:
                case UNSIGNEDSHORTTYPE:
                case BYTETYPE:
                case INTTYPE:
                case SHORTTYPE:
                    return typeof(int);
                case INTEGERTYPE:
                case LONGTYPE:
                // unsignedInt can reach 4294967295, beyond int, so it sits in the long group.
                case UNSIGNEDINTTYPE:
                case NONNEGATIVEINTEGERTYPE:
                case NONPOSITIVEINTEGERTYPE:
                case NEGATIVEINTEGERTYPE:
                case POSITIVEINTEGERTYPE:
                    return typeof(long);
                case DATETYPE:
                case DATETIMETYPE:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

    }

    class XmlFieldComparer : IEqualityComparer<XmlField>
    {
        /// <summary>
        /// Only Name is compared, so Type, IsRepeated and NoNamespace play no part in
        /// deduplication; GetHashCode uses the same Name so equal fields hash alike.
        /// </summary>
        public bool Equals(XmlField x, XmlField y)
        {
            return x.Name == y.Name;
        }

        public int GetHashCode(XmlField obj)
        {
            return obj.Name.GetHashCode();
        }
    }
}
