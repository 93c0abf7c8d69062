/*
 * Finds SQL script files on disk for a database type, works out from the database whether each one
 * has run, and runs them one statement at a time with logging. The Find methods build lists from
 * the DB.MSSQL or DB.Oracle folder, or from its Rewrite or Notifications subfolder. They sort each
 * list by the numbers parsed from the file names and keep it in a static per-type cache shared by
 * the whole process. Execution state comes from the systemscriptsexecutions table, read lazily per
 * script or in a batch through one prepared command, and stays cached in each instance until
 * ClearExecutedFlag. GetLines splits a file and fills its placeholders, and Execute then runs each
 * statement and writes a row for it to the same table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using log4net;
using System.Text.RegularExpressions;
using System.Linq;

using static Nornenia.DB.DBAccess;
using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.DB;
using Nornenia.Audit;
using System.Web;



namespace wpcommon
{
	/// <summary>
	/// Implements IComparable so that List.Sort in the Find methods orders scripts by the numbers
	/// parsed from their file names.
	/// </summary>
	public class ConfigurationDBScript : IComparable
	{
		#region-=-=-=-=- CONST -=-=-=-=-

		/// <summary>
		/// Used by PrepareStatementSchema for the archive-unit placeholder when the component id
		/// names a SystemArchiveUnitName member.
		/// </summary>
		public const string DefaultArchiveUnitPrefix = "PAMAU_";

		#endregion CONST

		#region-=-=-=-=- FIELDS -=-=-=-=-

		private FileInfo file;
		/// <summary>
		/// Indicates whether the script has been executed; null - unknown.
		/// </summary>
		protected bool? executed = null;
		/// <summary>
		/// string with execution's timestamps delimited with the newline symbol
		/// </summary>
		protected string executionTimes = string.Empty;

		/// <summary>
		/// Public, and also exposed through Number; both read and write this value, which is parsed
		/// from the file name.
		/// </summary>
		public int number;
		private int subNumber;
		private string name;

		#endregion FIELDS

		#region-=-=-=-=- PROPERTIES -=-=-=-=-

		/// <summary>
		/// Assigns through File rather than the field, so ParseFileName runs and Number, SubNumber
		/// and Name are set as soon as the object exists.
		/// </summary>
		public ConfigurationDBScript(FileInfo file)
		{
			this.File = file;
		}

		/// <summary>
		/// Static caches keyed by database type, one per folder kind (all, Rewrite, Notifications);
		/// every caller in the process shares these lists, and an entry is never replaced once
		/// added.
		/// </summary>
		private static Dictionary<DatabaseType, List<ConfigurationDBScript>> foundDictionaryAll = new Dictionary<DatabaseType, List<ConfigurationDBScript>>();
		private static Dictionary<DatabaseType, List<ConfigurationDBScript>> foundDictionaryRewrite = new Dictionary<DatabaseType, List<ConfigurationDBScript>>();
		private static Dictionary<DatabaseType, List<ConfigurationDBScript>> foundDictionaryNotification = new Dictionary<DatabaseType, List<ConfigurationDBScript>>();


		public FileInfo File
		{
			get
			{
				return file;
			}
			set
			{
				file = value;
				// Every assignment parses the name again, so a new file replaces the sort keys; a
				// null file leaves the old keys in place.
				ParseFileName();
			}
		}

		private void ParseFileName()
		{
			if (file == null)
			{
				return;
			}

			// Not anchored and ignores case: for ins-12345678-03_abc.sql, group 2 gives Number
			// 12345678, group 4 gives SubNumber 3 and group 5 gives Name "_abc" because \w takes
			// the underscore; the leading verb is not stored.
			Regex regEx = new Regex(@"(ins|exe|del|ren)-(\d{8})(-(\d{2}))?(\w*).sql", RegexOptions.IgnoreCase);
			Match m = regEx.Match(file.Name);
			// A name without the pattern leaves group 2 empty and int.Parse then throws, so every
			// file found must follow the pattern.
			Number = int.Parse(m.Groups[2].Value);
			// The sub-number is optional; when absent, Groups[4] is empty and the sub-number is 0,
			// so a name like "ins-20200101.sql" parses without the two-digit "-NN" suffix.
			SubNumber = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
			Name = m.Groups[5].Value;
		}

		/// <summary>
		/// The bare file name, which is also the value that Executed looks up in the filename
		/// column.
		/// </summary>
		public string Id
		{
			get
			{
				if (File != null)
				{
					return file.Name;
				}
				else
				{
					return null;
				}
			}
		}

		public string Filename
		{
			get
			{
				if (File != null)
				{
					return file.FullName;
				}
				else
				{
					return null;
				}
			}
		}

		public bool Executed
		{
			get
			{
				// Lazy: the database is queried only while the flag is null, on a connection
				// opened for this one call; after that the cached value is returned until
				// ClearExecutedFlag.
				if (!executed.HasValue)
				{
					try
					{
						using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
						{
							using (IDataReader reader = dbConn.ExecuteSelect(null, string.Format("SELECT executionTime FROM {0}.systemscriptsexecutions WHERE filename=@FILENAME ORDER BY executionTime", ConfigurationFileManager.NorneniaDbSchema), "FILENAME", File.Name))
							{
								int executionCount = 0;
								executionTimes = string.Empty;

								// Rows come oldest first, so executionTimes lists the timestamps
								// in order, one per line and with no trailing newline; two rows
								// give two stamps joined by one newline.
								while (reader.Read())
								{
									if (executionCount > 0)
									{
										executionTimes += Environment.NewLine;
									}

									executionTimes += reader.GetDateTime(0).ToString("yyyy-MM-dd HH:mm:ss");

									executionCount++;
								}

								if (executionCount == 0)
								{
									executed = false;
								}

								if (executionCount >= 1)
								{
									executed = true;
								}
							}
						}
					}
					catch
					{
						// Any failure, such as a missing table, is recorded as not executed
						// instead of being thrown.
						executed = false;
					}
				}

				return executed.Value;
			}
		}

		/// <summary>
		/// Create command for batch of select calls - for function <see cref="ReadExecutedState(IList{ConfigurationDBScript},bool)"/>
		/// </summary>
		/// <returns>Command</returns>
		public static NorneniaDBCommand CreateCommandReadExecuted(NorneniaDBConnection dbConn, IDbTransaction dbTran = null)
		{
			// Prepared once so that ReadExecutedState can reuse it for every script; FILENAME is
			// its only parameter, which ReadExecuted sets by index 0.
			NorneniaDBCommand dbComm = dbConn.CreateCommand(dbTran);
			dbComm.CommandText = string.Format("SELECT executionTime FROM {0}.systemscriptsexecutions WHERE filename={1} ORDER BY executionTime",
				ConfigurationFileManager.NorneniaDbSchema,
				dbComm.AddParameterInType("FILENAME", System.Data.DbType.AnsiString, 127));
			dbComm.Prepare();

			return dbComm;
		}

		/// <summary>
		/// Not executed scripts from specified list.
		/// </summary>
		/// <param name="scriptList">List of scripts</param>
		/// <returns>List of not executed scripts</returns>
		public static List<ConfigurationDBScript> FindNotExecuted(IList<ConfigurationDBScript> scriptList)
		{
			List<ConfigurationDBScript> listNotExecuted = new List<ConfigurationDBScript>();
			// ReadExecutedState returns true only when every script reads as executed, and then
			// nothing is added; otherwise the flags it filled are checked one by one below.
			if (!ReadExecutedState(scriptList, false))
			{
				//exec or not is determined individually
				for (int iScr = 0; iScr < scriptList.Count; iScr++)
				{
					// With stopOnFirst false every flag is already set, so Executed returns the
					// cached value here without a new query.
					if (!scriptList[iScr].Executed)
					{
						listNotExecuted.Add(scriptList[iScr]);
					}
				}
			}

			return listNotExecuted;
		}

		/// <summary>
		/// Reads from DB into <see cref="executed"/> flag whether scripts have been executed in the past.
		/// </summary>
		/// <param name="scriptList">list of scripts, to which read the State flag</param>
		/// <param name="stopOnFirst">true - stop at the first problem, remaining state flags will be null; 
		/// false - check all scripts and set to false those, whose execution cannot be verified, seal value delegates whether at least one of them</param>
		/// <returns>Whether all input scripts contain state flags</returns>
		public static bool ReadExecutedState(IList<ConfigurationDBScript> scriptList, bool stopOnFirst)
		{
			// Starts true and turns false once any script reads as not executed, because
			// ReadExecuted returns the flag itself and not whether the read succeeded.
			bool result = true;
			using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand dbComm = CreateCommandReadExecuted(dbConn))
				{
					// When the table is missing, every flag is set to false; the loop below then
					// queries nothing, since ReadExecuted skips scripts that already hold a value.
					if (!dbConn.TableExists(ConfigurationFileManager.NorneniaDbSchema, @"systemscriptsexecutions"))
					{
						if (stopOnFirst)
						{
							return false;
						}

						//all DB scripts have not been executed
						for (int iScr = 0; iScr < scriptList.Count; iScr++)
						{
							scriptList[iScr].executed = false;
						}
						result = false;
					}

					for (int iScr = 0; iScr < scriptList.Count; iScr++)
					{
						// Unlike the Executed property, this path does not catch query errors, so
						// they propagate out of this method.
						if (!(scriptList[iScr].ReadExecuted(dbComm)))
						{
							if (stopOnFirst)
							{
								return false;
							}
							else
							{
								result = false;
							}
						}
					}

				}
			}
			return result;
		}

		/// <summary>
		/// Reads from DB into <see cref="executed"/> flag whether the script was executed in the past.
		/// </summary>
		/// <param name="dbComm">opened command to table systemscriptsexecutions - select filename, made by <see cref="CreateCommandReadExecuted"/></param>
		/// <returns>is state successfully read</returns>
		public bool ReadExecuted(NorneniaDBCommand dbComm)
		{
			// Scripts whose flag is already known are not queried, so after ClearExecutedFlag a
			// batch reads only the cleared scripts again.
			if (!executed.HasValue)
			{
				// Overwrites the one parameter of the shared command, so it must be set before
				// ExecuteReader for each script.
				dbComm.SetParamValue(0, File.Name);

				using (IDataReader reader = dbComm.ExecuteReader())
				{
					int executionCount = 0;
					executionTimes = string.Empty;

					while (reader.Read())
					{
						if (executionCount > 0)
						{
							executionTimes += Environment.NewLine;
						}

						executionTimes += reader.GetDateTime(0).ToString("yyyy-MM-dd HH:mm:ss");

						executionCount++;
					}

					if (executionCount == 0)
					{
						executed = false;
					}

					if (executionCount >= 1)
					{
						executed = true;
					}
				}
			}
			// Returns the executed value itself, so false means the script has not run or, in
			// ReadExecutedState, that the table is missing.
			return executed.Value;
		}

		public void ClearExecutedFlag()
		{
			// Only the flag is reset; executionTimes keeps its old text until the next read
			// rebuilds it.
			executed = null;
		}

		public string ExecutionTimes
		{
			get { return executionTimes; }
			set { executionTimes = value; }
		}

		/// <summary>
		/// Number of the script used for sorting
		/// </summary>
		public int Number
		{
			get { return number; }
			set { number = value; }
		}

		/// <summary>
		/// Sub-Number of the script used for sorting
		/// </summary>
		public int SubNumber
		{
			get { return subNumber; }
			set { subNumber = value; }
		}

		/// <summary>
		/// Name of the script
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		#endregion PROPERTIES

		#region-=-=-=-=- METHODS -=-=-=-=-

		/// <summary>
		/// Executes the script in the specified file
		/// </summary>
		public void Execute(DBConnectionLogger dbConn, IDbTransaction dbTran, string schema = null, int? tenantId = null, string componentId = null, string auComponentId = null)
		{
			// The error text returned by the list overload is dropped here; only a
			// DBScriptException from a statement without IgnoreError reaches the caller.
			var lines = GetLines(tenantId, schema, componentId, auComponentId);
			Execute(lines, dbConn, dbTran, schema);
		}

		/// <summary>
		/// Executes the specified statements
		/// </summary>
		/// <returns>error string occured during execution</returns>
		public string Execute(List<ConfigurationDBScriptLine> lines, DBConnectionLogger dbConn = null, IDbTransaction dbTran = null, string schema = null)
		{
			string error = string.Empty;

			// OwnConnection on this context decides below whether each statement is committed
			// inside this method.
			using (DBContextLogger context = ConfigurationFileManager.CreateOrShareConnectionLogger(dbConn, dbTran))
			{
				// Set once on the connection before the loop, so every statement in the script
				// runs under the same timeout of 3600.
				context.Connection.EnsureCommandTimeout(3600);
				for (int iLine = 0; iLine < lines.Count; iLine++)
				{
					using (DBCommandLogger dbComm = context.Connection.CreateCommandLogger(context.Transaction))
					{
						// Blank statements and lines marked not to execute are skipped and get no
						// log row.
						if (string.IsNullOrEmpty(lines[iLine].Statement) || !lines[iLine].Execute)
						{
							continue;
						}

						dbComm.AutoParamPrefix = false;
						dbComm.CommandText = lines[iLine].Statement;

						string dbErrorType;
						try
						{
							int rowsAffecteed = dbComm.ExecuteNonQuery();
							dbErrorType = string.Format("rows affected: {0}", rowsAffecteed);
							// The log row is written on the same connection and transaction, so it
							// commits or rolls back together with the statement.
							LogExecution(context.Connection, context.Transaction, iLine, dbErrorType, lines[iLine].Statement, schema);
							// With its own connection each statement is committed as soon as it
							// succeeds, so a later failure does not undo earlier ones; with a
							// shared transaction the caller decides when to commit.
							if (context.OwnConnection)
							{
								context.Commit();
							}
						}
						catch (Exception ex)
						{
							// Only the outer message and stack trace go into the returned error;
							// details of the inner exception are added later and reach only the
							// log row.
							dbErrorType = "Error message: " + Environment.NewLine;
							dbErrorType += ex.Message + Environment.NewLine;
							dbErrorType += ex.StackTrace + Environment.NewLine;

							// The first error starts the string and later ones are appended, so
							// two ignored failures return both blocks in order.
							if (error == string.Empty)
							{
								error = dbErrorType;
							}
							else
							{
								error += dbErrorType;
							}

							if (ex.InnerException != null)
							{
								dbErrorType += ex.InnerException.Message + Environment.NewLine;
								dbErrorType += ex.InnerException.StackTrace + Environment.NewLine;
							}

							LogExecution(context.Connection, context.Transaction, iLine, dbErrorType, lines[iLine].Statement, schema);
							// A failing statement marked IgnoreError is logged and the loop goes
							// on; any other failure stops the script, and the using blocks dispose
							// the command and the context.
							if (!lines[iLine].IgnoreError)
							{
								throw new DBScriptException(ex.ToString());
							}
						}
					}  // using dbComm
				}
			}
			// Reached only when no statement threw, so a script with ignored errors still counts
			// as executed.
			executed = true;
			return error;
		}

		private void PrepareStatementSchema(string[] lines, string schema, int? tenantId = null, string componentId = null, string auComponentId = null)
		{
			// Works in place on the array from GetLines; null and whitespace-only entries stay
			// unchanged, and every other entry is trimmed and has its placeholders replaced.
			for (int iLine = 0; iLine < lines.Length; iLine++)
			{
				string line = lines[iLine];
				if (line == null)
				{
					continue;
				}
				line = line.Trim();
				if (line == string.Empty)
				{
					continue;
				}

				// A null or empty schema falls back to the configured default schema; the tenant
				// placeholder always gets the default schema.
				string actualSchemaName = string.IsNullOrEmpty(schema) ? ConfigurationFileManager.NorneniaDbSchema : schema;

				line = line.Replace(NorneniaDBConstants.SCHEMA_PREFIX, actualSchemaName).Replace(NorneniaDBConstants.TIENANT_PREFIX, ConfigurationFileManager.NorneniaDbSchema);

				// The component id is upper-cased; without an id the component placeholder stays
				// in the text.
				if (!string.IsNullOrEmpty(componentId))
				{
					line = line.Replace(NorneniaDBConstants.COMPONENT_PREFIX, componentId.ToUpper());
				}


				if (tenantId.HasValue)
				{
					line = line.Replace(NorneniaDBConstants.TENANTID_PREFIX, tenantId.ToString());
				}

				string auPrefix = string.Empty;

				if (!string.IsNullOrEmpty(auComponentId))
				{
					//check if it's core component/archive unit
					SystemArchiveUnitName result;
					// Enum.TryParse is case-sensitive here and also accepts numeric strings, which
					// then count as core units as well.
					if (Enum.TryParse(auComponentId, out result))
					{
						auPrefix = DefaultArchiveUnitPrefix;
					}
				}

				// The archive-unit placeholder has three outcomes: a core unit name gives
				// DefaultArchiveUnitPrefix, any other id gives that id upper-cased ("au1" becomes
				// "AU1"), and no id removes the placeholder.
				if (!string.IsNullOrEmpty(auComponentId) && auPrefix == string.Empty)
				{
					line = line.Replace(NorneniaDBConstants.ARCHIVEUNIT_PREFIX, auComponentId.ToUpper());
				}

				// When the branch above has run, this finds nothing left to replace, so it only
				// acts when auPrefix is set or no id was given.
				line = line.Replace(NorneniaDBConstants.ARCHIVEUNIT_PREFIX, auPrefix);

				lines[iLine] = line;
			}
		}

		public static void ExecutePrepare()
		{
			using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand dbComm = dbConn.CreateCommand(null))
				{
					// A plain select probes the table; any exception from it, not only a missing
					// table, leads to the create branch.
					dbComm.CommandText = string.Format("SELECT executionTime FROM {0}.systemscriptsexecutions", ConfigurationFileManager.NorneniaDbSchema);
					try
					{
						int count = dbComm.ExecuteNonQuery();
					}
					catch
					{
						dbComm.CommandText = string.Format("CREATE TABLE {0}.systemscriptsexecutions(executionId BIGINT NOT NULL IDENTITY(1,1), filename nvarchar(50) NOT NULL, executionTime DATETIME NOT NULL, TENANTID BIGINT NULL)", ConfigurationFileManager.NorneniaDbSchema);
						if (dbConn.IsOracle)
						{
							dbComm.CommandText += @"CREATE SEQUENCE {0}."+ ConfigurationDBSchemaValues.seq_systemscriptsexecutions +@"
								START WITH 1
								INCREMENT BY 1;

							CREATE OR REPLACE TRIGGER {0}.trg_systemscriptsexecut_exec_id
							BEFORE INSERT ON {0}.systemscriptsexecutions
							FOR EACH ROW
							BEGIN
							 SELECT {0}."+ ConfigurationDBSchemaValues.seq_systemscriptsexecutions +@".nextval INTO :new.executionId FROM dual;
							END;";
						}
						else
						{
							dbComm.CommandText += @" CREATE UNIQUE INDEX systemscriptsexecutions_ak1 ON {0}.systemscriptsexecutions(FILENAME);";
						}
						int count = dbComm.ExecuteNonQuery();
					}
				}
			}

		}

		/// <summary>
		/// Parses multistatement sql script into array of statements to be executed.
		/// </summary>
		public List<ConfigurationDBScriptLine> GetLines(int? tenantId = null, string schema = null, string componentId = null, string auComponentId = null)
		{
			string wholeScript = string.Empty;
			using (StreamReader reader = new StreamReader(File.FullName))
			{
				wholeScript = reader.ReadToEnd();
			}

			// An empty file returns null and not an empty list, so callers must handle null.
			if (string.IsNullOrEmpty(wholeScript))
			{
				return null;
			}
			string n = System.Environment.NewLine;

			// All line endings are turned into Environment.NewLine so that the split pattern
			// below, built from the same value, matches whatever endings the file had.
			wholeScript = wholeScript.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", n);

			// A separator line holds only a semicolon for any non-MSSQL type, or only a single
			// space for MSSQL; with Windows endings, "A\r\n;\r\nB" splits into "A" and "B".
			string splitStatement = Nornenia.DB.DatabaseTypeExtension.IsMSSQL(ConfigurationFileManager.NorneniaDbType) ? " " : ";";

			//Split statements
			string[] lines = Regex.Split(wholeScript, n + splitStatement + n);
			// Placeholders are filled before the statements are wrapped, so each
			// ConfigurationDBScriptLine receives the final SQL.
			PrepareStatementSchema(lines, schema, tenantId, componentId, auComponentId);

			List<ConfigurationDBScriptLine> linesList = new List<ConfigurationDBScriptLine>(lines.Length);

			foreach (string line in lines)
			{
				linesList.Add(new ConfigurationDBScriptLine(line));
			}

			return linesList;
		}


		/// <returns>List of execited db scripts</returns>
		public static List<ConfigurationDBScript> FindScriptsExecuted(DatabaseType dbtype)
		{
			// This uses the cached list, so flags set on earlier calls are kept; ReadExecutedState
			// queries only scripts whose flag is still null, and the loop below reads each flag
			// directly.
			List<ConfigurationDBScript> listAll = FindScripts(dbtype);
			List<ConfigurationDBScript> listExecuted = new List<ConfigurationDBScript>();

			bool result = ReadExecutedState(listAll, false);

			foreach (ConfigurationDBScript script in listAll)
			{
				if (script.Executed)
				{
					listExecuted.Add(script);
				}
			}
			return listExecuted;
		}

		/// <summary>
		/// Finds scripts that have never been executed ().
		/// </summary>
		/// <returns>List of not executed db scripts</returns>
		public static List<ConfigurationDBScript> FindScriptsNotExecuted(DatabaseType dbtype, string webDirectory = null)
		{
			// The list comes from the shared cache, so Executed flags that were read before are
			// not refreshed by this call.
			List<ConfigurationDBScript> listAll = FindScripts(dbtype, webDirectory);
			List<ConfigurationDBScript> listNotExecuted = ConfigurationDBScript.FindNotExecuted(listAll);

			return listNotExecuted;
		}

		/// <summary>
		/// Finds scripts that are rewritable (can be executed more often)
		/// </summary>
		public static List<ConfigurationDBScript> FindRewritableObjectsScripts(DatabaseType dbtype, string webDirectory = null)
		{
			// On a cache hit every flag is cleared and read again with one query per script, so
			// the state reflects the table at call time; the same list instance is returned each
			// time.
			if (foundDictionaryRewrite.ContainsKey(dbtype))
			{
				foreach (var script in foundDictionaryRewrite[dbtype])
				{
					script.ClearExecutedFlag();
					var executed = script.Executed;
				}

				return foundDictionaryRewrite[dbtype];
			}

			List<ConfigurationDBScript> foundScriptList = new List<ConfigurationDBScript>();
			// Throws when the DB folder or its Rewrite subfolder cannot be found, and nothing is
			// cached in that case.
			DirectoryInfo dir = FindScriptDirectoryRewritable(dbtype, webDirectory);

			FileInfo[] files = dir.GetFiles("*.sql");
			foreach (FileInfo file in files)
			{
				foundScriptList.Add(new ConfigurationDBScript(file));
			}

			// Sorted by CompareTo, that is by Number and then SubNumber.
			foundScriptList.Sort();

			//# start reading the "executed" state
			foreach (var scr in foundScriptList)
			{
				// Reading Executed here fills every flag before the list goes into the cache.
				var tmp = scr.Executed;
			}

			//# persist to cache
			foundDictionaryRewrite.Add(dbtype, foundScriptList);

			return foundScriptList;
		}

		/// <summary>
		/// Finds notification scripts that are rewritable (can be executed more often).
		/// </summary>
		public static List<ConfigurationDBScript> FindNotificationScripts(DatabaseType dbtype, string webDirectory = null)
		{
			// Same cache-and-refresh pattern as FindRewritableObjectsScripts, applied to the
			// Notifications subfolder.
			if (foundDictionaryNotification.ContainsKey(dbtype))
			{
				foreach (var script in foundDictionaryNotification[dbtype])
				{
					script.ClearExecutedFlag();
					var success = script.Executed;
				}

				return foundDictionaryNotification[dbtype];
			}

			List<ConfigurationDBScript> foundScriptList = new List<ConfigurationDBScript>();
			DirectoryInfo dir = FindScriptDirectoryNotifications(dbtype, webDirectory);

			FileInfo[] files = dir.GetFiles("*.sql");
			foreach (FileInfo file in files)
			{
				foundScriptList.Add(new ConfigurationDBScript(file));
			}

			foundScriptList.Sort();

			//# start reading the "executed" state
			foreach (var scr in foundScriptList)
			{
				var tmp = scr.Executed;
			}

			//# persist to cache
			foundDictionaryNotification.Add(dbtype, foundScriptList);

			return foundScriptList;
		}

		/// <summary>
		/// Finds all scripts in active directory
		/// </summary>
		public static List<ConfigurationDBScript> FindScripts(DatabaseType dbtype, string webDirectory = null)
		{
			// Keyed by database type alone, so webDirectory only takes effect on the first call
			// for a type; flags on a cached list are not cleared here.
			if (foundDictionaryAll.ContainsKey(dbtype))
			{
				return foundDictionaryAll[dbtype];
			}
			List<ConfigurationDBScript> foundScriptList = new List<ConfigurationDBScript>();
			DirectoryInfo scriptDirectory = FindScriptDirectory(dbtype, webDirectory);

			// Takes only files directly inside the DB folder; the Rewrite and Notifications
			// subfolders are not searched.
			FileInfo[] files = scriptDirectory.GetFiles("*.sql");
			foreach (FileInfo file in files)
			{
				foundScriptList.Add(new ConfigurationDBScript(file));
			}

			foundScriptList.Sort();

			foundDictionaryAll.Add(dbtype, foundScriptList);

			return foundScriptList;
		}


		private static DirectoryInfo FindScriptDirectoryRewritable(DatabaseType dbtype, string webDirectory = null)
		{
			DirectoryInfo binDirectory = FindScriptDirectory(dbtype, webDirectory);

			// Searches the whole tree below the DB folder and takes the first match, so which
			// Rewrite folder is returned depends on enumeration order when there are several.
			DirectoryInfo[] foundDirectories = binDirectory.GetDirectories("Rewrite", SearchOption.AllDirectories);
			if (foundDirectories.Length == 0)
			{
				throw new Exception(string.Format("No subdirectory named Rewrite was found in directory {0}.", binDirectory.FullName));
			}
			return foundDirectories[0];
		}

		private static DirectoryInfo FindScriptDirectoryNotifications(DatabaseType dbtype, string webDirectory = null)
		{
			DirectoryInfo binDirectory = FindScriptDirectory(dbtype, webDirectory);

			DirectoryInfo[] foundDirectories = binDirectory.GetDirectories("Notifications", SearchOption.AllDirectories);
			if (foundDirectories.Length == 0)
			{
				throw new Exception(string.Format("No subdirectory named Notifications was found in directory {0}.", binDirectory.FullName));
			}
			return foundDirectories[0];
		}


		public static DirectoryInfo FindScriptDirectory(DatabaseType dbtype, string webDirectory = null)
		{
			DirectoryInfo appDirectory = null;
			// Without webDirectory the application root comes from the current HTTP request, so
			// this path needs HttpContext.Current; either way the search starts one level above
			// that root.
			if (string.IsNullOrEmpty(webDirectory))
			{
				appDirectory = Directory.GetParent(HttpContext.Current.Server.MapPath("~").TrimEnd('\\'));
			}
			else
			{
				appDirectory = Directory.GetParent(webDirectory.TrimEnd('\\'));
			}



			string dbDirname = string.Empty;
			if (dbtype.IsMSSQL())
			{
				dbDirname = "DB.MSSQL";
			}
			else if (dbtype.IsOracle())
			{
				dbDirname = "DB.Oracle";
			}

			//looking for binDirectory
			DirectoryInfo[] foundDirectories = appDirectory.GetDirectories(dbDirname, SearchOption.AllDirectories);
			// Only candidates with exactly one direct child folder named Rewrite count:
			// a\DB.MSSQL\Rewrite next to b\DB.MSSQL without one leaves a single match, while two
			// folders that both have Rewrite throw.
			List<DirectoryInfo> directoriesWhichContainsCorrectSubFolders = foundDirectories.Where(c => c.GetDirectories("Rewrite").Length == 1).ToList();

			if (directoriesWhichContainsCorrectSubFolders.Count > 1)
			{
				throw new Exception($"There are more [{dbDirname}] in the directory {appDirectory.FullName} [filter: directories which contains subfolder: Rewrite]");
			}
			else if (directoriesWhichContainsCorrectSubFolders.Count == 0)
			{
				throw new Exception($"Cannot find directory [{dbDirname}] in the directory {appDirectory.FullName} [filter: directories which contains subfolder: Rewrite]");
			}


			if (directoriesWhichContainsCorrectSubFolders != null) if (directoriesWhichContainsCorrectSubFolders.Count == 1)
				{
					return directoriesWhichContainsCorrectSubFolders[0];
				}

			return null;
		}

		public static void CheckOracleDatabaseRights()
		{
			// Every other database type returns without any check.
			if (ConfigurationFileManager.NorneniaDbType.IsOracle())
			{
				List<string> requiredRights = new List<string>();
				requiredRights.Add("CREATE SESSION");
				requiredRights.Add("CREATE TABLE");
				requiredRights.Add("CREATE SEQUENCE");
				requiredRights.Add("CREATE VIEW");
				requiredRights.Add("CREATE USER");
				requiredRights.Add("CREATE PROCEDURE");
				requiredRights.Add("CREATE ROLE");
				requiredRights.Add("ALTER ANY ROLE");
				requiredRights.Add("ALTER ANY TABLE");
				requiredRights.Add("ALTER ANY PROCEDURE");
				requiredRights.Add("SELECT ANY TABLE");
				requiredRights.Add("CREATE TRIGGER");
				requiredRights.Add("CREATE SYNONYM");
				

				List<string> foundRights = new List<string>();

				bool incorrectRightsFound = false;
				string errorMessage = string.Empty;
				try
				{
					using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
					{
						// user_sys_privs lists only privileges granted directly to the connected
						// user, so a privilege held only through a role counts as missing.
						using (IDataReader reader = con.ExecuteSelect(null, @"select privilege from user_sys_privs"))
						{
							while (reader.Read())
							{
								foundRights.Add(reader.GetString(0).Trim());
							}
						}
					}
				}
				catch(Exception ex)
				{
					throw new Exception("Can not read current user rights (query: 'select privilege from user_sys_privs').", ex);
				}

				errorMessage = "These rights are missing: ";

				for (int i = 0; i < requiredRights.Count; i++)
				{
					// An exact, case-sensitive match on the trimmed names; if two are missing, the
					// message is the prefix, one name, a newline and then the other name.
					if (!foundRights.Contains(requiredRights[i]))
					{
						if (incorrectRightsFound)
						{
							errorMessage += Environment.NewLine;
						}
						errorMessage += requiredRights[i];
						incorrectRightsFound = true;
					}
				}

				if (incorrectRightsFound)
				{
					throw new Exception(errorMessage);
				}
			}
		}
		#region IComparable Members

		/// <summary>
		/// Orders by Number and then SubNumber, so ins-12345678-02 sorts after ins-12345678
		/// (SubNumber 0); Name and prefix are ignored and List.Sort is not stable, so equal keys
		/// have no fixed order; this instance sorts after any argument that is not a script.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is ConfigurationDBScript)
			{
				ConfigurationDBScript sc = (ConfigurationDBScript)obj;
				if (this.Number == sc.Number)
				{
					return this.SubNumber.CompareTo(sc.SubNumber);
				}
				else
				{
					return this.Number.CompareTo(sc.Number);
				}
			}
			return 1;
		}

		#endregion IComparable Members

		/// <summary>
		/// Inserts one row per attempted statement into systemscriptsexecutions in the given or
		/// default schema; line is the zero-based index in the split list, and EXECUTIONTIME uses
		/// local time.
		/// </summary>
		private void LogExecution(NorneniaDBConnection dbconn, IDbTransaction dbTran, int line, string dbResult, string query, string schema = null)
		{
			dbconn.ExecuteInsert(dbTran, schema ?? ConfigurationFileManager.NorneniaDbSchema, @"systemscriptsexecutions", new object[] {
				"NUMBER", Number,
				"SUBNUMBER", SubNumber,
				"NAME", Name,
				"LINE", line,
				"EXECUTIONTIME", DateTime.Now,
				"DBRESULT", dbResult,
				"QUERY", query
			});
		}

		#endregion METHODS
	}

}
