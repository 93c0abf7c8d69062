// Stand-in for the archive server (another program) behind Nornenia.Archive.INorneniaArchive.
// The archive client creates it in-process when the setting NorneniaArchive.Server names
// "Nornenia.ArchiveServer.Stub.ArchiveServer, Nornenia.ArchiveServer.Stub". It keeps documents,
// versions, contents, locks and users in the PostgreSQL tables of schema/050_archive_stub.sql and the
// file content in the folder NorneniaArchive.ContentFolder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Nornenia.ArchiveServer.Stub
{
    public partial class ArchiveServer : IArchiveServer
    {
        private static readonly System.Text.RegularExpressions.Regex SchemaName = new System.Text.RegularExpressions.Regex("^[A-Za-z_][A-Za-z0-9_]*$");

        public ArchiveServer(ArchiveClientSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            ConnectionString = settings.GetRequired(ArchiveClientSettings.KeyConnectionString);
            DatabaseType = settings.DatabaseType;
            if (!DatabaseType.IsPostgreSql())
            {
                throw new ConfigurationErrorsException("The archive server stand-in keeps its tables in PostgreSQL only (NorneniaArchive.DatabaseType).");
            }
            Schema = settings.DbSchema;
            if (!SchemaName.IsMatch(Schema))
            {
                throw new ConfigurationErrorsException(string.Format("NorneniaArchive.DbSchema: '{0}' is not a plain schema name.", Schema));
            }
            ContentFolder = Path.GetFullPath(settings.GetRequired(ArchiveClientSettings.KeyContentFolder));
            Directory.CreateDirectory(ContentFolder);
            Location = settings.Location;
        }

        public string ConnectionString { get; private set; }

        public DatabaseType DatabaseType { get; private set; }

        public string Schema { get; private set; }

        public string ContentFolder { get; private set; }

        public short Location { get; private set; }

        /// <summary>The qualified name of a stand-in table, e.g. T("document") = "nornenia.arcstub_document".</summary>
        internal string T(string table)
        {
            return Schema + ".arcstub_" + table;
        }

        /// <summary>A new, open connection to the archive database.</summary>
        public NorneniaDBConnection OpenConnection()
        {
            NorneniaDBConnection con = new NorneniaDBConnection(ConnectionString, DatabaseType);
            try
            {
                con.Open();
            }
            catch
            {
                con.Dispose();
                throw;
            }
            return con;
        }

        public PAUser FindUserByName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }
            using (NorneniaDBConnection con = OpenConnection())
            {
                List<Dictionary<string, object>> rows = Db.Rows(con, null,
                    "SELECT user_id, user_name, tenant_id FROM " + T("user") + " WHERE lower(user_name) = lower(@name)", P.Str("name", userName));
                if (rows.Count == 0 && Db.Scalar(con, null, "SELECT to_regclass(@t)", P.Str("t", Schema + ".nornenia_userref")) != null)
                {
                    // Users the server has not seen yet are taken from the Nornenia user table of the same database.
                    rows = Db.Rows(con, null, "SELECT user_id, user_name, tenant_id FROM " + Schema + ".nornenia_userref"
                        + " WHERE lower(user_name) = lower(@name) AND deleted = 0", P.Str("name", userName));
                }
                if (rows.Count == 0)
                {
                    return null;
                }
                return new PAUser(Db.I(rows[0], "user_id"), Db.S(rows[0], "user_name"), Convert.ToInt32(rows[0]["tenant_id"] ?? 0));
            }
        }

        /// <summary>
        /// Opens a session. A named user is registered (or its name and tenant updated) so that later look-ups
        /// by name find it; a user of the same name under another id is replaced.
        /// </summary>
        public INorneniaArchive Connect(PAUser user, string userMachine, bool rawMode)
        {
            if (user != null)
            {
                if (string.IsNullOrEmpty(user.Name))
                {
                    throw new ArgumentException("An archive user needs a name.", nameof(user));
                }
                using (NorneniaDBConnection con = OpenConnection())
                using (IDbTransaction trans = con.BeginTransaction())
                {
                    Db.Execute(con, trans, "DELETE FROM " + T("user") + " WHERE lower(user_name) = lower(@name) AND user_id <> @id",
                        P.Str("name", user.Name), P.Int("id", user.Id));
                    Db.Execute(con, trans, "INSERT INTO " + T("user") + " (user_id, user_name, tenant_id) VALUES (@id, @name, @tenant)"
                        + " ON CONFLICT (user_id) DO UPDATE SET user_name = EXCLUDED.user_name, tenant_id = EXCLUDED.tenant_id",
                        P.Int("id", user.Id), P.Str("name", user.Name), P.Int("tenant", user.TenantId));
                    trans.Commit();
                }
            }
            return new ArchiveSession(this, user, userMachine, rawMode);
        }

        /// <summary>The stand-in reads archives and units from its tables on every call, so there is nothing to drop.</summary>
        public void ResetConfiguration()
        {
        }
    }
}
