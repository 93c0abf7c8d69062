namespace Nornenia.ADSynchronization
{
    public abstract partial class ADObject
    {
        /// <summary>The directory attribute with the account flags (disabled, locked, ...).</summary>
        protected const string AD_USER_ACCOUNTCONTROL_PROPERTY = "userAccountControl";
    }
}
