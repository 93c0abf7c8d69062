namespace Nornenia.Archive
{
    /// <summary>
    /// The qualified ("schema.table") names of the tables of one archive unit: document descriptions,
    /// contents, content extensions and the unit info.
    /// </summary>
    public partial class TableNames
    {
        public TableNames(string desc, string cont, string ext, string info)
        {
            Desc = desc;
            Cont = cont;
            Ext = ext;
            Info = info;
        }

        public string Desc { get; private set; }

        public string Cont { get; private set; }

        public string Ext { get; private set; }

        /// <summary>The unit's info table.</summary>
        public string Info { get; private set; }
    }
}
