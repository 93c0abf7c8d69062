/*
 * Supplies the database connection string, schema and type to workplace code by reading the shared
 * configuration file manager. Each call reads the current value, and nothing is cached here.
 */
using Nornenia.DB;
using workplace;

namespace inPoint.Jobs
{
    public class SimpleWorkplaceManager : IWorkplaceManager
    {
        public SimpleWorkplaceManager()
        {
        }

        public string dbconnectionstring()
        {
            return wpcommon.ConfigurationFileManager.NorneniaDbConnectionstring;
        }

        public string dbschema()
        {
            return wpcommon.ConfigurationFileManager.NorneniaDbSchema;
        }

        public DatabaseType dbtype()
        {
            return wpcommon.ConfigurationFileManager.NorneniaDbType;
        }
    }
}
