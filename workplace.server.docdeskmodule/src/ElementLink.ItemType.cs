using Nornenia.Archive.API;

namespace workplace.server.docdeskmodule
{
    // The kind of item a link points at, under the name the Unify service uses.
    public partial class ElementLink
    {
        public LinkItemType ItemType
        {
            get { return LinkItemType; }
        }
    }
}
