using static Nornenia.DB.DBAccess;

namespace Nornenia.DB.Scripting
{
    /// <summary>Begins change scripts on a <see cref="DBConnectionLogger"/> (its <c>Factory</c>).</summary>
    public partial class DBScriptFactory
    {
        private readonly DBConnectionLogger _connection;

        public DBScriptFactory(DBConnectionLogger connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Begins recording the statements that the connection runs, until the script is committed or marked failed.
        /// A connection records one script at a time; a script begun while another is open ends the older one.
        /// </summary>
        public DBScript BeginScript(ScriptType type)
        {
            DBScript script = new DBScript(_connection, type);
            _connection.CurrentScript = script;
            return script;
        }
    }
}
