using System;
using System.Collections.Generic;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>A command of a <see cref="DBConnectionLogger"/>: it logs each statement before running it.</summary>
        public partial class DBCommandLogger : NorneniaDBCommand
        {
            public DBCommandLogger(NorneniaDBConnection connection, System.Data.Common.DbCommand command)
                : base(connection, command)
            {
            }

            protected override void OnExecuting()
            {
                DBConnectionLogger.LogStatement(this);
            }
        }
    }
}
