using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Nornenia.DB;

namespace Nornenia.Archive.Config.Client
{
    /// <summary>
    /// Changes to the archive configuration, as the loader import in RepositoryDB makes them:
    /// archives and archive units are added or changed in memory and written back to the configuration
    /// file (when the service was made with one).
    /// </summary>
    public partial class ConfigurationService
    {
        private readonly object saveSync = new object();

        /// <summary>The units of the archive; an unknown archive id throws ArgumentException.</summary>
        public Archive.Unit[] GetUnits(short archiveId)
        {
            return GetArchiveById(archiveId).Units.ToArray();
        }

        /// <summary>Adds an archive; an archive id or name that is already configured throws InvalidOperationException.</summary>
        public void AddArchive(Archive archive)
        {
            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }
            if (archives.Any(a => a.Id == archive.Id))
            {
                throw new InvalidOperationException(string.Format("Archive id {0} is already configured", archive.Id));
            }
            if (archives.Any(a => string.Equals(a.Name, archive.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new InvalidOperationException(string.Format("Archive name '{0}' is already configured", archive.Name));
            }
            archives.Add(archive);
            Save();
        }

        /// <summary>Replaces the configured archive with the same id by <paramref name="archive"/>, keeping its units when the new one has none.</summary>
        public void ChangeArchive(Archive archive)
        {
            if (archive == null)
            {
                throw new ArgumentNullException(nameof(archive));
            }
            Archive current = GetArchiveById(archive.Id);
            if (!ReferenceEquals(current, archive))
            {
                if (archive.Units == null || archive.Units.Count == 0)
                {
                    archive.Units = current.Units;
                }
                archives[archives.IndexOf(current)] = archive;
            }
            Save();
        }

        /// <summary>
        /// Adds <paramref name="unit"/> to the archive. Its id must be free in that archive. The unit's tables
        /// are left to the caller (<see cref="Config.UnitCreationOptions.SkipCreateTables"/>): the table layout
        /// of an archive unit belongs to the archive server, so creating them here is not supported.
        /// </summary>
        public void CreateUnit(short archiveId, Archive.Unit unit, Config.UnitCreationOptions options, ICreateTable createTable, DBAccess.DBContextLogger context)
        {
            if (unit == null)
            {
                throw new ArgumentNullException(nameof(unit));
            }
            if ((options & Config.UnitCreationOptions.SkipCreateTables) == 0)
            {
                throw new NotSupportedException("Creating the tables of an archive unit is the archive server's job; create the unit with UnitCreationOptions.SkipCreateTables.");
            }
            Archive archive = GetArchiveById(archiveId);
            if (archive.Units.Any(u => u.Id == unit.Id))
            {
                throw new InvalidOperationException(string.Format("Archive unit {0} already exists in archive {1}", unit.Id, archiveId));
            }
            archive.Units.Add(unit);
            Save();
        }

        /// <summary>
        /// The name of a unit table: "&lt;archive schema&gt;_&lt;kind&gt;_&lt;unit id&gt;", kind DOCS for
        /// <see cref="Config.TableType.TABLE_DOCUMENTS"/> and EXTFILES for <see cref="Config.TableType.TABLE_EXTERNAL_FILES"/>.
        /// Unknown archive or unit ids throw ArgumentException. The connection is not needed for the name.
        /// </summary>
        public string GetTableName(short archiveId, short unitId, Config.TableType tableType, DBAccess.DBConnectionLogger con, IDbTransaction trans)
        {
            Archive archive = GetArchiveById(archiveId);
            if (!archive.Units.Any(u => u.Id == unitId))
            {
                throw new ArgumentException(string.Format("Archive unit {0} is not configured in archive {1}", unitId, archiveId), nameof(unitId));
            }
            string kind;
            switch (tableType)
            {
                case Config.TableType.TABLE_DOCUMENTS:
                    kind = "DOCS";
                    break;
                case Config.TableType.TABLE_EXTERNAL_FILES:
                    kind = "EXTFILES";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tableType));
            }
            return string.Format("{0}_{1}_{2}", archive.DBSchema, kind, unitId);
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(ConfigFile))
            {
                return;
            }
            lock (saveSync)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Archive>), new XmlRootAttribute("Archives"));
                string temp = ConfigFile + ".tmp";
                using (FileStream stream = File.Create(temp))
                {
                    serializer.Serialize(stream, archives);
                }
                if (File.Exists(ConfigFile))
                {
                    File.Replace(temp, ConfigFile, null);
                }
                else
                {
                    File.Move(temp, ConfigFile);
                }
            }
        }
    }
}
