namespace RepositoryDB
{
    public partial class NORNENIA_REPOSITORY
    {
        /// <summary>The table's name without schema; DataAccess.initialized puts the NORNENIA schema before it.</summary>
        public const string DB_NAME = "NORNENIA_REPOSITORY";
    }
}
