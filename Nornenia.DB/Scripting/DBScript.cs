using System;
using System.Collections.Generic;
using static Nornenia.DB.DBAccess;

namespace Nornenia.DB.Scripting
{
    /// <summary>
    /// A change script: the statements that a <see cref="DBConnectionLogger"/> ran between <see cref="DBScriptFactory.BeginScript"/>
    /// and <see cref="CommitScript()"/>. Committing writes them, with the script type and message, to the log4net logger
    /// <c>Nornenia.DB.Scripting</c> (info); <see cref="SetAsFailed"/> writes them as failed (error). A script disposed
    /// without either is logged as abandoned (warning).
    /// </summary>
    public partial class DBScript : IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Nornenia.DB.Scripting");
        private readonly DBConnectionLogger _connection;
        private readonly List<string> _statements = new List<string>();
        private bool _finished;

        internal DBScript(DBConnectionLogger connection, ScriptType type)
        {
            _connection = connection;
            Type = type;
        }

        public ScriptType Type { get; }

        /// <summary>The statements recorded so far.</summary>
        public IReadOnlyList<string> Statements => _statements;

        /// <summary>True after <see cref="CommitScript()"/>.</summary>
        public bool Committed { get; private set; }

        /// <summary>True after <see cref="SetAsFailed"/>.</summary>
        public bool Failed { get; private set; }

        internal void Record(string statement)
        {
            if (!_finished)
                _statements.Add(statement);
        }

        public void CommitScript()
        {
            CommitScript(null);
        }

        public void CommitScript(string message)
        {
            Finish();
            Committed = true;
            Log.Info(Describe("committed", message));
        }

        public void SetAsFailed(string error)
        {
            Finish();
            Failed = true;
            Log.Error(Describe("failed", error));
        }

        private void Finish()
        {
            if (_finished)
                throw new InvalidOperationException($"The {Type} script is already {(Committed ? "committed" : "marked failed")}.");
            _finished = true;
            if (_connection.CurrentScript == this)
                _connection.CurrentScript = null;
        }

        private string Describe(string state, string message)
        {
            return $"Script {Type} {state}" + (string.IsNullOrEmpty(message) ? string.Empty : ": " + message)
                + (_statements.Count > 0 ? Environment.NewLine + string.Join(";" + Environment.NewLine, _statements) : string.Empty);
        }

        public void Dispose()
        {
            if (_finished)
                return;
            _finished = true;
            if (_connection.CurrentScript == this)
                _connection.CurrentScript = null;
            Log.Warn(Describe("abandoned", null));
        }
    }
}
