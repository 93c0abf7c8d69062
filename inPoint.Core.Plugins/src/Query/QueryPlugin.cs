/*
 * Exposes configured SQL queries through a custom API plugin. Initialize binds the QueryPlugin
 * configuration section, turns each entry into a QueryConfigEntry through the builder, and stores
 * the result in a QueryPluginState that is shared with QueryPluginUtils. Execute then either lists
 * the visible queries, when the request has no query string, or runs the query named by the id
 * parameter. Running a query reads a JSON body and maps its members onto the entry's declared
 * parameters. It then substitutes the archive schema and the parameter placeholders into the SQL
 * text, and returns a result shaped by the entry's type. Initialize must run before Execute,
 * because the logger and the configuration both live in the shared state.
 */
using inPoint.Core.Plugins.Query.Config;
using inPoint.Core.SDK;
using inPoint.Core.SDK.Plugins;
using inPoint.Core.SDK.Shared;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Nornenia.DB; using static Nornenia.DB.DBAccess;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CA1416

namespace inPoint.Core.Plugins.Query
{
    [ExportApiCustomPlugin("query", "Plugin to execute custom database queries defined in configuration Plugins:Queries", true)]
    public class QueryPlugin : IApiCustomPlugin
    {
        /// <summary>
        /// The utilities hold this same instance, so both see one logger and one configuration.
        /// Initialize also locks on it.
        /// </summary>
        internal readonly QueryPluginState _state;
        internal readonly IQueryPluginUtils _utils;
        internal readonly IQueryConfigBuilder _builder;

        /// <summary>
        /// Wires one fresh state into the utilities, so later changes to the logger and the
        /// configuration are visible to both.
        /// </summary>
        public QueryPlugin()
        {
            _state = new QueryPluginState();
            _utils = new QueryPluginUtils(_state);
            _builder = new QueryConfigBuilder();
        }

        /// <summary>
        /// Lets callers supply their own state, utilities and builder. Each must be non-null, or
        /// ArgumentNullException is thrown.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        internal QueryPlugin(QueryPluginState state, IQueryPluginUtils utils, IQueryConfigBuilder builder)
#pragma warning restore CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
            _utils = utils ?? throw new ArgumentNullException(nameof(utils));
            _builder = builder ?? throw new ArgumentNullException(nameof(builder));
        }

        /// <summary>
        /// Both properties read through the shared state, so they always reflect the latest
        /// Initialize.
        /// </summary>
        private ILogger Logger => _state.Logger;
        private QueryConfig Config => _state.Config;

        /// <summary>
        /// The logger is stored first. If building the configuration then fails, the exception
        /// propagates and the previous configuration stays in place.
        /// </summary>
        public void Initialize(ILogger logger, IConfiguration pluginConfig, string pluginConfigPath)
        {
            _state.Logger = logger ?? throw new ArgumentNullException(nameof(logger));

            QueryConfig newConfig = BuildNewConfig(pluginConfig, pluginConfigPath);

            // On the first load this only logs the new ids. On a reload it compares the old and
            // new entries by QueryId, logs additions, removals and changed hashes, and edits the
            // old list to match.
            lock (_state)
            {
                // just replace the entire configuration
                if (Config == null)
                {
                    foreach (QueryConfigEntry queryConfigEntry in newConfig.Queries)
                    {
                        Logger.LogDebug("Loaded query {queryId}.", queryConfigEntry.QueryId);
                    }
                }
                else
                {
                    // update queries and keep existing ones alive
                    var toAdd = newConfig.Queries
                        .Where(ce => !Config.Queries.Any(i => i.QueryId == ce.QueryId))
                        .ToArray();
                    var toRemove = Config.Queries
                        .Where(ce => !newConfig.Queries.Any(i => i.QueryId == ce.QueryId))
                        .ToArray();
                    // Each new entry that is not in toAdd (compared by reference) is paired with
                    // the old entry of the same id, and the pair is kept only when the Hash
                    // differs. For example, old {a:h1, b:h2} and new {b:h3, c:h4} give toAdd c,
                    // toRemove a and toUpdate b. SingleOrDefault throws if the old list holds an
                    // id twice.
                    var toUpdate = newConfig.Queries
                        .Where(ce => !toAdd.Contains(ce))
                        .Select(@new => new { @new, existing = Config.Queries.SingleOrDefault(i => i.QueryId == @new.QueryId) })
                        .Where(i => i.existing.Hash != i.@new.Hash)
                        .ToArray();

                    foreach (QueryConfigEntry queryConfigEntry in toAdd)
                    {
                        Logger.LogDebug("Loaded query {queryId}.", queryConfigEntry.QueryId);
                        Config.Queries.Add(queryConfigEntry);
                    }
                    foreach (QueryConfigEntry queryConfigEntry in toRemove)
                    {
                        Logger.LogDebug("Removed query {queryId}.", queryConfigEntry.QueryId);
                        Config.Queries.Remove(queryConfigEntry);
                    }
                    foreach (var queryConfigEntry in toUpdate)
                    {
                        Logger.LogDebug("Updated query {queryId}.", queryConfigEntry.@new.QueryId);
                        Config.Queries.Remove(queryConfigEntry.existing);
                        Config.Queries.Add(queryConfigEntry.@new);
                    }
                }
            }
            // This runs after the lock, so whichever branch ran, the shared state ends up pointing
            // at the freshly built configuration object.
            _state.Config = newConfig;
        }

        /// <summary>
        /// Returns an empty configuration when the utilities yield no section. Any error, including
        /// an unsupported version or a builder failure, is logged and rethrown wrapped with the
        /// plugin config path.
        /// </summary>
        private QueryConfig BuildNewConfig(IConfiguration pluginConfig, string pluginConfigPath)
        {
            string configSectionPath;
            QueryConfig newConfig = new();
            try
            {
                (QueryConfigSection section, configSectionPath) = _utils.GetConfigSection(pluginConfig, pluginConfigPath);

                if (section != null)
                {
                    // Only the exact string "1" is accepted, so a value such as "1.0" fails.
                    if (section.Version != "1")
                    {
                        throw new Exception($"The configuration {configSectionPath} has version='{section.Version}' but the supported Version='1'");
                    }

                    // A section without a Queries node yields an empty query list instead of a
                    // null reference.
                    if (section.Queries == null)
                    {
                        section.Queries = new Dictionary<string, QueryConfigEntrySection>();
                    }

                    // AddRange enumerates the lazy Select at once, so builder exceptions surface
                    // here, inside the try. For id q1 under plugin path "Plugins:Core:query", the
                    // entry path passed to the builder is "Plugins:Core:query
                    // QueryPlugin.Queries.q1".
                    newConfig.Queries.AddRange(section.Queries.Select(i =>
                    {
                        string queryId = i.Key;
                        QueryConfigEntrySection querySection = i.Value;
                        string queryEntrySectionPath = configSectionPath + $".Queries.{queryId}";

                        return _builder.Build(Logger, queryEntrySectionPath, queryId, querySection);
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "QueryConfig: Error reading {configType} from configuration {configPath}.", typeof(QueryConfigSection), pluginConfigPath);
                throw new Exception($"QueryConfig: Error reading {typeof(QueryConfigSection)} from configuration {pluginConfigPath}.", ex);
            }

            return newConfig;
        }

        /// <summary> Execute the logic with the given context. </summary>
        /// <param name="ctx"> The context. </param>
        /// <returns>
        /// Result of execution will be transfered to API response. Will try to serialize the object to
        /// a string. If NULL is returned, 204 No content will be sent to the caller. You can also
        /// return action results (from Microsoft.AspNetCore.Mvc) that will be passed to the caller.
        /// </returns>
        public async Task<object> Execute(IApiCustomPluginContext ctx)
        {
            // A request with no query-string keys at all is a listing request. Any other set of
            // keys must include a non-empty id, or ArgumentException is thrown.
            if (ctx.Request.Query.Count == 0)
            {
                return ListQueries(ctx);
            }

            var query_id = ctx.Request.Query["id"];
            if (string.IsNullOrEmpty(query_id))
            {
                throw new ArgumentException("Query parameter id expected.");
            }

            return await ExecuteQuery(ctx, query_id);
        }

        /// <summary>
        /// Returns 200 with the listing, or 204 when no query is visible.
        /// </summary>
        private IActionResult ListQueries(IApiCustomPluginContext ctx)
        {
            List<object> result = _utils.ListQueries(ctx);
            return result.Any() ? new ObjectResult(result) : new NoContentResult();
        }

        /// <summary>
        /// The body is parsed before the id lookup, so malformed JSON is reported even for an
        /// unknown id.
        /// </summary>
        private async Task<object> ExecuteQuery(IApiCustomPluginContext ctx, string queryId)
        {
            Dictionary<string, object> arguments = await _utils.LoadJsonBody(ctx);

            // Hidden entries can still be executed here; only Disabled or Invalid ones are
            // excluded. SingleOrDefault throws if two usable entries share the id.
            QueryConfigEntry query_config = Config.Queries
                .Where(i => i.QueryId == queryId)
                .Where(i => !i.QueryStatus.HasFlag(QueryConfigEntry.States.Disabled))
                .Where(i => !i.QueryStatus.HasFlag(QueryConfigEntry.States.Invalid))
                .SingleOrDefault();

            if (query_config == null)
            {
                throw new ArgumentException($"Query with id '{queryId}' not found, not enabled or invalid.");
            }

            // Throws if a declared parameter is missing from the body or the body has extra
            // members.
            Dictionary<string, (DbType, object)> parameters = _utils.PackQueryArguments(arguments, query_config);

            using NorneniaDBConnection con = ctx.GetDbConnection(query_config.ArchiveName);
            using NorneniaDBCommand cmd = _utils.CreateCommand(con, null);
            // {schema} is replaced before parameter templating, so the formatting step sees a
            // literal schema name.
            string sql = query_config.QueryText.Replace("{schema}", ctx.GetDbSchema(query_config.ArchiveName));
            _utils.DbSetCommandAndParams(cmd, sql, parameters);

            // None wraps the ExecuteNonQuery result and Scalar wraps the ExecuteScalar result.
            // ResultSet buffers all rows and returns 204 when there are none.
            switch (query_config.QueryType)
            {
                case QueryConfigEntry.Types.None:
                    return new ObjectResult(cmd.ExecuteNonQuery());

                case QueryConfigEntry.Types.Scalar:
                    return new ObjectResult(cmd.ExecuteScalar());

                case QueryConfigEntry.Types.ResultSet:
                    using (IDataReader dataReader = cmd.ExecuteReader())
                    {
                        ResultTable resultTable = ExecuteReader(dataReader);
                        return ((List<object[]>)resultTable.Values).Any() ? new ObjectResult(resultTable) : new NoContentResult();
                    }

                // Reached only for an enum value outside the three defined types.
                default:
                    throw new NotImplementedException($"Unable to execute queries of type {query_config.QueryType}");
            }
        }

        /// <summary>
        /// Reads all remaining rows into memory. Column names come from the reader, and each row
        /// gets its own array sized to the column count, so rows never share a buffer.
        /// </summary>
        private static ResultTable ExecuteReader(IDataReader reader)
        {
            ResultTable resultTable = new ResultTable
            {
                ColumnNames = Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetName(i)).ToList(),
                Values = new List<object[]>()
            };

            while (reader.Read())
            {
                object[] values = new object[resultTable.ColumnNames.Count];
                reader.GetValues(values);
                ((List<object[]>)resultTable.Values).Add(values);
            }

            return resultTable;
        }
    }

    /// <summary>
    /// A mutable holder shared by the plugin and its utilities; the plugin also uses it as its lock
    /// object.
    /// </summary>
    internal class QueryPluginState
    {
        internal QueryConfig Config { get; set; }
        internal ILogger Logger { get; set; }
    }

    internal class QueryPluginUtils : IQueryPluginUtils
    {
        internal readonly QueryPluginState _state;

        internal QueryPluginUtils(QueryPluginState state) => _state = state ?? throw new ArgumentNullException(nameof(state));

        /// <summary>
        /// Binds the QueryPlugin child section. A null configuration or an unbound section yields a
        /// new empty QueryConfigSection, so the returned section is never null. The path is display
        /// text such as "Plugins:Core:query QueryPlugin", or just "QueryPlugin" when no plugin path
        /// is given.
        /// </summary>
        public (QueryConfigSection section, string sectionPath) GetConfigSection(IConfiguration pluginsConfig, string pluginsConfigPath)
        {
            QueryConfigSection section = pluginsConfig?
                .GetSection("QueryPlugin")?
                .Get<QueryConfigSection>()
                ?? new QueryConfigSection();
            string sectionPath = string.IsNullOrEmpty(pluginsConfigPath)
                ? "QueryPlugin"
                : $"{pluginsConfigPath} QueryPlugin";
            return (section, sectionPath);
        }

        /// <summary>
        /// Builds one anonymous object per non-hidden entry, with a link back to this endpoint
        /// carrying ?id=. Disabled and invalid entries are still listed. Status uses flag names,
        /// e.g. "Invalid, Disabled" for 6. Params appears only when the entry declares parameters,
        /// with each DbType shown by name.
        /// </summary>
        public List<object> ListQueries(IApiCustomPluginContext ctx)
        {
            List<object> result = new List<object>();
            foreach (var item in _state.Config.Queries)
            {
                if (!item.QueryStatus.HasFlag(QueryConfigEntry.States.Hidden))
                {
                    Uri url = new Uri($"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.Path}?id={item.QueryId}");
                    if (item.QueryParams?.Count > 0)
                    {
                        var obj = new
                        {
                            Query = item.QueryId,
                            Url = $"{url}",
                            Status = $"{item.QueryStatus}",
                            Type = $"{item.QueryType}",
                            Params = item.QueryParams.ToDictionary(k => k.Key, v => $"{v.Value}")
                        };
                        result.Add(obj);
                    }
                    else
                    {
                        var obj = new
                        {
                            Query = item.QueryId,
                            Url = $"{url}",
                            Status = $"{item.QueryStatus}",
                            Type = $"{item.QueryType}",
                        };
                        result.Add(obj);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when there is no body. A string body is parsed as JSON directly; any other
        /// object is serialized and parsed back, so both cases end up as a string-keyed dictionary.
        /// A parse failure is logged and rethrown as ArgumentException.
        /// </summary>
        public async Task<Dictionary<string, object>> LoadJsonBody(IApiCustomPluginContext ctx)
        {
            if (ctx.BodyObject == null)
            {
                return null;
            }

            try
            {
                return ctx.BodyObject is string bodyString
                    ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(bodyString)
                    : Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(ctx.BodyObject));
            }
            catch (Exception ex)
            {
                _state.Logger.LogError(ex, "Error parsing the body JSON.");
                throw new ArgumentException("Error parsing the body JSON.", ex);
            }
        }

        /// <summary>
        /// Pairs each declared parameter's DbType with the matching body value, using
        /// case-sensitive key lookup; a missing value is logged and raises
        /// InvalidOperationException. Matched keys are removed from the caller's dictionary, so
        /// whatever remains is extra. For example, declared {from} with body {from, x} throws "Too
        /// many arguments specified: x". With no declared parameters and a null body, the result is
        /// empty.
        /// </summary>
        public Dictionary<string, (DbType, object)> PackQueryArguments(Dictionary<string, object> arguments, QueryConfigEntry queryConfig)
        {
            Dictionary<string, (DbType, object)> parameters = new Dictionary<string, (DbType, object)>();
            foreach (var requestParameter in queryConfig.QueryParams)
            {
                if (arguments != null && arguments.TryGetValue(requestParameter.Key, out object argValue))
                {
                    parameters.Add(requestParameter.Key, (requestParameter.Value, argValue));
                }
                else
                {
                    _state.Logger.LogError("The required SQL query parameter \"{parameterName}\" of type \"{parameterValue}\" is missing. Please specify the SQL parameters in the JSON-Body of the request.", requestParameter.Key, requestParameter.Value);
                    throw new InvalidOperationException($"The required SQL query parameter \"{requestParameter.Key}\" of type \"{requestParameter.Value}\" is missing. Please specify the SQL parameters in the JSON-Body of the request.");
                }
                arguments?.Remove(requestParameter.Key);
            }

            if (arguments?.Any() == true)
            {
                throw new ArgumentException("Too many arguments specified: " + string.Join(", ", arguments.Keys));
            }

            return parameters;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public NorneniaDBCommand CreateCommand(NorneniaDBConnection con, IDbTransaction dbTrans) => con.CreateCommand(null);

        /// <summary>
        /// Without parameters the SQL is used as is. Otherwise each {name} becomes {idx}, and
        /// string.Format then inserts the text that AddParameterIn returned. For example, "a={a}
        /// and ab={ab}" becomes "a={0} and ab={1}", and each index is then filled with the
        /// parameter text for a or ab. Any other single brace left in the SQL makes string.Format
        /// throw a FormatException.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DbSetCommandAndParams(NorneniaDBCommand cmd, string sql, Dictionary<string, (DbType type, object value)> parameters)
        {
            if (parameters == null || parameters.Count < 1)
            {
                cmd.CommandText = sql;
                return;
            }

            int idx = 0;
            List<string> names = new();

            /* renamed parameters in order to avoid problems with names that
             * are the same as parts of other names
             * since template string is formated later (after parameters creation)
             * it will be sufficient to simply replace parameter names in template
             */
            string templateString = sql;
            foreach (var item in parameters)
            {
                string name = item.Key;
                DbType paramType = item.Value.type;
                object value = item.Value.value;
                templateString = templateString.Replace("{" + name + "}", "{" + idx.ToString() + "}");
                string param = cmd.AddParameterIn(name, paramType, value);
                names.Add(param);
                idx++;
            }

            // Index i refers to names[i], which lines up with idx because both follow the same
            // enumeration of the parameters dictionary.
            cmd.CommandText = string.Format(templateString, names.ToArray());
        }
    }
} // namespace
