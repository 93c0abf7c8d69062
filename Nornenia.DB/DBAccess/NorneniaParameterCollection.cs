/*
 * Gives name-based access to a NorneniaDBCommand's parameters without holding any of its own.
 * Every member reads through the stored command, so parameters added after construction are seen
 * too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>The parameters of a <see cref="NorneniaDBCommand"/> by name, with or without prefix.</summary>
        public partial class NorneniaParameterCollection
        {
            private readonly NorneniaDBCommand _command;

            internal NorneniaParameterCollection(NorneniaDBCommand command)
            {
                _command = command;
            }

            public IDbDataParameter this[string name] => _command.FindParameter(name);

            public int Count => _command.Parameters.Count;

            /// <summary>
            /// The name goes through CheckParamPrefix before the lookup, whereas the indexer hands
            /// the raw name to FindParameter.
            /// </summary>
            public bool Contains(string name) => _command.Parameters.Contains(CheckParamPrefix(name));
        }
    }
}
