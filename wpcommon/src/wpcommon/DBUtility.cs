/*
 * Builds SQL fragments that differ between SQL Server and Oracle. The properties pick their text
 * from ConfigurationFileManager.NorneniaDbType on first use and cache it in a static field, so
 * later changes to the database type are not seen. GetListConditionForIN instead decides on each
 * call from the given connection. It produces inline text for SQL Server and an Oracle array
 * parameter otherwise.
 */
using System;
using System.Linq;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia;

namespace wpcommon
{
	public partial class DBUtility
	{
		/// <summary>
		/// Null means not yet computed. It stays null, and is retried on every read, when the type
		/// is neither SqlClient nor Oracle.
		/// </summary>
		private static String sParameterPrefix=null;
		public static string ParameterPrefix
		{
			get {
				if (sParameterPrefix == null)
				{
                    if (ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.SqlClient)
                    {
                        sParameterPrefix = "@";
                    }
                    else if (ConfigurationFileManager.NorneniaDbType.IsOracle())
					{
                        sParameterPrefix = ":";
					}

				}
				return sParameterPrefix;
			}
		}
        /// <summary>
        /// The concatenator has no such gap: every non-Oracle type gets "+".
        /// </summary>
        private static String sStringConcatenator = null;
        public static string StringConcatenator
        {
            get
            {
                if (sStringConcatenator == null)
                {
                    if (ConfigurationFileManager.NorneniaDbType.IsOracle())
                            sStringConcatenator = "||";
                    else
                        sStringConcatenator = "+";
                }
                return sStringConcatenator;
            }
        }
		/// <summary>
		/// SQL Server limits rows with a "top 1 " prefix after select, while Oracle uses Rownum1 in
		/// the where clause. Each is empty on the other database, so one query text can include
		/// both and get only the fragment its database needs.
		/// </summary>
		private static String sTop1=null;
		public static string Top1
		{
			get
			{
				if (sTop1 == null)
				{
                    if (ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.SqlClient)
                    {
                        sTop1 = "top 1 ";
                    }
                    else if (ConfigurationFileManager.NorneniaDbType.IsOracle())
					{
                        sTop1 = "";
					}
				}
				return sTop1;
			}
		}
        private static string sRownum1 = null;
        public static string Rownum1
        {
            get {
                if (sRownum1 == null)
                {
                    if (ConfigurationFileManager.NorneniaDbType == DatabaseType.SqlClient)
                        sRownum1 = "";
                    else if (ConfigurationFileManager.NorneniaDbType.IsOracle())
                            sRownum1 = "and rownum=1";
                }
                return sRownum1;
                
            }
        }
        /// <summary>
        /// For SQL Server, strings are quoted with embedded quotes doubled, e.g. {"a","O'b"} gives
        /// 'a', 'O''b'. Numbers are comma-joined, e.g. {1,2,3} gives 1,2,3.
        /// </summary>
        public static String GetListConditionForIN<T>(NorneniaDBConnection connection, System.Data.IDbTransaction transaction, T[] ids)
        {
            if (connection.IsMSSQL)
            {
                if (typeof(T) == typeof(string))
                    return "'" + String.Join("', '", ids.Select(id => Convert.ToString(id).Replace("'", "''"))) + "'";

                if ((typeof(T) == typeof(int)) || (typeof(T) == typeof(long)))
                {
                    // More than 5000 int or long ids switch to a subselect over the schema's table
                    // function, applied to the joined ids. Unlike the other results, this text
                    // already starts with the In keyword.
                    if (ids.Length > 5000)
                    {
                        return $"In (SELECT * FROM {ConfigurationFileManager.NorneniaDbSchema}.table({string.Join(",", ids)}))";
                    }

                }

                return String.Join(",", ids);
            }

            //for the rest of databases...
            System.Data.DbType parType = (typeof(T) == typeof(string)) ? System.Data.DbType.AnsiString : NorneniaDBConnection.DBTypeFromType(typeof(T));
            return connection.OracleMakeArrayParameter<T>(transaction, ConfigurationFileManager.NorneniaDbSchema, parType, ids);
        }
	}
}
