using System;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>XML read from the database (a stored definition or setting) could not be parsed.</summary>
        [Serializable]
        public partial class XmlException : Exception
        {
            public XmlException(string message)
                : base(message)
            {
            }

            public XmlException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }
    }
}
