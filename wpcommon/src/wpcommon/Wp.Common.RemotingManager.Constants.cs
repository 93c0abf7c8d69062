namespace wpcommon
{
    // The special names of the remoting access lists that RemotingManager compares with.
    // Nested, so that no second top-level "Constants" type competes with those of other projects.
    public partial class RemotingManager
    {
        private static class Constants
        {
            /// <summary>An access list of only this name allows every client and user.</summary>
            public const string EVERYONE = "EVERYONE";

            /// <summary>Client name standing for this machine, also when it has no network adapter.</summary>
            public const string LOOPBACK = "LOOPBACK";
        }
    }
}
