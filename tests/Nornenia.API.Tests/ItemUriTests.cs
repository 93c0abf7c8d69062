/*
 * Exercises the item URI type: parsing and writing back hierarchy, path, eid and version,
 * rejection of bad input, document links between folders, the key lists of path levels, desk URIs,
 * a data contract round trip and the XML URI form. Most tests check that writing back gives the
 * text that was read.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Nornenia.API;
using Nornenia.Unify.Common;
using Xunit;

namespace Nornenia.API.Tests
{
    public class ItemUriTests
    {
        [Fact]
        public void ParsesAndWritesBackPathEidAndVersion()
        {
            // The path holds two levels separated by |, and ToString must reproduce the whole text
            // unchanged.
            const string text = "nornenia-item://hierarchy=1@path=2$5|3$7@eid=0.3.1.000123@version=2";
            var uri = new ItemURI(text);
            Assert.Equal(1, uri.HierarchyID);
            Assert.Equal("0.3.1.000123", uri.Eid.ToString());
            Assert.Equal(text, uri.ToString());
        }

        /// <summary>
        /// Each case must throw ArgumentException: a scheme other than nornenia-item, the unknown
        /// key foo, and wf or sf with values the parser treats as incomplete.
        /// </summary>
        [Theory]
        [InlineData("http://x")]
        [InlineData("nornenia-item://hierarchy=1@foo=1")]
        [InlineData("nornenia-item://hierarchy=1@wf=5")]
        [InlineData("nornenia-item://hierarchy=1@sf=0")]
        public void RejectsForeignSchemeUnknownKeysAndIncompleteParts(string text)
        {
            Assert.Throws<ArgumentException>(() => new ItemURI(text));
        }

        [Fact]
        public void AllowedKeysAreAcceptedButNotKept()
        {
            // foo is allowed through the second argument and is dropped; an empty path= is written
            // back even though the input had no path.
            var uri = new ItemURI("nornenia-item://hierarchy=4@foo=1", new[] { "foo" });
            Assert.Equal("nornenia-item://hierarchy=4@path=", uri.ToString());
        }

        [Fact]
        public void DocumentInItsOwnFolderNeedsNoLinkElsewhereGetsAnEidLink()
        {
            var folder = new ItemURI("nornenia-item://hierarchy=1@path=2$5");
            var document = new ItemURI("nornenia-item://hierarchy=1@path=2$5@eid=0.3.1.000123");
            // A document already in the given folder yields the very same URI object, not a new
            // link.
            Assert.Same(document, DocumentLinkUtil.Create(folder, document).Link());

            var other = new ItemURI("nornenia-item://hierarchy=1@path=2$9");
            // From a different folder the link gets an eid link with id 17 and keeps that folder's
            // text as its prefix.
            ItemURI link = DocumentLinkUtil.Create(other, document, 17).Link();
            Assert.NotNull(link.EidLink);
            Assert.StartsWith(other.ToString(), link.ToString());
        }

        [Fact]
        public void LinkUriReadsBackItsEidLink()
        {
            var document = new ItemURI("nornenia-item://hierarchy=1@path=2$5@eid=0.3.1.000123");
            ItemURI link = DocumentLinkUtil.Create(new ItemURI("nornenia-item://hierarchy=1@path=2$9"), document, 17).Link();
            // Parsing the link's text again restores link id 17 and the document's eid, and writes
            // back the same text.
            var back = new ItemURI(link.ToString());
            Assert.NotNull(back.EidLink);
            Assert.Equal(17, back.EidLink.LinkId);
            Assert.Equal("0.3.1.000123", back.Eid.ToString());
            Assert.Equal(link.ToString(), back.ToString());
        }

        [Fact]
        public void PathKeysWithLettersStayOneLevelEach()
        {
            // A key with letters, street, still counts as one level, giving two levels in total.
            const string text = "nornenia-item://hierarchy=1@path=2$street|3$7";
            var uri = new ItemURI(text);
            Assert.Equal(2, uri.Hierarchy.Levels.Count);
            Assert.Equal(text, uri.ToString());
        }

        [Fact]
        public void LinkToAFolderIsRefusedAsHierarchyError()
        {
            var folder = new ItemURI("nornenia-item://hierarchy=1@path=2$5");
            // Linking a folder rather than a document throws inPointException with a hierarchy
            // status, not ArgumentException.
            var ex = Assert.Throws<inPointException>(() => DocumentLinkUtil.Create(folder, folder));
            Assert.Equal(inPointStatus.WorkFlow_Not_Valid_With_Object_Hierarchy, ex.ErrorCode);
        }

        [Fact]
        public void OneKeyIsWrittenBareSeveralWithNames()
        {
            // A single key with an empty name is written as the bare value; several keys are
            // written as [name]value joined by !.
            var list = new NameValueStringList { new NameValueString("", "5") };
            Assert.Equal("5", list.ToString());
            list = new NameValueStringList { new NameValueString("a", "1"), new NameValueString("b", "2") };
            Assert.Equal("[a]1![b]2", list.ToString());
        }

        [Fact]
        public void NullValueMakesAnEmptyKey()
        {
            // A null value writes nothing after its name, giving [a] directly followed by the
            // separator.
            var list = new NameValueStringList(new System.Collections.Generic.List<NameValue> { new NameValue("a", null), new NameValue("b", 2) });
            Assert.Equal("[a]![b]2", list.ToString());
        }

        [Fact]
        public void DeskUriClonesAndComparesEqual()
        {
            // A clone stays a desk URI, and two separately made desk URIs are equal and hash
            // alike.
            ItemURI desk = ItemURI.FromDesk();
            Assert.True(desk.Clone().IsDesk);
            Assert.True(desk.Equals(ItemURI.FromDesk()));
            Assert.Equal(ItemURI.FromDesk().GetHashCode(), desk.GetHashCode());
        }

        [Fact]
        public void KeyValueSurvivesDataContractRoundTrip()
        {
            // Name and value must both survive serializing to a stream and reading it back.
            var serializer = new DataContractSerializer(typeof(NameValueString));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, new NameValueString("a", "1"));
                stream.Position = 0;
                var back = (NameValueString)serializer.ReadObject(stream);
                Assert.Equal("a", back.Name);
                Assert.Equal("1", back.Value);
            }
        }

        [Fact]
        public void XmlItemUriReadsBackItsOwnUrl()
        {
            // The XML form uses its own scheme and extra keys; GetItemUri keeps only hierarchy and
            // path, and parsing Url again gives the identical text.
            const string url = "Nornenia.API://Archive/hierarchy=1@path=2$5@SchemaID=3@EID=0.3.1.000123@Level=0"
                + "@ArchiveUnit=u@ArchiveUnitID=4@LevelPageNumber=1@XPathPrefix=p@1/a/b";
            var uri = new XmlItemURI(url);
            Assert.Equal(1, uri.HierarchyID);
            Assert.Equal("nornenia-item://hierarchy=1@path=2$5", uri.GetItemUri().ToString());
            Assert.Equal(url, new XmlItemURI(uri.Url).Url);
        }
    }
}
