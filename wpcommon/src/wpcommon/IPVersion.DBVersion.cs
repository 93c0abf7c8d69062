namespace wpcommon
{
    public partial class IPVersion
    {
        /// <summary>
        /// The database version these libraries are compiled for (<see cref="wpcommon.DBVersion.Version"/>),
        /// e.g. "2019.3.0.002"; compared with the version stored in the database.
        /// </summary>
        public static string DBVersion
        {
            get { return wpcommon.DBVersion.Version; }
        }
    }
}
