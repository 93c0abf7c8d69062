/*
 * Exercises the archive client against a running archive. Each server test connects through
 * ArchiveFixture as one of two users, stores a text document, then takes it through versioning,
 * check-out, retention and deletion, asserting what the archive reports at each step. A test that
 * passes deletes the document it created before it ends. The last two tests need no server: one
 * reads a stream that hands out its bytes in small parts, the other checks the joined PDF stamp
 * property string.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Xunit;

namespace ArchiveServer.Tests
{
    public class ArchiveServerTests
    {
        /// <summary>
        /// Decodes as UTF-8 because StoreText and the content change below both write UTF-8 bytes,
        /// so the round trip can be compared as plain strings.
        /// </summary>
        private static string Text(INorneniaArchive archive, IContent content)
        {
            // Conversion.GetFileContent is Nornenia.Archive.Common's own reader of a stored file.
            return Encoding.UTF8.GetString(Conversion.GetFileContent(archive.GetFile(content.File.Id)));
        }

        [Fact]
        public void StoredDocumentComesBackChangesToNewVersionAndIsDeleted()
        {
            INorneniaArchive archive = ArchiveFixture.Connect(9101, "arcstub.owner");
            EID eid = ArchiveFixture.StoreText(archive, "Invoice 7", "first text");

            // An EID built from the text form alone finds the same document that StoreText
            // returned, which is version 1.
            IDocument doc = archive.Retrieve(new EID(eid.TextEid));
            Assert.Equal(1, doc.Version);
            Assert.Equal("Invoice 7", doc.GetUserValue("DocumentTitle", ""));
            Assert.Equal("first text", Text(archive, doc.Contents.Single()));

            // Replace the content the way Conversion.ConvertFilesToPdf does (ContentChange.Modify + ChangeDoc).
            string conId = doc.Contents[0].ConId;
            ContentSimple changed = new ContentSimple();
            changed.ContentFile = new NorneniaFileInfoSimple(new MemoryStream(Encoding.UTF8.GetBytes("second text")), "note.pdf");
            // The single Modify change is keyed by the old content id, so in version 2 the same
            // conId finds the new text and the new file name.
            archive.ChangeDoc(eid, null, new[] { ContentChange.Modify(conId, changed) });

            IDocument v2 = archive.Retrieve(eid);
            Assert.Equal(2, v2.Version);
            Assert.Equal("second text", Text(archive, v2.GetContentByID(conId)));
            Assert.Equal("note.pdf", v2.GetContentByID(conId).File.Name);
            // Version 1 can still be fetched by number after the change, so changing a document
            // adds a version and keeps the old one.
            Assert.Equal("first text", Text(archive, archive.Retrieve(eid, 1).Contents.Single()));
            // The version list for this document holds exactly 1 and then 2, in that order.
            Assert.Equal(new[] { 1, 2 }, archive.VersionListDesc(eid).Select(d => d.Version));

            // The file is first checked to exist, so that the final File.Exists returning false
            // shows it was removed rather than never written.
            string stored = Path.Combine(ArchiveFixture.ContentFolder, "1", "1", v2.GetContentByID(conId).File.Id.ToString());
            Assert.True(File.Exists(stored));
            archive.Delete(eid);
            Assert.Throws<DocumentNotFoundException>(() => archive.Retrieve(eid));
            // After Delete, Purge on the same EID returns -1, and the stored content file is gone
            // afterwards.
            Assert.Equal(-1, archive.Purge(eid));
            Assert.False(File.Exists(stored));
        }

        [Fact]
        public void CheckedOutDocumentIsLockedForOthersUntilCheckedIn()
        {
            INorneniaArchive owner = ArchiveFixture.Connect(9101, "arcstub.owner");
            INorneniaArchive other = ArchiveFixture.Connect(9102, "arcstub.other");
            EID eid = ArchiveFixture.StoreText(owner, "Contract", "text");

            // The first CheckOut locks the document to its caller, and a second user's CheckOut
            // reports who holds it instead of taking it over.
            Assert.Equal(CheckOutStatus.CheckedOutToMe, owner.CheckOut(eid));
            Assert.Equal(CheckOutStatus.CheckedOutBy, other.CheckOut(eid));
            Assert.Equal("arcstub.owner", other.RetrieveDesc(eid).CheckOutUser);
            // The other user can still Retrieve the document while it is checked out, but Archive
            // and Delete both throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => other.Archive(other.Retrieve(eid)));
            Assert.Throws<InvalidOperationException>(() => other.Delete(eid));

            owner.CheckIn(eid);
            // After CheckIn, the other user's Archive succeeds, and archiving even an unchanged
            // document raises the version from 1 to 2.
            other.Archive(other.Retrieve(eid));
            Assert.Equal(2, other.Retrieve(eid).Version);
            other.Delete(eid);
        }

        [Fact]
        public void DocumentUnderRetentionIsNotDeleted()
        {
            INorneniaArchive archive = ArchiveFixture.Connect(9101, "arcstub.owner");
            EID eid = ArchiveFixture.StoreText(archive, "Kept", "text");
            IDocument doc = archive.Retrieve(eid);
            doc.ExplicitRetentionTimeMonths = 12;
            archive.Archive(doc);

            // The failed Delete leaves the document intact: it is still there at version 2, the
            // version set by the retention change.
            Assert.Throws<DocumentIsProtectedException>(() => archive.Delete(eid));
            Assert.Equal(2, archive.Retrieve(eid).Version);

            doc = archive.Retrieve(eid);
            // Clearing the retention and archiving again (version 3) lifts the protection, so the
            // cleanup Delete succeeds.
            doc.ExplicitRetentionTimeMonths = null;
            archive.Archive(doc);
            archive.Delete(eid);
        }

        [Fact]
        public void ClientWithoutServerSettingRefusesNamingTheKey()
        {
            // The config file is deleted before the message is checked, and the error must name
            // the missing server key.
            string config = ArchiveFixture.WriteConfig(false);
            ConfigurationErrorsException ex = Assert.Throws<ConfigurationErrorsException>(() => ArchiveClient.CreateFromConfig(config).Connect());
            File.Delete(config);
            Assert.Contains("NorneniaArchive.Server", ex.Message);
        }

        [Fact]
        public void FileContentIsReadWholeFromAStreamThatGivesItInParts()
        {
            byte[] data = Encoding.UTF8.GetBytes("content given in parts");
            // The 22 bytes of "content given in parts" come back in reads of 4, 4, 4, 4, 4 and 2,
            // so GetFileContent must keep reading until all of them arrive.
            Assert.Equal(data, Conversion.GetFileContent(new FileOut(new PartStream(data), "a.txt", data.Length, null)));
        }

        [Fact]
        public void PdfStampPropertiesAreJoinedBehindTheirPrefix()
        {
            // Each value is followed by ";*" after the prefix, so the empty third value still adds
            // its own ";*" at the end.
            Assert.Equal("NORNENIAPdfProps:W;*H;*;*", Encoding.UTF8.GetString(Conversion.GetMetaData("W", "H", "")));
        }

        /// <summary>A stream that gives at most four bytes a read, as a network stream may.</summary>
        private class PartStream : MemoryStream
        {
            public PartStream(byte[] data) : base(data) { }
            /// <summary>
            /// Caps every read at four bytes, so a reader that relies on a single Read call would
            /// get only the first four bytes.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 4)); }
        }
    }
}
