namespace inPoint.Core.Shared
{
    /// <summary>
    /// Names the program shares with its plug-ins: a plug-in's settings are read from
    /// "&lt;plug-in dll&gt;.json" and "&lt;plug-in dll&gt;.env.&lt;environment&gt;.json".
    /// </summary>
    public static partial class ApplicationConstants
    {
        public const string ConfigFileName = ".json";

        /// <summary>Environment variable holding the environment name (as for the web host).</summary>
        public const string EnvironmentKey = "ASPNETCORE_ENVIRONMENT";
    }
}
