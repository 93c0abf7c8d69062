/*
 * Tests RepExtendedPropertyList, a keyed list of strings that can be indexed by a
 * RepExtendedPropertyKeys value or by that key's name, and checks that XML and binary
 * serialization both keep its entries.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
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
            // The enum key is stored under its name, so the string indexer finds it.
            list[RepExtendedPropertyKeys.sortorder] = "name";

            Assert.Equal("name", list["sortorder"]);
            Assert.True(list.ContainsKey(RepExtendedPropertyKeys.sortorder));
            // Reading an absent key gives null instead of throwing.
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

            // Both entries survive the XML round trip.
            Assert.Equal(2, back.Count);
            Assert.Equal("desc", back[RepExtendedPropertyKeys.sortorder_direction]);
        }

        [Fact]
        public void BinaryRoundTripKeepsEntries()
        {
            var list = new RepExtendedPropertyList();
            list[RepExtendedPropertyKeys.sortorder] = "name";
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, list);
            // The stream is rewound before reading, since Serialize leaves the position at the
            // end.
            stream.Position = 0;

            var back = (RepExtendedPropertyList)formatter.Deserialize(stream);

            Assert.Equal("name", back[RepExtendedPropertyKeys.sortorder]);
        }
    }
}
