using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Nornenia.API;
using Nornenia.Archive.Common;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using workplace;
using System.Data;
using log4net;

namespace wpcommon
{
    /// <summary>
    /// LocalizationUtilityDB class, Database extension for the java/.net class LocalizationUtility
    /// </summary>
    public class LocalizationUtilityDB
    {
        //
        // New translation process
        //

        /// <summary>
        /// Main logger for the class LocalizationUtilityDB
        /// </summary>
        new private static readonly ILog Logger = LogManager.GetLogger(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(22177));
        private const string AreaInCacheKeyPrefix = "LOCAREA:";
        private const string IDInCacheKeyPrefix = "LOCID:";
        //sliding experiation in minutes
        private const double _cacheForSpecifiedQueryResult = 10;

        /// <summary>
        /// Returns string or current thread CurrentUICulture.Name if string is empty
        /// </summary>
        /// <param name="nativeName"></param>
        /// <returns></returns>
        public static string DefaultIfEmpty(string nativeName)
        {
            // This returns the full UI culture name, for example "de-AT", not the two-letter code.
            if (string.IsNullOrEmpty(nativeName))
            {
                nativeName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            }
            return nativeName;
        }

        /// <summary>
        /// Gets all localizations strings from database and puts them into the Nornenia static dictionary.
        /// </summary>
        public static void GetLocalizations()
        {
            // The in-memory dictionary is filled only when custom localization is enabled.
            // Otherwise it is left as it is.
            if (!ConfigurationFileManager.CustomLocalization)
            {
                return;
            }

            // Cleared first so that rows deleted in the database do not survive the reload. Until
            // the loop finishes, readers see a partial set.
            LocalizationUtility.localizedCaptions.Clear();
            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand comm = connection.CreateCommand())
            {
                comm.CommandText =
                    string.Format(
                        @"
SELECT l.PMI_ID, l.PML_AREA,  l.PML_NATIVE_LANG, l.PML_TEXT
FROM {0}PMPL_AP_TEXTS l",
                        ConfigurationFileManager.NorneniaDbSchema);


                using (IDataReader reader = comm.ExecuteReader())
                {
                    int ordinalID = reader.GetOrdinal("PMI_ID");
                    int ordinalTwoLetterISOLanguageName = reader.GetOrdinal("PML_NATIVE_LANG");
                    int ordinalValue = reader.GetOrdinal("PML_TEXT");
                    while (reader.Read())
                    {
                        // The key has the form "id:language", e.g. "42:de".
                        string key = DBAccess.ConvertValue<int>(reader, ordinalID) + ":" + DBAccess.GetValue<string>(reader, ordinalTwoLetterISOLanguageName);
                        var value = DBAccess.GetValue<string>(reader, ordinalValue);
                        // If the same key occurs twice, the last row read wins.
                        LocalizationUtility.localizedCaptions.AddOrUpdate(key, value, (k, v) => value);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes localization for specific guid (id).
        /// Guid is removed from database.
        /// </summary>
        /// <param name="guid">Guid to delete</param>
        public static void DeleteLocalization(int guid)
        {
            // Ids of zero or below are ignored without touching the database.
            if (guid <= 0)
            {
                return;
            }

            using (NorneniaDBConnection dbconn = ConfigurationFileManager.NorneniaDbConnection)
            {
                DeleteLocalization(dbconn, null, guid);
            }
        }

        /// <summary>
        /// Deletes localization for specific guid (id).
        /// Guid is removed from database.
        /// </summary>
        /// <param name="dbconn">Opened connection to database on which this operation can join. Can be null</param>
        /// <param name="tx">Running transaction on database on which this operation can join. Can be null</param>
        /// <param name="guid">Guid to delete</param>
        public static void DeleteLocalization(NorneniaDBConnection dbconn, IDbTransaction tx, int guid)
        {
            if (guid <= 0)
            {
                return;
            }

            Dictionary<string, object> criteria = new Dictionary<string, object>();
            criteria.Add("PMI_ID", guid);

            using (var delete = new NorneniaDBCommandBuilder.Delete(dbconn, tx,
                ConfigurationFileManager.NorneniaDbSchemaDot + "PMPL_AP_TEXTS", criteria))
            {
                int rows = delete.Execute();
            }
        }

        /// <summary>
        /// Delete all localization in specific area for language - not just for one id.
        /// id is removed from database, server cache (for all areas) content is invaled and
        /// id is removed from Nornenia static dictionary.
        /// if language parameter is empty, all localizations in all languages that we delete with this area are removed from server cache and static dictionary.
        /// </summary>
        /// <param name="area">e.g. "WPAP_ESTABLISH"</param>
        /// <param name="language">Two letter ISO language code, e.g. en, de, cs</param>
        /// <param name="connection">If caller is in transaction, it is necessary to set NorneniaDBConnection to make this operation in it, otherwise this operation wont be commited</param>
        /// <param name="transaction">If caller is in transaction, it is necessary to set it here to make this operation in it, otherwise this operation wont be commited</param>
        public static void LocalizationDelete(string area, string language, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(area))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(17761));
            }
            // With a caller's connection, the work runs inside the caller's transaction through an
            // external context. Otherwise the context owns a fresh connection.
            bool shareConnection = connection != null;
            bool deleteAllLang = string.IsNullOrEmpty(language);
                using (DBContext db = shareConnection ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection))
                using (NorneniaDBCommand commandSelectLangAndIDs = db.Connection.CreateCommand(db.Transaction))
                using (NorneniaDBCommand commandDelete = db.Connection.CreateCommand(db.Transaction))
                using (NorneniaDBCommand commandSelectIDAfterDelete = db.Connection.CreateCommand(db.Transaction))
                {
                    List<string> langCodes = new List<string>();
                    List<int> ids = new List<int>();

                    //first get all IDs and pairs LANG + ID for each ID
                    commandSelectLangAndIDs.CommandText = string.Format(
                        @"SELECT PML_NATIVE_LANG, PMI_ID
  FROM {0}PMPL_AP_TEXTS
WHERE PML_AREA=" + commandSelectLangAndIDs.AddParameterIn("PML_AREA", DbType.AnsiString, area)
                ,
                        ConfigurationFileManager.NorneniaDbSchemaDot);

                    if (!deleteAllLang)
                    {
                        langCodes.Add(language);
                        commandSelectLangAndIDs.CommandText += string.Format(" and PML_NATIVE_LANG = {0}", commandSelectLangAndIDs.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language));
                    }
                    using (IDataReader rd = commandSelectLangAndIDs.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            if (deleteAllLang)
                            {
                                string langCode = DBAccess.GetValue<string>(rd, 0);
                        // The language and id lists are kept free of duplicates so each cache key
                        // is removed once per pass.
                        if (!langCodes.Contains(langCode))
                                {
                                    langCodes.Add(langCode);
                                }
                            }
                            int id = DBAccess.ConvertValue<int>(rd, 1);
                    if (!ids.Contains(id))
                            {
                                ids.Add(id);
                            }
                        }
                    }

                    commandSelectIDAfterDelete.CommandText = string.Format(
                        @"SELECT TOP 0 PMI_ID
  FROM {0}PMPL_AP_TEXTS
WHERE PML_AREA=" + commandSelectIDAfterDelete.AddParameterIn("PML_AREA", DbType.AnsiString, area)
                ,
                        ConfigurationFileManager.NorneniaDbSchemaDot);

                    if (!deleteAllLang)
                    {
                        commandSelectIDAfterDelete.CommandText += string.Format(" and PML_NATIVE_LANG = {0}", commandSelectIDAfterDelete.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language));
                    }
                    int rows = commandSelectIDAfterDelete.ExecuteNonQuery();


                    //delete localization texts in the given language for specific area
                    if (!deleteAllLang)
                    {
                        commandDelete.CommandText =
                            string.Format(
                            @"DELETE FROM {0}PMPL_AP_TEXTS
                                    WHERE PML_AREA = " + commandDelete.AddParameterIn("PML_AREA", DbType.AnsiString, area)
                                    + " AND PML_NATIVE_LANG = " + commandDelete.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language),
                                ConfigurationFileManager.NorneniaDbSchemaDot);
                    }
                    else
                    {
                        //language is not specified so delete for all
                        commandDelete.CommandText =
                            string.Format(
                            @"DELETE FROM {0}PMPL_AP_TEXTS
                                    WHERE PML_AREA = " + commandDelete.AddParameterIn("PML_AREA", DbType.AnsiString, area),
                                ConfigurationFileManager.NorneniaDbSchemaDot);
                    }
                    int returnValue = commandDelete.ExecuteNonQuery();
                    // The cache is cleared only after the commit. An exception during the select
                    // or the delete leaves the cache untouched.
                    db.Commit();

                    // If no rows matched, nothing tells which languages were cached. Every
                    // supported culture is then cleared so no stale area entry survives.
                    if (langCodes.Count == 0)
                    {
                        langCodes.AddRange(SupportedCultures.AllTwoLetterISO);
                    }
                    // Only the variants keyed with no default language and with
                    // ConfigurationFileManager.SystemLanguage as the default are removed here.
                    // Entries cached under any other default language stay until their
                    // dependencies are removed or they expire.
                    foreach (string langCode in langCodes)
                    {
                        DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(area, langCode);
                        DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(area, langCode, ConfigurationFileManager.SystemLanguage);
                        foreach (int id in ids)
                        {
                            DeleteLocalizationForIDFromCacheAndStaticDictionary(id, langCode);
                            DeleteLocalizationForIDFromCacheAndStaticDictionary(id, langCode, ConfigurationFileManager.SystemLanguage);
                        }
                    }
                }
        }

        /// <summary>
        /// Returns cache key for all localization values for specific Area + Language + DefaultUsedLanguage
        /// </summary>
        /// <param name="area"></param>
        /// <param name="language"></param>
        /// <param name="useDefaultLang"></param>
        /// <returns></returns>
        static private string GetCacheKeyForEntireArea(string area, string language, string useDefaultLang)
        {
            // Example: area "WPAP_ESTABLISH", language "de", default "en" gives
            // "LOCAREA:WPAP_ESTABLISH:de:en". A null default gives "LOCAREA:WPAP_ESTABLISH:de". An
            // empty default gives "LOCAREA:WPAP_ESTABLISH:de:", which is a separate key, so
            // callers must pass null and empty consistently to hit the same entry.
            return AreaInCacheKeyPrefix + area + ":" + language + (useDefaultLang != null ? ":" + useDefaultLang : "");
        }
        /// <summary>
        /// Returns cache key for specific ID localization value for specific Language + DefaultUsedLanguage
        /// </summary>
        /// <param name="id"></param>
        /// <param name="language"></param>
        /// <param name="useDefaultLang"></param>
        /// <returns></returns>
        static private string GetCacheKeyForId(int id, string language, string useDefaultLang)
        {
            // Example: id 42, language "de-AT", default "en" gives "LOCID:42:de-AT:en". The
            // "LOCID:" and "LOCAREA:" prefixes keep id keys and area keys apart in the shared
            // server cache.
            return IDInCacheKeyPrefix + id + ":" + language + (useDefaultLang != null ? ":" + useDefaultLang : "");
        }

        /// <summary>
        /// Removes from server cache for specific area and language.
        /// </summary>
        /// <param name="area"></param>
        /// <param name="language"></param>
        static private void DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(string area, string language)
        {
            DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(area, language, null);
        }
        /// <summary>
        /// Removes from server cache for specific area, language and default language.
        /// </summary>
        /// <param name="area"></param>
        /// <param name="language"></param>
        /// <param name="useDefaultLang"></param>
        static private void DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(string area, string language, string useDefaultLang)
        {
            string key = GetCacheKeyForEntireArea(area, language, useDefaultLang);
            workplace.ServerCache.Remove(key);
        }

        /// <summary>
        /// Removes from server cache for specific ID and language.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="language"></param>
        static private void DeleteLocalizationForIDFromCacheAndStaticDictionary(int id, string language)
        {
            DeleteLocalizationForIDFromCacheAndStaticDictionary(id, language, null);
        }

        /// <summary>
        /// Removes from server cache for specific ID, language and default language.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="language"></param>
        /// <param name="useDefaultLang"></param>
        static private void DeleteLocalizationForIDFromCacheAndStaticDictionary(int id, string language, string useDefaultLang)
        {
            string key = GetCacheKeyForId(id, language, useDefaultLang);
            workplace.ServerCache.Remove(key);
        }

        /// <summary>
        /// Sets the localized value, that has IDNTY =id, to the two letter language of the current UI culture.
        /// This procedure is called only from old Ixvavik, written over java in inPoint.Common/.../LocalizationUtility.
        /// New Nornenia5 should use newer SaveLocalization with area and language parameters.
        /// </summary>
        /// <param name="guid">ID to update, when its 0 new ID is created and returned</param>
        /// <param name="value">the value, which will be set for the current UI language and updated</param>
        /// <returns>IDNTY of created or updated row in DB </returns>
        [Obsolete("Used only for the old Ixvavik localization")]
        public static int SaveLocalization(int guid, string value)
        {
            // This is the two-letter code of the UI culture, e.g. "de" for "de-AT". The row is
            // saved without an area.
            string language = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return SaveLocalization(null, null, guid, null, language, value);
        }

        /// <summary>
        /// Sets the localized value, that has IDNTY =id, to the two letter language of the current UI culture.
        /// This procedure is called only from old Ixvavik, written over java in inPoint.Common/.../LocalizationUtility.
        /// New Nornenia5 should use newer SaveLocalization with area and language parameters.
        /// </summary>
        /// <param name="conn">Opened connection to database on which this operation can join. Can be null</param>
        /// <param name="tx">Running transaction on database on which this operation can join. Can be null</param>
        /// <param name="guid">ID to update, when its 0 new ID is created and returned</param>
        /// <param name="value">The value, which will be set as native value and updated</param>
        /// <returns>IDNTY of created or updated row in DB </returns>
        [Obsolete("Used only for the old Ixvavik localization")]
        public static int SaveLocalization(NorneniaDBConnection conn, IDbTransaction tx, int guid, string value)
        {
            string language = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return SaveLocalization(conn, tx, guid, null, language, value);
        }

        /// <summary>
        /// Sets the value of specific localization, updates server cache and Nornenia static dictionary
        /// </summary>
        /// <param name="guid">ID to update, when its 0 new ID is created and returned</param>
        /// <param name="area">In that area localization should be saved. If its not null, ID is ignored and new ID always returned</param>
        /// <param name="language">Two letter ISO language code.</param>
        /// <param name="value">The localized caption value</param>
        /// <returns></returns>
        public static int SaveLocalization(int guid, string area, string language, string value)
        {
            return SaveLocalization(null, null, guid, area, language, value);
        }


        /// <summary>
        /// Sets the value of specific localization, updates server cache and Nornenia static dictionary
        /// </summary>
        /// <param name="connection">Opened connection to database on which this operation can join. Can be null</param>
        /// <param name="transaction">Running transaction on database on which this operation can join. Can be null</param>
        /// <param name="id">ID to update. If its 0, new is created and new ID is returned</param>
        /// <param name="area">In that area localization should be saved. If its not null, ID is ignored and new ID always returned</param>
        /// <param name="language">Two letter ISO language code.</param>
        /// <param name="value">The localized caption value</param>
        /// <returns></returns>
        public static int SaveLocalization(NorneniaDBConnection connection, IDbTransaction transaction, int id, string area, string language, string value)
        {
            bool newAreaMethod = !string.IsNullOrEmpty(area);
            bool isNew = id == 0;
            if (string.IsNullOrEmpty(language))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(18810));
            }
            // A new row needs a text. For an existing id, null means "leave as is" (see below),
            // while an empty string is stored.
            if (isNew && string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(18915));
            }
            var process = System.Diagnostics.Process.GetCurrentProcess();

                // The area path always writes. The id-only path writes only when custom
                // localization is on and the current process is not the workflow designer. In
                // every other case id is returned unchanged and nothing is stored.
                if (newAreaMethod
                    ||
                    (ConfigurationFileManager.CustomLocalization
                     && !string.Equals(process.ProcessName,
                                            LocalizationUtility.WorkflowDesignerProcessName,
                                            StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (value == null)
                    {
                        return id;
                    }
                    bool shareConnection = connection != null;
                    using (DBContext db = shareConnection ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection))
                    {
                        using (var comm = db.Connection.CreateProc(db.Transaction, ConfigurationFileManager.NorneniaDbSchemaDot + "pl_localizeForWorkplace5"))
                        {
                            comm.AddParamIn("PMI_ID", id);
                            comm.AddParamIn("PML_AREA", area);
                            comm.AddParamIn("PML_NATIVE_LANG", language);
                            comm.AddParamIn("PML_TEXT", value);
                            comm.AddParamOut("PMI_NEW_ID", DbType.Int32, 0, 0);
                            comm.Execute();
                            // The procedure returns the row's id. For a new row (id 0) this is the
                            // generated id that the caller receives.
                            id = DBAccess.ConvertValue<int>(comm.GetParamValue("PMI_NEW_ID"), 0);
                        }
                        db.Commit();
                        //
                        //then invalid cache key, so it will automatically rewrites anytime soon next time
                        //
                        //first remove key for specific ID in any area on that language
                        if (newAreaMethod)
                        {
                            DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(area, language);
                            DeleteAllLocalizationForAreaFromCacheAndFromStaticDictionary(area, language, ConfigurationFileManager.SystemLanguage);
                            // A freshly created id cannot be cached yet, so only the area entries
                            // need clearing.
                            if (!isNew)
                            {
                                DeleteLocalizationForIDFromCacheAndStaticDictionary(id, language);
                                DeleteLocalizationForIDFromCacheAndStaticDictionary(id, language, ConfigurationFileManager.SystemLanguage);
                            }
                        }
                        else
                        {
                            //update static dictionary
                            string key = id + ":" + language;
                            LocalizationUtility.localizedCaptions.AddOrUpdate(key, value, (k, v) => value);
                        }

                    }
                }
            return id;
            }

        /// <summary>
        /// Returns a specific localized text for id and language depending on arguments and server cache or server DB.
        /// If server cache doesnt have record in time, its updated from server DB and put into server cache.
        /// </summary>
        /// <param name="id">Guid to get text</param>
        /// <param name="language">Two letter ISO language code</param>
        /// <param name="useDefaultLang">Two letter ISO language code, If there is not language translation the value in default language is used</param>
        /// <returns>Language specific localized value for that guid</returns>
        public static string LocalizationGet(int id, string language, string useDefaultLang)
        {
            if (string.IsNullOrEmpty(language))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(18810));
            }
            if (id == 0)
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19076));
            }
            string key = GetCacheKeyForId(id, language, useDefaultLang);
            string result = ServerCache.Get(key) as string;
            if (result == null)
            {
                using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                using (NorneniaDBCommand comm = connection.CreateCommand())
                {
                    //not set in cache so load from db and update cache
                    FormatResultSQLForLocalization(comm, false, language, useDefaultLang, id);
                    result = DBAccess.GetValue<string>(comm.ExecuteScalar());

                    //
                    //If the language for which we have loaded data is language like en-US, add dependencies
                    //to cache for lang "en-US", "en" and also the defaultLang if its specified.
                    //So if any of those 3 records is updated, complete cached record is cleared
                    //
                    List<string> dependencies = new List<string>(2);
                    // A tag like "de-AT" splits into two parts, so the entry also depends on the
                    // plain "de" key. A tag with more parts, such as "sr-Latn-RS", splits into
                    // three and gets no base-language dependency.
                    string[] langs = language.Split('-');
                    if (langs.Length == 2)
                    {
                        string dependencyKey = GetCacheKeyForId(id, langs[0], useDefaultLang);
                        // The dependency key is created with a placeholder value only when it is
                        // absent. Removing it later, for example after a save in "de", also evicts
                        // this dependent entry.
                        object value = ServerCache.SetSlidingOrGetExisting(dependencyKey, false, _cacheForSpecifiedQueryResult, null);
                        dependencies.Add(dependencyKey);
                    }
                    // Example: language "en-US" with default "en" adds only the "en" dependency
                    // above. Language "de-AT" with default "en" also depends on "LOCID:42:en",
                    // with no default part in that key.
                    if (!string.IsNullOrEmpty(useDefaultLang) && useDefaultLang != langs[0])
                    {
                        string dependencyKey = GetCacheKeyForId(id, useDefaultLang, null);
                        object value = ServerCache.SetSlidingOrGetExisting(dependencyKey, false, _cacheForSpecifiedQueryResult, null);
                        dependencies.Add(dependencyKey);
                    }
                    // A missing text is cached as "". The first call returns null, and calls
                    // within the next 10 sliding minutes return "" without querying the database.
                    ServerCache.SetSlidingDependencies(key, result ?? "", _cacheForSpecifiedQueryResult, null, dependencies.ToArray());
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the command text of command in correct form which depends on arguments
        /// </summary>
        /// <param name="command"></param>
        /// <param name="allValues">true when all values of an area are read</param>
        /// <param name="language">Two letter ISO language code</param>
        /// <param name="useDefaultLang">Two letter ISO language code of default language</param>
        /// <param name="id">id to get all localized values for this id</param>
        /// <param name="area">area</param>
        private static void FormatResultSQLForLocalization(NorneniaDBCommand command, bool allValues, string language, string useDefaultLang, int id = 0, string area = null)
        {
            string pmi_id_or_area_param_name;
            object workwithid;
            // With no area, the query is keyed by a single id. Otherwise it reads every text of
            // the area.
            if (String.IsNullOrEmpty(area))
            {
                pmi_id_or_area_param_name = command.AddParameterIn("PMI_ID", DbType.Int32, id);
                workwithid = XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19169);
            }
            else
            {
                pmi_id_or_area_param_name = command.AddParameterIn("PML_AREA", DbType.AnsiString, area, 100);
                workwithid = XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(18126); // "PML_AREA"
            }
            string oracle_isnull, oracle_dual;
            // The engine-specific null-handling and dual-table fragments are chosen here and
            // passed as format arguments to the query text.
            if (command.IsOracle)
            {
                oracle_isnull = XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19178);
                oracle_dual = XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19185);
            }
            else
            {
                oracle_isnull = XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19198);
                oracle_dual = XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19211);
            }
            // The default-language query is used only when the language does not start with the
            // default. For example, "en-US" with default "en" takes the native-only branch.
            if (!String.IsNullOrEmpty(useDefaultLang) && !language.StartsWith(useDefaultLang))
            {
                // A length above 2 means the code carries a region part, such as "de-AT", rather
                // than a bare two-letter code.
                if (language.Length > 2)
                {
                    command.FormatCommandText(
                                    " SELECT {0} X.PML_TEXT FROM {1}[{3}PMPL_AP_TEXTS] X"+
                                        " WHERE query.{12}=X.{2} AND {13}X.PML_NATIVE_LANG={4}",
                            allValues ? XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19984) : "",
                            ConfigurationFileManager.NorneniaDbSchema,
                            workwithid,
                            pmi_id_or_area_param_name,
                            command.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language, 20),
                            command.AddParameterIn("PML_DEFAULT_LOCALIZED_LANG", DbType.AnsiString, useDefaultLang, 20),
                            oracle_dual,
                            oracle_isnull
                            );
                }
                else
                {
                    command.FormatCommandText(
                                    " SELECT {0} X.PML_TEXT FROM {1}[{3}PMPL_AP_TEXTS] X"+
                                        " WHERE query.{12}=X.{2} AND X.PML_NATIVE_LANG={4}",
                            allValues ? XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19984) : "",
                            ConfigurationFileManager.NorneniaDbSchema,
                            workwithid,
                            pmi_id_or_area_param_name,
                            command.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language, 20),
                            command.AddParameterIn("PML_DEFAULT_LOCALIZED_LANG", DbType.AnsiString, useDefaultLang, 20),
                            oracle_isnull
                            );
                }
            }
            else
            {   //only one language - the native
                if (language.Length > 2)
                {
                    command.FormatCommandText(
                                        " SELECT {0} X.PML_TEXT FROM {1}[{3}PMPL_AP_TEXTS] X WHERE query.{12}=X.{2} AND X.PML_NATIVE_LANG={4}",
                        allValues ? XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19984) : "",
                        ConfigurationFileManager.NorneniaDbSchema,
                        workwithid,
                        pmi_id_or_area_param_name,
                        command.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language, 20),
                        oracle_dual,
                        oracle_isnull
                        );
                }
                else
                {
                    command.FormatCommandText(
                                        " SELECT {0} PML_TEXT FROM {1}[{3}PMPL_AP_TEXTS] X WHERE query.{12}=X.{2} AND PML_NATIVE_LANG={4}",
                        allValues ? XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(19984) : "",
                        ConfigurationFileManager.NorneniaDbSchema,
                        workwithid,
                        pmi_id_or_area_param_name,
                        command.AddParameterIn("PML_NATIVE_LANG", DbType.AnsiString, language, 20)
                        );
                }

            }
        }

        /// <summary>
        /// Returns for each specified area dictionary of values for specified language and default language.
        /// </summary>
        /// <param name="areas">List of areas that needs to be localized.</param>
        /// <param name="language">Two letter ISO language code</param>
        /// <param name="useDefaultLang">Two letter ISO language code of default language</param>
        /// <param name="dbConn">If called from Perspective model, it should be model shared data connection, can be null</param>
        /// <returns>Every area in dictionary is result from LocalizationGetAll for that area</returns>
        public static Dictionary<string, List<LocalizationValue>> LocalizationGetAll(IList<string> areas, string language, string useDefaultLang, NorneniaDBConnection dbConn = null)
        {
            if (string.IsNullOrEmpty(language))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(18810), XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21412));
            }
            if (areas == null)
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21429), XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21528));
            }

            // An empty list of areas returns an empty dictionary without opening a connection.
            var returnDictionary = new Dictionary<string, List<LocalizationValue>>(areas.Count);
            if (areas.Count == 0)
            {
                return returnDictionary;
            }

            NorneniaDBConnection connection = null;
            NorneniaDBCommand comm =null;

            try
            {
                foreach (string area in areas)
                {
                    string key = GetCacheKeyForEntireArea(area, language, useDefaultLang);
                    List<LocalizationValue> values = ServerCache.Get(key) as List<LocalizationValue>;
                    if (values == null)
                    {
                        // The connection and command are created only on the first cache miss.
                        // Later misses reuse the same command and only change the area parameter.
                        if (connection == null)
                        {
                            connection = dbConn ?? ConfigurationFileManager.NorneniaDbConnection;

                            comm = connection.CreateCommand();

                            FormatResultSQLForLocalization(comm, true, language, useDefaultLang, 0, area);

                            // it is likely we read more at once
                            if (areas.Count > 2)
                            {
                                comm.Prepare();
                            }
                        }
                        else
                        {
                            comm.SetParamValue("PML_AREA", area);
                        }
                        values = ReadValues(area, language, useDefaultLang, key, comm);
                    }
                    returnDictionary[area] = values;
                }
            }
            finally
            {
                if (comm != null)
                {
                    comm.Dispose();
                }

                // If called from Perspective model, it should be model shared data connection, which must not be disposed.
                if (connection != null && dbConn == null)
                {
                    connection.Dispose();
                }
            }

            return returnDictionary;
        }

        /// <summary>
        /// Returns one list of all localized values  for specified area, language and default language.
        /// Uses cached data and is loaded for a area on demand.
        /// </summary>
        /// <param name="area">String identifying the area.</param>
        /// <param name="language">Two letter ISO language code</param>
        /// <param name="useDefaultLang">Two letter ISO language code of default language</param>
        /// <param name="dbConn">If called from Perspective model, it should be model shared data connection, can be null</param>
        /// <returns>List of values that are localized for this area</returns>
        public static List<LocalizationValue> LocalizationGetAll(string area, string language, string useDefaultLang, NorneniaDBConnection dbConn = null)
        {
            if (string.IsNullOrEmpty(language))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(18810), XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21412));
            }
            if (string.IsNullOrEmpty(area))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(17761), XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21539));
            }
            string key = GetCacheKeyForEntireArea(area, language, useDefaultLang);
            List<LocalizationValue> values = ServerCache.Get(key) as List<LocalizationValue>;
            if (values == null)
            {
                values = new List<LocalizationValue>();
                //not set in cache => load from db and update cache
                using (DBContext db = ConfigurationFileManager.CreateOrShareConnection(dbConn, null))
                using (NorneniaDBCommand comm = db.Connection.CreateCommand())
                {
                    FormatResultSQLForLocalization(comm, true, language, useDefaultLang, 0, area);
                    values = ReadValues(area, language, useDefaultLang, key, comm);
                }
            }
            return values;
        }

        /// <summary>
        /// Fills return list of LocalizationValue from server
        /// </summary>
        /// <param name="area"></param>
        /// <param name="language"></param>
        /// <param name="useDefaultLang"></param>
        /// <param name="cacheKey"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        private static List<LocalizationValue> ReadValues(string area, string language, string useDefaultLang, string cacheKey, NorneniaDBCommand command)
        {
            List<LocalizationValue> model1 = new List<LocalizationValue>();
            using (IDataReader readerLoadLocalization = command.ExecuteReader())
            {
                while (readerLoadLocalization.Read())
                {
                    // Column 0 is the id and column 1 is the text, as selected by
                    // FormatResultSQLForLocalization.
                    int id = DBAccess.ConvertValue<int>(readerLoadLocalization, 0);
                    // A null text is read as "".
                    string localizedText = DBAccess.GetValue<string>(readerLoadLocalization, 1, "");
                    model1.Add(new LocalizationValue(id, localizedText));
                }
            }
            //
            //If the language for which we have loaded data is language like en-US, add dependencies
            //to cache for lang "en-US", "en" and also the defaultLang if its specified.
            //So if any of those 3 records is updated, complete cached record is cleared
            //
            List<string> dependencies = new List<string>(2);
            string[] langs = language.Split('-');
            if (langs.Length == 2)
            {
                // Same dependency scheme as for single ids. For "de-AT" with default "en", the
                // area entry depends on "LOCAREA:area:de:en" and "LOCAREA:area:en". Clearing
                // either key drops the whole cached area list.
                string dependencyKey = GetCacheKeyForEntireArea(area, langs[0], useDefaultLang);
                object value = ServerCache.SetSlidingOrGetExisting(dependencyKey, false, _cacheForSpecifiedQueryResult, null);
                dependencies.Add(dependencyKey);
            }
            if (!string.IsNullOrEmpty(useDefaultLang))
            {
                if (useDefaultLang != langs[0])
                {
                    string dependencyKey = GetCacheKeyForEntireArea(area, useDefaultLang, null);
                    object value = ServerCache.SetSlidingOrGetExisting(dependencyKey, false, _cacheForSpecifiedQueryResult, null);
                    dependencies.Add(dependencyKey);
                }
            }
            //set the valut into cache
            ServerCache.SetSlidingDependencies(cacheKey, model1, _cacheForSpecifiedQueryResult, null, dependencies.ToArray());
            return model1;
        }




        /// <summary>
        /// Function which can copy model from one source FORM to other target
        /// </summary>
        /// <param name="sourceArea"></param>
        /// <param name="targetArea"></param>
        /// <returns>returns the succesfull copied model</returns>
        public static List<LocalizationCopy> LocalizationCopyArea(string sourceArea, string targetArea)
        {
            if (string.IsNullOrEmpty(sourceArea))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21548));
            }
            if (string.IsNullOrEmpty(targetArea))
            {
                throw new ArgumentException(XString.c.cc02e798c2cf747f9e8ae3f0ddd97c165.c11e01104d8d497ed4b6ddd18faa20042(21657));
            }
            List<LocalizationCopy> result = new List<LocalizationCopy>();
            List<int> ids = new List<int>();
            using (NorneniaDBConnection dbconn = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tx = dbconn.BeginTransaction())
                {
                    //firstly delete all localization in target for and all languages
                    LocalizationUtilityDB.LocalizationDelete(targetArea, null, dbconn, tx);

                    using (NorneniaDBCommand commandSelectForSource = dbconn.CreateCommand(tx))
                    {

                        //prepare INSERT INTO target
                        using (var insert = dbconn.CreateInsert(tx, 
                            string.Format("[{0}PMPL_AP_TEXTS]", ConfigurationFileManager.NorneniaDbSchemaDot)))

                        //and prepare to select from source
                        using (NorneniaDBCommand commandSelectNewID = dbconn.CreateCommand(tx))
                        {

                            commandSelectForSource.CommandText =
                                string.Format(@"SELECT PMI_ID
FROM {0}PMPL_AP_TEXTS X
WHERE PML_AREA=" + commandSelectForSource.AddParameterIn("PML_AREA", DbType.AnsiString, sourceArea) + @"
", ConfigurationFileManager.NorneniaDbSchemaDot);


                            insert.AddValue("PML_AREA", DbType.AnsiString, targetArea);
                            insert.SetAutoKeyParameter("PMI_ID", DbType.Int32, 0);


                            commandSelectNewID.CommandText =
                                string.Format(@"SELECT PMI_ID FROM {0}PMPL_AP_TEXTS X WHERE PMI_ID=" + commandSelectNewID.AddParameterIn("PMI_NEW_ID", DbType.Int32, 1) + @" AND 
 PML_AREA=" + commandSelectNewID.AddParameterIn("PML_AREA", DbType.AnsiString, 2),
                                    ConfigurationFileManager.NorneniaDbSchemaDot);

                            using (IDataReader rd = commandSelectForSource.ExecuteReader())
                            {
                                while (rd.Read())
                                {
                                    // All source ids are read and the reader is closed before any
                                    // insert runs. Further commands on the same connection and
                                    // transaction need the reader closed first.
                                    ids.Add(DBAccess.ReadNumeric(rd, 0, 0));
                                }
                            }
                            foreach (int srcid in ids)
                            {
                                int rows = insert.Execute();
                                //it makes autokeparameter ready
                                int newid = System.Convert.ToInt32(insert.AutoKeyValue);
                                commandSelectNewID.SetParamValue(0, newid);
                                commandSelectNewID.SetParamValue(1, srcid);
                                int newchecked = commandSelectNewID.ExecuteNonQuery();
                                // Each result pairs a source id with the id the insert generated
                                // for the target area.
                                LocalizationCopy copy = new LocalizationCopy(srcid, newid);
                                result.Add(copy);
                            }
                        }
                    }
                    // Nothing is committed unless every insert has succeeded. An exception leaves
                    // the transaction uncommitted when it is disposed.
                    tx.Commit();
                }
            }
            return result;
        }
    }
}
