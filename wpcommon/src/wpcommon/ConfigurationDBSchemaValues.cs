namespace wpcommon
{
    /// <summary>
    /// Names of database objects that the configuration scripts create themselves.
    /// </summary>
    public static class ConfigurationDBSchemaValues
    {
        /// <summary>Oracle sequence that numbers the rows of systemscriptsexecutions.</summary>
        public const string seq_systemscriptsexecutions = "seq_systemscriptsexecutions";
    }
}
