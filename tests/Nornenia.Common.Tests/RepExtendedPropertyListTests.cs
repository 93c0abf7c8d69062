using System.IO;
using System.Xml.Serialization;
using HierarchyCommon;
using Xunit;

namespace NorneniaCommonTests
{
    public class RepExtendedPropertyListTests
    {
        [Fact]
        public void EnumKeyReadsByNameAndMissingKeyIsNull()
        {
            var list = new RepExtendedPropertyList();
            list[RepExtendedPropertyKeys.sortorder] = "name";

            Assert.Equal("name", list["sortorder"]);
            Assert.True(list.ContainsKey(RepExtendedPropertyKeys.sortorder));
            Assert.Null(list[RepExtendedPropertyKeys.search_checkacl]);
        }

        [Fact]
        public void XmlRoundTripKeepsEntries()
        {
            var list = new RepExtendedPropertyList();
            list[RepExtendedPropertyKeys.sortorder] = "name";
            list[RepExtendedPropertyKeys.sortorder_direction] = "desc";
            var serializer = new XmlSerializer(typeof(RepExtendedPropertyList));
            var writer = new StringWriter();
            serializer.Serialize(writer, list);

            var back = (RepExtendedPropertyList)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(2, back.Count);
            Assert.Equal("desc", back[RepExtendedPropertyKeys.sortorder_direction]);
        }
    }
}
