namespace Nornenia.WCF
{
    /// <summary>
    /// The Unify server settings (read by UnifyWcf and SearchManager), stored as public user data of the
    /// tenant under typeof(UnifyUserData).FullName (UnifyWcf writes them there); empty settings when none
    /// were stored.
    /// </summary>
    public partial class NorneniaWCF
    {
        public Nornenia.Unify.Common.ServerSettings ServerSettings
        {
            get
            {
                var data = Nornenia.Unify.Common.UnifyUserData.CreateFromByteArray(
                    UserGetPublicData(typeof(Nornenia.Unify.Common.UnifyUserData).FullName));
                return data?.ServerSettings ?? new Nornenia.Unify.Common.ServerSettings();
            }
        }
    }
}
