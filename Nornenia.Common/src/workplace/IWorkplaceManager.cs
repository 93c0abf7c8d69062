/*
 * Supplies a module with the database type, connection string and schema.
 */
using Nornenia.DB;


namespace workplace
{
	public interface IWorkplaceManager
	{
		DatabaseType dbtype();
		string dbconnectionstring();
		string dbschema();
	}
}
