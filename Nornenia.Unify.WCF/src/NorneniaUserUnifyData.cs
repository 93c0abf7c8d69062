using Nornenia.API;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>NorneniaUser.GetUnifyData() of ElementFormatManager (localization language of the current user).</summary>
    internal static class NorneniaUserUnifyData
    {
        /// <summary>
        /// The user's own part of the Unify data: the client settings (the user's language, as
        /// Messages.ServerContext.GetClientSettings gives them). The server settings are the tenant's, read
        /// with ServerContext.GetServerSettings; here they are the empty defaults. Never null.
        /// </summary>
        public static UnifyUserData GetUnifyData(this NorneniaUser user)
        {
            return new UnifyUserData { ClientSettings = Messages.ServerContext.GetClientSettings(user) };
        }
    }
}
