/*
 * Drives the data access of a service business layer against PostgreSQL, using the SQL that layer
 * sends. The tests cover a statement with a SQL Server collation, a stored procedure that moves a
 * repository to another tenant, and saving and reloading an archive repository with its settings.
 * They also cover the text form of an object item URI. The static constructor points the default
 * connection factory at the test database, so each SqlServerDBContext created without arguments
 * connects there. Inserted rows carry Guid-based names so that runs do not collide.
 */
using System;
using System.Data;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace NorneniaWCFData.Tests
{
    /// <summary>
    /// The data API of NorneniaWCF's business layer (SqlServerDBContext, ParameterCol, NorneniaDB, the archive configuration
    /// objects) on PostgreSQL, with the statements that layer runs.
    /// </summary>
    public class NorneniaWCFDataTests
    {
        /// <summary>
        /// Runs once before any test of the class; the NORNENIA_TEST_DB variable overrides the
        /// default connection string.
        /// </summary>
        static NorneniaWCFDataTests()
        {
            string cs = Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
                ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";
            DefaultConnectionFactory = () => ConnectNorneniaDB(cs, DatabaseType.PostgreSql);
        }

        /// <summary>
        /// Inserts a repository and returns its r_id via RETURNING. The archive path encodes user
        /// and tenant, so user 5, tenant 3 and name PubX give \\5-3\1\PubX.
        /// </summary>
        private static int NewRepository(SqlServerDBContext db, string name, int user, int tenant)
        {
            return db.ExecuteScalar<int>("INSERT INTO repository_table (r_name, r_processid, r_userlinkid, r_tenantlinkid, r_archivepath) VALUES (@n, 1, @u, @t, @p) RETURNING r_id",
                CommandType.Text, new ParameterCol("n", name), new ParameterCol("u", user), new ParameterCol("t", tenant),
                new ParameterCol("p", @"\\" + user + "-" + tenant + @"\1\" + name));
        }

        [Fact]
        public void RenameCheckMatchesCaseSensitiveAndAccentInsensitive()
        {
            string name = "Rep" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var db = new SqlServerDBContext())
            {
                // The same name goes into e_name and e_criteria4 with status 1, so the statements
                // below, which skip status 4, see the row.
                db.ExecuteNonQuery("INSERT INTO otherentity_table (e_name, e_criteria4, e_status) VALUES (@n, @n, 1)", CommandType.Text, new ParameterCol("n", name));
                try
                {
                    // The statement RenameRepository runs, as written.
                    Assert.Equal(1L, db.ExecuteScalar<long>("select 1 from otherentity_table where e_criteria4 = @newN and e_status != 4", CommandType.Text, new ParameterCol("newN", name)));
                    // The old name is lower-cased while the stored one starts with R, so under the
                    // case-sensitive collation no row matches. The update returns no result, read
                    // as 0, and e_name keeps its value.
                    Assert.Equal(0, db.ExecuteScalar<int>("update otherentity_table set e_name = @newN, e_status = 1  where e_criteria4 = @oldN COLLATE Latin1_General_CS_AI and e_status != 4",
                        CommandType.Text, new ParameterCol("newN", "x"), new ParameterCol("oldN", name.ToLowerInvariant())));
                    Assert.Equal(name, db.ExecuteScalar<string>("select e_name from otherentity_table where e_criteria4 = @n", CommandType.Text, new ParameterCol("n", name)));
                }
                finally
                {
                    db.ExecuteNonQuery("DELETE FROM otherentity_table WHERE e_criteria4 = @n", CommandType.Text, new ParameterCol("n", name));
                }
            }
        }

        [Fact]
        public void FixPublicTenantProcedureMovesRepositoryToTheTenant()
        {
            using (var own = new SqlServerDBContext())
            {
                int repo = NewRepository(own, "Pub" + Guid.NewGuid().ToString("N").Substring(0, 6), 5, 3);
                // The folder belongs to user 5 in tenant 3; the procedure is expected to change
                // its owner.
                int folder = own.ExecuteScalar<int>("INSERT INTO folders (name, userlinkid, tenantlinkid, processid, repositoryid) VALUES ('root', 5, 3, 1, @r) RETURNING id",
                    CommandType.Text, new ParameterCol("r", repo));
                try
                {
                    using (var conn = NorneniaDB.GetConnection(own, null))
                    {
                        conn.ExecuteNonQuery("sp_FixPublicTenantServerObjects", CommandType.StoredProcedure,
                            new ParameterCol("sourceuserid", 5), new ParameterCol("sourcetenantid", 3), new ParameterCol("destinationtenatntid", 3),
                            new ParameterCol("processid", 1), new ParameterCol("oldreponame", "a"), new ParameterCol("newreponame", "b"),
                            new ParameterCol("repoentityid", repo));
                        // CorrectFolderURIUserTenant reads the ids with GetDouble.
                        using (IDataReader reader = conn.ExecuteReader("select userlinkid from folders where id = " + folder))
                        {
                            Assert.True(reader.Read());
                            // User 5 has become 3, read as the double 3.0.
                            Assert.Equal(3.0, reader.GetDouble(0));
                        }
                    }
                    // The path prefix \\5-3\1\ written by NewRepository is expected to become
                    // \\3-3\1\.
                    Assert.StartsWith(@"\\3-3\1\", own.ExecuteScalar<string>("SELECT r_archivepath FROM repository_table WHERE r_id = @r", CommandType.Text, new ParameterCol("r", repo)));
                }
                finally
                {
                    own.ExecuteNonQuery("DELETE FROM folders WHERE id = @f", CommandType.Text, new ParameterCol("f", folder));
                    own.ExecuteNonQuery("DELETE FROM repository_table WHERE r_id = @r", CommandType.Text, new ParameterCol("r", repo));
                }
            }
        }

        [Fact]
        public void ArchiveRepositoryKeepsSettingsParametersAndFlags()
        {
            int id;
            using (var db = new SqlServerDBContext())
                id = NewRepository(db, "Arc" + Guid.NewGuid().ToString("N").Substring(0, 6), 1, 1);
            var repositories = new ArchiveRepositoryCollection();
            // The collection reads the row by its id as text. MaxVersions, PreventDelete, the
            // checksum time and the ConvertFileTypes parameter are then changed and written by
            // Save.
            ArchiveRepository r = repositories.GetByID(id.ToString());
            r.MaxVersions = 7;
            r.PreventDelete = true;
            r.SavedChecksumTime = new DateTime(2024, 5, 6, 7, 8, 9);
            r.Parameters.Set(r.Parameters.ConvertFileTypes, ".doc;.docx");
            r.Save();
            // The flag is written by its own call after Save, and the reload below checks it
            // together with the saved values.
            r.setRepositoryFlag(ArchiveRepository.RepositoryFlag.ArchiveMart_pending, 1, 1, 1);

            ArchiveRepository again = repositories.GetByID(id.ToString());
            Assert.Equal(7, again.MaxVersions);
            Assert.True(again.PreventDelete);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), again.SavedChecksumTime);
            Assert.Equal(".doc;.docx", again.Parameters.Get(again.Parameters.ConvertFileTypes));
            Assert.Equal(ArchiveRepository.RepositoryFlag.ArchiveMart_pending, again.Flags);

            again.Delete();
            // After Delete the repository can no longer be found, and GetByID returns null.
            Assert.Null(repositories.GetByID(id.ToString()));
        }

        [Fact]
        public void ObjectItemUriRoundTripsThroughItsText()
        {
            // The positional numbers are user 5, tenant 3, process 12, repository 40, document 77,
            // version 2 and data version 1, as the comparison below reads them back. The folder
            // name contains backslashes and a space.
            var uri = new ItemURI(@"\\archive\Repo a", 5, 3, 12, 40, 77, "Letter 1.docx", 2, 1);
            ItemURI back = ItemURI.ParseObjectUri(uri.ItemUri());
            Assert.Equal(@"\\archive\Repo a", back.FolderName);
            Assert.Equal(new[] { 5, 3, 12, 40, 77, 2, 1 }, new[] { back.UserId, back.TenantId, back.ProcessId, back.RepositoryId, back.DocumentId, back.VersionNumber, back.DataVersionNumber });
            Assert.Equal("Letter 1.docx", back.DocumentName);
            // A hierarchy item URI is not an object URI, so parsing yields null.
            Assert.Null(ItemURI.ParseObjectUri("nornenia-item://hierarchy=3"));
        }
    }
}
