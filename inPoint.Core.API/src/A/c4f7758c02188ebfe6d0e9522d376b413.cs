using System;
using workplace.server.usermodule;

namespace A
{
    /// <summary>
    /// Provider of the shared-item calendar entries (A.ShareCalendarItem): hands them the calendar
    /// request's environment.
    /// </summary>
    internal partial class c4f7758c02188ebfe6d0e9522d376b413
    {
        public c4f7758c02188ebfe6d0e9522d376b413(Env env)
        {
            Env = env ?? throw new ArgumentNullException(nameof(env));
        }

        public Env Env { get; }
    }
}
