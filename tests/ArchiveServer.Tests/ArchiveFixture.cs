using System;
using System.IO;
using System.Text;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;

namespace ArchiveServer.Tests
{
    /// <summary>
    /// Points the archive connection (NorneniaArchiveConnect) at the archive server stand-in:
    /// a configuration file naming it, the test database (NORNENIA_TEST_DB, else the one schema/create-db.sh
    /// makes) and a fresh content folder.
    /// </summary>
    internal static class ArchiveFixture
    {
        public static readonly string ContentFolder = Path.Combine(Path.GetTempPath(), "arcstub-tests-" + Guid.NewGuid().ToString("N"));

        public static string WriteConfig(bool withServer)
        {
            string cs = Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
                ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";
            string file = Path.Combine(Path.GetTempPath(), "arcstub-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings>"
                + (withServer ? "<add key=\"NorneniaArchive.Server\" value=\"Nornenia.ArchiveServer.Stub.ArchiveServer, Nornenia.ArchiveServer.Stub\"/>" : "")
                + "<add key=\"NorneniaArchive.ConnectionString\" value=\"" + cs + "\"/>"
                + "<add key=\"NorneniaArchive.ContentFolder\" value=\"" + ContentFolder + "\"/>"
                + "</appSettings></configuration>");
            return file;
        }

        private static bool loaded;

        /// <summary>A session for the user through NorneniaArchiveConnect.</summary>
        public static INorneniaArchive Connect(int userId, string name)
        {
            if (!loaded)
            {
                string config = WriteConfig(true);
                NorneniaArchiveConnect.LoadConfiguration(config);
                File.Delete(config);
                loaded = true;
            }
            return NorneniaArchiveConnect.GetNorneniaArchive(new PAUser(userId, name, 0), "testhost");
        }

        /// <summary>Stores a new document with one text content in archive 1, unit 1.</summary>
        public static EID StoreText(INorneniaArchive archive, string title, string text)
        {
            IDocument doc = archive.DocTemplate(1, 1);
            doc.UserProps["DocumentTitle"].Value = title;
            IContent content = archive.ConTemplate(1, 1);
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text));
            content.File.SetClientFile(ms, "note.txt", ms.Length, Md5Value.CreateMD5(ms, true));
            doc.Contents.Add(content);
            return archive.Archive(doc);
        }
    }
}
