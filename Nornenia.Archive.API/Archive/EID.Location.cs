namespace Nornenia.Archive
{
    public partial class EID
    {
        /// <summary>
        /// The EID of a document with the location given as an int (as the archive location id is read from
        /// configuration); the location must fit a short.
        /// </summary>
        public EID(int location, short archive, short archiveUnit, string docId)
            : this(checked((short)location), archive, archiveUnit, docId)
        {
        }
    }
}
