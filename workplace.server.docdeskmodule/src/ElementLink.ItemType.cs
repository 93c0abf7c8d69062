using Nornenia.Archive.API;

namespace workplace.server.docdeskmodule
{
    // Added for part 014 (UnifyWcf.31.cs, helper unify4): the kind of item a link points at under its other name.
    public partial class ElementLink
    {
        public LinkItemType ItemType
        {
            get { return LinkItemType; }
        }
    }
}
