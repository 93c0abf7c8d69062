namespace Nornenia.Unify.Common
{
    public partial class ItemLink
    {
        /// <summary>Same as SourceItemUri (the spelling of NorneniaWCF's name checks).</summary>
        public string SourceItemURI
        {
            get { return SourceItemUri; }
            set { SourceItemUri = value; }
        }
    }
}
