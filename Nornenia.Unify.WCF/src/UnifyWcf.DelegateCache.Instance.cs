using System;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        // The cached delegates of UnifyWcf: one shared instance whose methods are handed out as delegates,
        // and the lazily created note-date selectors.
        private sealed partial class DelegateCache
        {
            internal static readonly DelegateCache Instance = new DelegateCache();

            internal static Func<UserNote, DateTime> ChildDateSelectorOne;
            internal static Func<UserNote, DateTime> ChildDateSelectorTwo;
            internal static Func<UserNote, DateTime> ChildDateSelectorThree;
        }
    }
}
