using System.Data;

namespace Ixvavik {
    /// <summary>
    /// Helper class for working with table extension properties.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{RepositoryID} {RepositoryName} {ArchiveName} {ArchiveUnitName}")]
    public class TableInfo {
        private DataTable table;

        /// <summary>
        /// Wrap an existing table to get access to properties.
        /// </summary>
        /// <param name="t"></param>
        public TableInfo(DataTable t) {
            // The wrapped table is not copied, so setters write to its ExtendedProperties.
            this.table = t;
        }

        /// <summary>
        /// Alternative method for creating new TableInfo instances.
        /// </summary>
        public static TableInfo From(DataTable t) {
            return new TableInfo(t);
        }

        public int RepositoryID {
            // Reads the "RepositoryIDOld" key. Convert.ToInt32 turns a missing (null) entry into
            // 0.
            get { return System.Convert.ToInt32(table.ExtendedProperties["RepositoryIDOld"]); }
            set { table.ExtendedProperties["RepositoryIDOld"] = value; }
        }

        /// <summary>
        /// Map to DataTable.ExtendedProperties["RepositoryName"]
        /// </summary>
        public string RepositoryName {
            // A direct cast, so a non-string value throws and a missing key gives null.
            get { return (string) table.ExtendedProperties["RepositoryName"]; }
            set { table.ExtendedProperties["RepositoryName"] = value; }
        }

        /// <summary>
        /// Map to DataTable.ExtendedProperties["ArchiveUnitName"]
        /// </summary>
        public string ArchiveUnitName {
            get { return (string) table.ExtendedProperties["ArchiveUnitName"]; }
            set { table.ExtendedProperties["ArchiveUnitName"] = value; }
        }

        /// <summary>
        /// Map to DataTable.ExtendedProperties["ArchiveName"]
        /// </summary>
        public string ArchiveName {
            get { return (string) table.ExtendedProperties["ArchiveName"]; }
            set { table.ExtendedProperties["ArchiveName"] = value; }
        }

        /// <summary>
        /// Parsed from DataTable.ExtendedProperties["LevelName"]
        /// </summary>
        public int LevelID {
            // LevelName is split on '~'. The third part is the level, as in "x~5~12" giving 12.
            // Fewer than three parts throws IndexOutOfRangeException, and a missing key throws
            // NullReferenceException.
            get { return System.Convert.ToInt32(((string) table.ExtendedProperties["LevelName"]).Split('~')[2]); }
        }

		/// <summary>
		/// Parsed from DataTable.ExtendedProperties["LevelName"]
		/// </summary>
		public int HierarchyID {
			// The second part of the same split is the hierarchy, so "x~5~12" gives 5.
			get { return System.Convert.ToInt32(((string) table.ExtendedProperties["LevelName"]).Split('~')[1]); }
		}

		/// <summary>
		/// Map to DataTable.ExtendedProperties["AclID"]
		/// Defaults to -1 if missing.
		/// </summary>
		public int AclID {
			get {
				// The value is stored as a string, so a non-string value makes the cast throw.
				var val = (string) table.ExtendedProperties["AclID"];
				if (!string.IsNullOrEmpty(val))
					return System.Convert.ToInt32(val);
				return -1;
			}
		}

        public int TotalRowCount {
            // A missing value gives 0.
            get { return System.Convert.ToInt32(table.ExtendedProperties["TotalRowCount"]); }
        }
    }
}
