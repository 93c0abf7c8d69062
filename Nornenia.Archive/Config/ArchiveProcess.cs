/*
 * Models archive processes read from the processes table, together with the numbered parameter ids
 * that belong to each one. Query rows arrive as column-name dictionaries, and FromRow maps each
 * one to an ArchiveProcess. ArchiveProcessCollection runs a source delegate again on every
 * enumeration or ToArray call, while GetByID issues its own single-row query. Each process owns a
 * ProcessParameters set built with object type "P" and a delegate that reads ProcessID, so the set
 * uses whatever id the process has at the time. Save only updates a row that already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>The parameter ids of a process.</summary>
    public partial class ProcessParameters : ArchiveParameterSet
    {
        /// <summary>
        /// Takes the id as a delegate rather than a value, so the base set can read the owner's id
        /// after it has been assigned instead of a 0 captured at construction.
        /// </summary>
        public ProcessParameters(Func<int> processId)
            : base("P", processId)
        {
        }

        /// <summary>
        /// Each getter returns a fixed parameter number (1 to 26) that keys a setting in the
        /// process set; repository numbers start at 101 and tenant ones at 201.
        /// </summary>
        public int ArchiveActiveEnabledParamId => 1;
        public int ArchiveFileStore => 2;
        public int ArchiveDefaultFileGroup => 3;
        public int CheckInAllowTaskProcessesParameterId => 4;
        public int CheckInDeleteTemporaryFilesParameterId => 5;
        public int HideConfValuesAndNotesParameterId => 6;
        public int ShowOnlyLatestDataVersionParameterId => 7;
        public int FTSNumLicenserParameterId => 8;
        public int NumOfKeywords => 9;
        public int FTSSearchTimeOutParameterId => 10;
        public int AllowSearchOnCVParameterId => 11;
        public int SearchStringMode => 12;
        public int NumHitsPrPageParameterId => 13;
        public int ShowOnlyLatestDocParameterId => 14;
        public int SortingOnKeywordParameterId => 15;
        public int SortingOnKeywordTypeParameterId => 16;
        public int AllowSearchOnConfParameterId => 17;
        public int CompactTreeViewParameterId => 18;
        public int EnableFolderBasedSecurityParameterId => 19;
        public int UseArchiveActiveDurationParamId => 20;
        public int ArchiveDurationDaysParamId => 21;
        public int ArchiveDurationHoursParamId => 22;
        public int UseArchiveActiveMonthsParamId => 23;
        public int ArchiveMonthsOptionParamId => 24;
        public int ArchiveMonthsParamId => 25;
        public int UseArchiveActiveTimeParamId => 26;
    }

    /// <summary>A process of the archive (row of PROCESSES): name, position, tenant and its parameters.</summary>
    public partial class ArchiveProcess
    {
        public ArchiveProcess()
        {
            // The lambda reads ProcessID when it is invoked, not now. At this point ProcessID is
            // still 0, and FromRow's object initializer assigns it only after this constructor
            // returns.
            parameters = new ProcessParameters(() => ProcessID);
        }

        public int ProcessID { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public int TenantId { get; set; }
        public int UserId { get; set; }

        /// <summary>The process parameters (the name is lower case in the callers).</summary>
        public ProcessParameters parameters { get; }

        /// <summary>
        /// Reads the column names used by the SELECTs in ArchiveProcessCollection; tenantlinkid and
        /// userlinkid fill TenantId and UserId.
        /// </summary>
        internal static ArchiveProcess FromRow(Dictionary<string, object> row)
        {
            return new ArchiveProcess
            {
                ProcessID = ArchiveConfigDb.Int(row, "id"),
                Name = ArchiveConfigDb.Str(row, "name"),
                Position = ArchiveConfigDb.Int(row, "position"),
                TenantId = ArchiveConfigDb.Int(row, "tenantlinkid"),
                UserId = ArchiveConfigDb.Int(row, "userlinkid"),
            };
        }

        /// <summary>Writes name and position to the process row.</summary>
        public void Save()
        {
            // An id of 0 or less means the object did not come from a row, so the method throws
            // instead of running the UPDATE. Only name and position are written; tenant and user
            // stay as stored.
            if (ProcessID <= 0)
                throw new InvalidOperationException("A process is created by the administration (CreateProcess), not by the archive.");
            ArchiveConfigDb.Execute("UPDATE processes SET name = @name, position = @position WHERE id = @id",
                "name", Name, "position", Position, "id", ProcessID);
        }

        public override string ToString()
        {
            // For example, id 3 with name Intake gives "3:Intake".
            return ProcessID + ":" + Name;
        }
    }

    /// <summary>The processes of an archive, read from PROCESSES.</summary>
    public partial class ArchiveProcessCollection : IEnumerable<ArchiveProcess>
    {
        /// <summary>
        /// Invoked anew on every enumeration, so each pass reads the table again rather than
        /// reusing earlier rows.
        /// </summary>
        private readonly Func<IEnumerable<ArchiveProcess>> _all;

        /// <summary>
        /// Default source: every process, ordered by position, with id breaking ties between equal
        /// positions.
        /// </summary>
        public ArchiveProcessCollection()
            : this(() => ArchiveConfigDb.Rows("SELECT id, name, position, tenantlinkid, userlinkid FROM processes ORDER BY position, id").Select(ArchiveProcess.FromRow))
        {
        }

        /// <summary>
        /// Lets a caller narrow the source; ArchiveRepository.Processes passes one limited to a
        /// single id.
        /// </summary>
        public ArchiveProcessCollection(Func<IEnumerable<ArchiveProcess>> all)
        {
            _all = all;
        }

        /// <summary>The process with this id (as text), or null.</summary>
        public ArchiveProcess GetByID(string id)
        {
            // Null or non-numeric text such as "abc" returns null without a query. This lookup
            // goes straight to the table and does not use the collection's source delegate.
            if (!int.TryParse(id, out int processId))
                return null;
            return ArchiveConfigDb.Rows("SELECT id, name, position, tenantlinkid, userlinkid FROM processes WHERE id = @id", "id", processId)
                .Select(ArchiveProcess.FromRow).FirstOrDefault();
        }

        public ArchiveProcess[] ToArray()
        {
            // Each call materializes one fresh read of the source.
            return _all().ToArray();
        }

        public IEnumerator<ArchiveProcess> GetEnumerator()
        {
            return _all().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
