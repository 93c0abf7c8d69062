using System;
using workplace.server.usermodule;

namespace A
{
    /// <summary>
    /// Provider of the shared-item calendar entries (A.ShareCalendarItem): hands them the calendar
    /// request's environment.
    /// </summary>
    internal partial class ShareCalendarItemProvider
    {
        public ShareCalendarItemProvider(Env env)
        {
            Env = env ?? throw new ArgumentNullException(nameof(env));
        }

        public Env Env { get; }
    }
}
