using System;
using System.Runtime.Serialization;
using Nornenia;

namespace wpcommon
{
    /// <summary>
    /// A statement of a configuration DB script failed and was not marked to ignore errors; the
    /// message carries the original error (see ConfigurationDBScript.Execute).
    /// </summary>
    [Serializable]
    public class DBScriptException : NorneniaException
    {
        public DBScriptException(string message)
            : base(message)
        {
        }

        protected DBScriptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
