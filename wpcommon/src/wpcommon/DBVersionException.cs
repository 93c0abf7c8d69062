using System;
using Nornenia;
namespace wpcommon
{
    /// <summary>
    /// Carries both version strings so callers can report the mismatch without parsing the message.
    /// </summary>
    [Serializable]
    public class DBVersionException : NorneniaException
    {
        /// <summary>
        /// Leaves both version properties null.
        /// </summary>
        public DBVersionException()
        {
        }

        public DBVersionException(string message, string currentDbVersion, string expectedDbVersion)
            : base(message)
        {
            this.CurrentDbVersion = currentDbVersion;
            this.ExpectedDbVersion = expectedDbVersion;
        }

        /// <summary>
        /// Gets the current database version
        /// </summary>
        public string CurrentDbVersion { get; private set; }

        /// <summary>
        /// Gets the Expected database version
        /// </summary>
        public string ExpectedDbVersion { get; private set; }
    }


}
