using System;
using System.Collections.Generic;
using Nornenia.Security;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        /// <summary>
        /// State and disposal of the site-admin rights iterator (its MoveNext, Current and
        /// GetEnumerator stand in the other part of the class). A new instance starts in state -2 (created, not yet
        /// enumerated) when made for a caller, or 0 when GetEnumerator hands out a fresh copy.
        /// </summary>
        private sealed partial class AssignedRightsEnumerator
        {
            private int state;
            private readonly int initialThreadId;
            private AssignedRights currentRights;
            internal UnifyWcf owner;
            internal List<AssignedRights> RightsList;
            private List<AssignedRights> rightsSource;
            private List<AssignedRights>.Enumerator rightsEnumerator;
            private string[] folderPaths;
            private string[] documentPaths;

            public AssignedRightsEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            /// <summary>
            /// Releases the source enumerator when the iterator is inside the loop (-3) or
            /// suspended after a match (1); in every other state there is nothing to release.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (state == -3 || state == 1)
                {
                    ReleaseEnumerator();
                }
            }
        }
    }
}
