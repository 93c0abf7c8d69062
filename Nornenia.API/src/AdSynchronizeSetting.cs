using System;

namespace Nornenia.API
{
    /// <summary>
    /// Bit flags to be combined with |. Default (0) means none is set.
    /// </summary>
    [Flags]
    public enum AdSynchronizeSetting : int
    {
        Default = 0,                              //egyik sem bekapcsolt -> alapértelmezés használata
        Principal = 1,                            //user alapadatai (username, email, fullName, enabled)
        ExtendedProps = 1024,                     //user extended adatai (enabled db alapján, is admin)
        AccountPicture = 2048,                    //user/csoport képeinek importálása
        Membership = 4,                           //felhasználó csoporthoz való tartozásának összerendelése
        DeleteDisabled = 8,
        UpdateDeletedADUsers = 16,
        /// <summary>
        /// All is 2^27-1, which sets every bit below 2^27 and therefore includes every flag listed
        /// here.
        /// </summary>
        All = 134217727,                          //összes bekapcsolása
        // Members below: the names the user module's AD synchronisation uses,
        // each the same bit as the member above with the meaning its comment gives; ImportGroup is a bit of its own.
        None = Default,
        SynchronizeObject = Principal,
        SyncToProperties = ExtendedProps,
        SaveAvatar = AccountPicture,
        UpdateGroupMembership = Membership,
        CheckUserLogonStatus = DeleteDisabled,
        UpdateDeletedPrincipals = UpdateDeletedADUsers,
        ImportGroup = 32,
        // Used by NorneniaWCF: ASS_Nothing = no option (Default);
        // ONLY_GROUPS imports a group without its members (the group bit alone).
        ASS_Nothing = Default,
        ONLY_GROUPS = ImportGroup
    }
}
