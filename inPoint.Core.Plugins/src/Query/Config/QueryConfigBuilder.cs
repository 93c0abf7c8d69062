/*
 * Validates one raw QueryConfigEntrySection and converts it into a QueryConfigEntry. Build checks
 * its required arguments, then parses the status string. It then threads that States value by ref
 * through the type, parameter, archive-name and query-text checks. On a problem, each check logs
 * an error and ORs in Invalid instead of throwing, so every problem is reported in one pass. An
 * entry is returned even when it is Invalid, carrying the section's Hash.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Extensions.Logging;

namespace inPoint.Core.Plugins.Query.Config
{
    public class QueryConfigBuilder : IQueryConfigBuilder
    {
        /// <exception cref="System.ArgumentNullException" />
        public QueryConfigEntry Build(ILogger logger, string path, string queryId, QueryConfigEntrySection entrySection)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            // path is not checked; a null path just yields empty prefixes in the logged paths.
            if (string.IsNullOrEmpty(queryId))
                throw new ArgumentNullException(nameof(queryId));

            if (entrySection == null)
                throw new ArgumentNullException(nameof(entrySection));

            // Status is parsed first because it assigns states outright, while the later checks
            // only OR flags into it; running them first would let this assignment overwrite their
            // Invalid flag.
            var states = ParseQueryStatus(logger, path, entrySection.QueryStatus);
            var queryType = ParseQueryType(logger, path, ref states, entrySection.QueryType);
            var queryParams = ParseQueryParams(logger, path, ref states, entrySection.QueryParams);

            VerifyArchiveName(logger, path, ref states, entrySection.ArchiveName);
            VerifyQueryText(logger, path, ref states, entrySection.QueryText);

            return new QueryConfigEntry(
                queryId,
                queryType,
                states,
                entrySection.ArchiveName,
                entrySection.QueryText,
                queryParams,
                entrySection.Hash);
        }

        private QueryConfigEntry.States ParseQueryStatus(ILogger logger, string path, string statusString)
        {
            // A missing or empty status defaults to Ok rather than being an error.
            if (string.IsNullOrEmpty(statusString))
                return QueryConfigEntry.States.Ok;

            // Parsing ignores case and, as with any Enum.TryParse, also accepts comma-separated
            // names and numeric strings.
            if (Enum.TryParse(statusString, true, out QueryConfigEntry.States states))
                return states;

            log(logger, "QueryConfig: {path} = '{value}' is invalid. Valid flags are: " + string.Join(" | ", Enum.GetNames(typeof(QueryConfigEntry.States))) + ".", $"{path}.QueryStatus", statusString);
            return QueryConfigEntry.States.Invalid;
        }

        private QueryConfigEntry.Types ParseQueryType(ILogger logger, string path, ref QueryConfigEntry.States states, string typeString)
        {
            if (string.IsNullOrEmpty(typeString))
            {
                log(logger, "QueryConfig: {path} cannot be empty. Valid values are: " + string.Join(", ", Enum.GetNames(typeof(QueryConfigEntry.Types))) + ".", $"{path}.QueryType", typeString);
                states |= QueryConfigEntry.States.Invalid;
                // The enum's zero value is returned as a placeholder; callers must rely on the
                // Invalid flag, not on this value.
                return default;
            }

            if (Enum.TryParse(typeString, true, out QueryConfigEntry.Types queryType))
                return queryType;

            log(logger, "QueryConfig: {path} = '{value}' is invalid. Valid values are: " + string.Join(", ", Enum.GetNames(typeof(QueryConfigEntry.Types))) + ".", $"{path}.QueryType", typeString);
            states |= QueryConfigEntry.States.Invalid;
            return default;
        }

        private ReadOnlyDictionary<string, DbType> ParseQueryParams(ILogger logger, string path, ref QueryConfigEntry.States states, Dictionary<string, string> queryParams)
        {
            var queryParamsCollection = new Dictionary<string, DbType>();

            //  Convert Dictionary<string, string> to ReadOnlyDictionary<string, DbType>
            if (queryParams != null)
            {
                //  Validate, Convert
                foreach (var param in queryParams)
                {
                    var queryParamPath = $"{path}.QueryParams.{param.Key}";

                    // A reserved name is flagged but still converted and added, so a bad DbType on
                    // the same key is reported too.
                    if (param.Key == "schema")
                    {
                        log(logger, "QueryConfig: {path} is invalid. The parameter name 'schema' is reserved.", queryParamPath);
                        states |= QueryConfigEntry.States.Invalid;
                    }

                    // For example, {id: "int32"} yields id -> DbType.Int32, while {id: "number"}
                    // logs path.QueryParams.id and yields the zero DbType, AnsiString.
                    DbType dbType = ParseDbType(logger, queryParamPath, ref states, param.Value);
                    queryParamsCollection.Add(param.Key, dbType);
                }
            }

            // A null QueryParams yields an empty read-only dictionary, never null.
            return new ReadOnlyDictionary<string, DbType>(queryParamsCollection);
        }

        private DbType ParseDbType(ILogger logger, string path, ref QueryConfigEntry.States states, string value)
        {
            if (Enum.TryParse(value, true, out DbType dbType))
                return dbType;

            log(logger, "QueryConfig: {path} = '{value}' is invalid. Expecting values from " + typeof(DbType).FullName + ".", path, value);
            states |= QueryConfigEntry.States.Invalid;
            return default;
        }

        private void VerifyArchiveName(ILogger logger, string path, ref QueryConfigEntry.States states, string archiveName)
        {
            // Only presence is checked; whether the named archive exists is not verified here.
            if (!string.IsNullOrEmpty(archiveName))
                return;

            log(logger, "QueryConfig: {path} cannot be empty. Expecting name from an existing Archive.", $"{path}.ArchiveName");
            states |= QueryConfigEntry.States.Invalid;
        }

        private void VerifyQueryText(ILogger logger, string path, ref QueryConfigEntry.States states, string queryText)
        {
            if (!string.IsNullOrEmpty(queryText))
                return;

            log(logger, "QueryConfig: {path} cannot be empty. Expecting a valid SQL command.", $"{path}.QueryText");
            states |= QueryConfigEntry.States.Invalid;
        }

        private void log(ILogger logger, string message, params string[] args)
        {
            // Messages are structured-log templates: {path} and {value} are filled positionally
            // from args, so each call passes the path first and the value second when it has one.
            logger.LogError(message, args);
        }
    }
}
