namespace workplace.AccessControlModule
{
    public partial class DataAccess
    {
        /// <summary>Schema prefix with trailing dot ("schema."), empty when no schema is set; put before table and procedure names.</summary>
        internal string SchemaPrefix
        {
            get { return string.IsNullOrEmpty(schema) ? string.Empty : schema + "."; }
        }
    }
}
