/*
 * Stores one statement string with two independent flags, Execute defaulting to true and
 * IgnoreError to false, each exposed through a plain read-write property.
 */
using System;

namespace wpcommon
{
    [Serializable]
    public class ConfigurationDBScriptLine
    {
        bool ignoreError = false;
        bool execute = true;
        string statement = string.Empty;
        public ConfigurationDBScriptLine(string statement)
        {
            // Stores the argument unchanged, so a null argument replaces the empty-string default.
            this.statement = statement;
        }

        public bool Execute
        {
            get { return execute; }
            set { execute = value; }
        }

        public bool IgnoreError
        {
            get { return ignoreError; }
            set { ignoreError = value; }
        }

        public string Statement
        {
            get { return statement; }
            set { statement = value; }
        }
    }
}
