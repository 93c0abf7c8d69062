/*
 * Declares helpers the query plugin uses: locating its configuration section, listing queries, and
 * reading a request's JSON body. It also pairs arguments with their configured DbTypes, creates a
 * database command, and binds SQL text and typed parameters to it.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using inPoint.Core.Plugins.Query.Config;
using inPoint.Core.SDK.Plugins;
using Microsoft.Extensions.Configuration;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace inPoint.Core.Plugins.Query
{
    public interface IQueryPluginUtils
    {
        (QueryConfigSection section, string sectionPath) GetConfigSection(IConfiguration pluginsConfig, string pluginsConfigPath);

        List<object> ListQueries(IApiCustomPluginContext ctx);

        Task<Dictionary<string, object>> LoadJsonBody(IApiCustomPluginContext ctx);

        Dictionary<string, (DbType type, object value)> PackQueryArguments(Dictionary<string, object> arguments, QueryConfigEntry queryConfig);

        NorneniaDBCommand CreateCommand(NorneniaDBConnection con, IDbTransaction dbTrans);

        void DbSetCommandAndParams(NorneniaDBCommand cmd, string sql, Dictionary<string, (DbType type, object value)> parameter);
    }
}
