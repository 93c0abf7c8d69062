namespace Nornenia.WCF
{
    /// <summary>
    /// NorneniaWCF.ServerSettings (part 014 UnifyWcf.svc.cs, SearchManager.4.cs; helper unify6): the Unify
    /// server settings stored as public user data of the tenant under typeof(UnifyUserData).FullName
    /// (UnifyWcf.29.cs writes them there); empty settings when none were stored.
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
