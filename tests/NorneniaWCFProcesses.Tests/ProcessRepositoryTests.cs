/*
 * Exercises the business layer's process and repository rules against PostgreSQL, using the server
 * named by NORNENIA_TEST_DB or the local default. The static constructor installs
 * DBAccess.DefaultConnectionFactory before any test in the class runs. Each test creates a process
 * with a random name and deletes it in a finally block. Because a process that still owns a
 * repository cannot be deleted, every repository a test creates is deleted inside the try block,
 * before that cleanup runs.
 */
using System;
using System.ServiceModel;
using Nornenia.DB;
using Nornenia.WCF;
using SameBusinessLogicLayer;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace NorneniaWCFProcesses.Tests
{
    /// <summary>
    /// The process and repository rules of NorneniaWCF's business layer on PostgreSQL
    /// (schema/320_wcf_processes.sql). NorneniaWCF itself is not created: its static constructor starts the
    /// hierarchy module, whose start stops at hidden SQL here.
    /// </summary>
    public class ProcessRepositoryTests
    {
        static ProcessRepositoryTests()
        {
            // The environment variable overrides the built-in local connection string, so the same
            // tests can target another server without a rebuild.
            string cs = Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
                ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";
            DefaultConnectionFactory = () => ConnectNorneniaDB(cs, DatabaseType.PostgreSql);
        }

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, so Unique("Proc") is "Proc" plus eight
        /// characters, and repeated runs do not collide on names.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void ProcessNamesAreUniquePerTenantAndAProcessWithRepositoriesIsNotDeleted()
        {
            var bl = new BusinessLogic(null);
            string name = Unique("Proc");
            NorneniaProcessResponse created = bl.CreateProcess(new NorneniaProcess { Name = name, TenantLinkId = 1, NumResultPerPage = 25 }, out bool entity);
            Assert.True(created._errors.IsNullOrEmpty());
            Assert.False(entity);
            NorneniaProcess p = created.Processes[0];
            try
            {
                // The upper-cased copy of the name is still rejected for the same tenant (1), so
                // the uniqueness check ignores case.
                NorneniaProcessResponse again = bl.CreateProcess(new NorneniaProcess { Name = name.ToUpperInvariant(), TenantLinkId = 1 }, out entity);
                Assert.Contains("exists already", again._errors.InformationText);
                // The NumResultPerPage of 25 from the first create must be unchanged after the
                // rejected duplicate, read back by id through Get_Process_V27.
                Assert.Equal(25, bl.Get_Process_V27(0, p.Id)[0].NumResultPerPage);
                Assert.Equal(p.Id, bl.GetIntProcessID(p.ProcessGuid));

                NorneniaRepository28Response repo = bl.CreateRepository(new NorneniaRepository { Name = Unique("Repo"), ProcessId = p.Id, MaxVersions = 3 });
                Assert.True(repo._errors.IsNullOrEmpty());
                // Deleting a process that still has a repository throws, which is why the
                // repository is deleted before the finally block removes the process.
                Assert.Throws<InvalidOperationException>(() => bl.DeleteProcess(p));

                NorneniaRepository28Response deleted = bl.DeleteRepository(repo.Repositories[0]);
                Assert.True(deleted._errors.IsNullOrEmpty());
                // Once the repository is deleted, reading it back reports ExceptionCode "404" in
                // the response rather than throwing.
                Assert.Equal("404", bl.Get_Repository_V28(repo.Repositories[0].Id)._errors.ExceptionCode);
            }
            finally
            {
                // Runs even when an assert fails, so no test process is left behind; it succeeds
                // only if the repository was already deleted.
                bl.DeleteProcess(p);
            }
            Assert.Empty(bl.Get_Process_V27(0, p.Id));
        }

        [Fact]
        public void RepositoryEditKeepsSettingsAndRejectsSoftQuotaAboveHard()
        {
            var bl = new BusinessLogic(null);
            NorneniaProcess p = bl.CreateProcess(new NorneniaProcess { Name = Unique("Proc"), TenantLinkId = 1 }, out bool entity).Processes[0];
            try
            {
                NorneniaRepository r = bl.CreateRepository(new NorneniaRepository { Name = Unique("Repo"), ProcessId = p.Id }).Repositories[0];
                r.QuotaHardDocuments = 10;
                r.QuotaSoftDocuments = 20;
                using (var db = new DBContext())
                {
                    // Hard 10 with soft 20 is refused with a message about the soft document
                    // quota; the soft quota must not exceed the hard one.
                    Assert.Contains("soft document quota", bl.EditRepository(db, r, out long docs, out long folders)._errors.InformationText);
                    r.QuotaSoftDocuments = 5;
                    r.ConvertOriginal = true;
                    // Mixed case, an optional "*." prefix and both comma and semicolon separators;
                    // the value read back afterwards is normalized to ".doc;.docx;.pdf".
                    r.ConvertFileTypes = "DOC, *.Docx;pdf";
                    bl.HandleConvertOriginal(db, r, false);
                    Assert.True(bl.EditRepository(db, r, out docs, out folders)._errors.IsNullOrEmpty());
                    Assert.Equal(1L, folders); // the root folder made by CreateRepository
                }
                NorneniaRepository stored = bl.Get_Repository_V28(r.Id).Repositories[0];
                Assert.Equal(5L, stored.QuotaSoftDocuments);
                Assert.Equal(".doc;.docx;.pdf", stored.ConvertFileTypes);
                // Deleted here so that DeleteProcess in the finally block does not throw because
                // of a remaining repository.
                bl.DeleteRepository(stored);
            }
            finally
            {
                bl.DeleteProcess(p);
            }
        }
    }
}
