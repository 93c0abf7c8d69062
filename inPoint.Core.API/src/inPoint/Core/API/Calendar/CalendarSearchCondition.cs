using System;
using workplace.server.usermodule;

namespace inPoint.Core.API.Calendar
{
    /// <summary>The search-form part of a calendar request: its environment and token (period, form).</summary>
    public partial class CalendarSearchCondition
    {
        public CalendarSearchCondition(Env env)
        {
            Env = env ?? throw new ArgumentNullException(nameof(env));
        }

        public Env Env { get; }

        public CalendarTokenPatern Token => Env.Token;
    }
}
