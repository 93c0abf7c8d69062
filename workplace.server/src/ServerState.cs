/*
 * Enumerates server initialization states with fixed integer values.
 */
namespace workplace.server
{
    public enum ServerState
    {
        NotInitialized = 0,
        Initializing = 1,
        InitializedWithError = 2,
        /// <summary>
        /// Value 10 leaves a gap after 2.
        /// </summary>
        Initialized = 10
    } // ServerState
	
}
