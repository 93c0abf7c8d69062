using System;
using workplace.server.usermodule;

namespace inPoint.Core.API.Calendar
{
    /// <summary>Requests the calendar builders hand to the reminder items.</summary>
    public static partial class Unify
    {
        /// <summary>The export of one calendar request: its environment and token (period).</summary>
        public partial class ExportQuery
        {
            public ExportQuery(Env env)
            {
                Env = env ?? throw new ArgumentNullException(nameof(env));
            }

            public Env Env { get; }

            public CalendarTokenPatern Token => Env.Token;
        }
    }
}
