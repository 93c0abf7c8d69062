/*
 * Defines the synchronization source kinds, with invalid as the zero default.
 */
using Nornenia;

namespace workplace.server.usermodule
{
    public enum SynchSource
    {
        invalid = 0,
        ad = 1,
        sql = 2,
        oracle = 3
    }
}
