namespace Nornenia.API
{
    public partial class CustomAction
    {
        /// <summary>
        /// The user the action is for (0: every user of the tenant); the WCF service logs it
        /// (NorneniaWCF.ActionCreate/ActionUpdate).
        /// </summary>
        public int UserId { get; set; }
    }
}
