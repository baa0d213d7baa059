/*
 * Checks that XmlField.GetFieldType maps schema type names to CLR types: unsigned types widen to a
 * larger signed type or decimal, int and DateTime map directly, and anyURI falls back to string.
 */
using System;
using Infiniti.XmlHandling;
using Xunit;

namespace Infiniti.XmlHandling.Tests
{
    public class XmlFieldTests
    {
        [Theory]
        [InlineData("UnsignedInt", typeof(long))]
        [InlineData("UnsignedLong", typeof(decimal))]
        [InlineData("int", typeof(int))]
        [InlineData("DateTime", typeof(DateTime))]
        [InlineData("anyURI", typeof(string))]
        public void GetFieldTypeMapsTypeNames(string typeName, Type expected)
        {
            Assert.Equal(expected, new XmlField("f", typeName, false, false).GetFieldType());
        }
    }
}
