using System;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using Cryptography;
using Nornenia.Config;
using Nornenia.DB;

namespace Nornenia.Archive
{
    /// <summary>
    /// The archive definitions of an installation (Nornenia.config or the application's own
    /// configuration file):
    /// <code>
    /// &lt;NorneniaConfigSection defaultArchive="1" jobManagerUrl="..."&gt;
    ///   &lt;archives&gt;
    ///     &lt;add id="1" name="SYSTEM" dbType="PostgreSql" dbScheme="dbo" tenantId="0" status="Active"
    ///          connectionString="Host=127.0.0.1;Database=nornenia;Username=nornenia" cryptedPassword="..." /&gt;
    ///   &lt;/archives&gt;
    /// &lt;/NorneniaConfigSection&gt;
    /// </code>
    /// </summary>
    [NorneniaConfigSectionName("NorneniaConfigSection")]
    public partial class NorneniaConfigSection : NorneniaConfigSectionBase
    {
        /// <summary>Id of the default (system) archive; 0 when none is named.</summary>
        [ConfigurationProperty("defaultArchive", IsRequired = false, DefaultValue = (short)0)]
        public short defaultArchive
        {
            get { return (short)this["defaultArchive"]; }
            set { this["defaultArchive"] = value; }
        }

        /// <summary>Address of the job manager service; null when not configured.</summary>
        [ConfigurationProperty("jobManagerUrl", IsRequired = false)]
        public string JobManagerUrl
        {
            get { return (string)this["jobManagerUrl"]; }
            set { this["jobManagerUrl"] = value; }
        }

        [ConfigurationProperty("archives", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ArchiveCollection))]
        public ArchiveCollection archives
        {
            get { return (ArchiveCollection)this["archives"]; }
            set { this["archives"] = value; }
        }

        protected internal override bool ReplacePasswordsWithCrypted()
        {
            bool changed = false;
            foreach (Archive archive in archives)
            {
                changed |= archive.ReplacePasswordWithCrypted();
            }
            return changed;
        }

        /// <summary>
        /// The archives in file order. Ids need not be unique; the Find methods return the first
        /// match.
        /// </summary>
        public partial class ArchiveCollection : ConfigurationElementCollection<Archive>
        {
            public Archive FindById(int id)
            {
                return this.FirstOrDefault(a => a.id == id);
            }

            /// <summary>Name comparison ignores case.</summary>
            public Archive FindByName(string name)
            {
                return this.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// One archive: its id and name, and the database that holds it.
        /// </summary>
        public partial class Archive : ConfigurationElementForCollection
        {
            /// <summary>How the files of an archive unit are kept.</summary>
            public enum StorageType
            {
                PERSISTENT = 0,
            }

            [ConfigurationProperty("id", IsRequired = true)]
            public short id
            {
                get { return (short)this["id"]; }
                set { this["id"] = value; }
            }

            [ConfigurationProperty("name", IsRequired = true)]
            public string name
            {
                get { return (string)this["name"]; }
                set { this["name"] = value; }
            }

            /// <summary>
            /// Engine name as in <see cref="DatabaseType"/>, any of its spellings, case ignored.
            /// </summary>
            [ConfigurationProperty("dbType", IsRequired = true)]
            public string dbTypeName
            {
                get { return (string)this["dbType"]; }
                set { this["dbType"] = value; }
            }

            /// <summary>Throws ConfigurationErrorsException for a name that is no database type.</summary>
            public DatabaseType dbType
            {
                get
                {
                    DatabaseType result;
                    if (string.IsNullOrWhiteSpace(dbTypeName) || int.TryParse(dbTypeName, out _) || !Enum.TryParse(dbTypeName.Trim(), true, out result))
                    {
                        throw new ConfigurationErrorsException(string.Format("Archive {0} ({1}): unknown dbType '{2}'.", id, name, dbTypeName));
                    }
                    return result;
                }
                set { dbTypeName = value.ToString(); }
            }

            /// <summary>Schema (owner) of the archive tables.</summary>
            [ConfigurationProperty("dbScheme", IsRequired = false, DefaultValue = "")]
            public string dbScheme
            {
                get { return (string)this["dbScheme"]; }
                set { this["dbScheme"] = value; }
            }

            [ConfigurationProperty("tenantId", IsRequired = false, DefaultValue = 0)]
            public int TenantId
            {
                get { return (int)this["tenantId"]; }
                set { this["tenantId"] = value; }
            }

            [ConfigurationProperty("status", IsRequired = false, DefaultValue = ComponentStatus.Active)]
            public ComponentStatus Status
            {
                get { return (ComponentStatus)this["status"]; }
                set { this["status"] = value; }
            }

            /// <summary>Connection string of the archive database, without or with a password.</summary>
            [ConfigurationProperty("connectionString", IsRequired = true)]
            public string connectionString
            {
                get { return (string)this["connectionString"]; }
                set { this["connectionString"] = value; }
            }

            /// <summary>Plain password; replaced by <see cref="cryptedPassword"/> when the loader is asked to.</summary>
            [ConfigurationProperty("password", IsRequired = false, DefaultValue = "")]
            public string password
            {
                get { return (string)this["password"]; }
                set { this["password"] = value; }
            }

            /// <summary>Password encrypted with <see cref="Crypter"/>.</summary>
            [ConfigurationProperty("cryptedPassword", IsRequired = false, DefaultValue = "")]
            public string cryptedPassword
            {
                get { return (string)this["cryptedPassword"]; }
                set { this["cryptedPassword"] = value; }
            }

            /// <summary>
            /// The connection string with the password filled in: the encrypted password when given,
            /// else the plain one; with neither, the connection string as configured.
            /// </summary>
            public string MakeConnectionString()
            {
                string pwd = !string.IsNullOrEmpty(cryptedPassword) ? Crypter.decrypt(cryptedPassword) : password;
                if (string.IsNullOrEmpty(pwd))
                {
                    return connectionString;
                }

                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                builder["Password"] = pwd;
                return builder.ConnectionString;
            }

            internal bool ReplacePasswordWithCrypted()
            {
                if (string.IsNullOrEmpty(password))
                {
                    return false;
                }
                cryptedPassword = Crypter.encrypt(password);
                password = string.Empty;
                return true;
            }
        }
    }
}
