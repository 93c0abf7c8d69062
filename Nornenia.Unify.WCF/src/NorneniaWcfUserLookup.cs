using System;
using Nornenia.API;
using Nornenia.WCF;
using UserManager = workplace.server.usermodule.Manager;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// User look-ups that UnifyWcf runs through its NorneniaWCF (inside CallNorneniaWcf): a user by id
    /// (UserFind), the current user's record (UserInfo), and the user manager that turns a security
    /// user (found by its guid) into the flat <see cref="Nornenia.API.UserInfo"/>.
    /// </summary>
    internal static class NorneniaWcfUserExtensions
    {
        /// <summary>The user with the given id as the WCF service returns it (UserGetById).</summary>
        public static FoundUser UserFind(this INorneniaWCF wcf, int userId)
        {
            UserInfo info = wcf.UserGetById(userId);
            if (info == null)
                throw new ArgumentException($"User {userId} not found.", nameof(userId));
            return new FoundUser(info);
        }

        /// <summary>The flat record of a user that is already known (e.g. the current user).</summary>
        public static UserInfo UserInfo(this INorneniaWCF wcf, NorneniaUser user)
        {
            if (user == null || user.Id == null)
                return null;
            return wcf.UserGetById(user.Id.Value);
        }

        /// <summary>The user manager over the user registry of the service.</summary>
        public static IUser UserGetUserManager(this INorneniaWCF wcf)
        {
            return new UserRegistry(wcf);
        }

        private sealed class UserRegistry : IUser
        {
            private readonly INorneniaWCF m_wcf;

            public UserRegistry(INorneniaWCF wcf)
            {
                m_wcf = wcf;
            }

            public UserInfo Info(SecUser user)
            {
                if (user == null)
                    return null;
                if (user.Guid != Guid.Empty)
                {
                    UserDetails details = UserManager.FindUserDetailsByGuid(user.Guid);
                    if (details != null)
                        return Nornenia.API.UserInfo.FromUserDetails(details);
                }
                return user.UserId > 0 ? m_wcf.UserGetById(user.UserId) : null;
            }
        }
    }

    /// <summary>A user found by id: its guid (the key of the security registry) and its flat record.</summary>
    internal sealed class FoundUser
    {
        public FoundUser(UserInfo info)
        {
            Info = info;
        }

        public UserInfo Info { get; }

        public int id => Info.Id;

        public string user_guid => Info.UserGuid;
    }

    /// <summary>Access to the security registry of users (by guid).</summary>
    internal sealed class SecServer
    {
        private readonly bool m_useCache;

        /// <param name="useCache">true: users may come from the user module's cache.</param>
        public SecServer(bool useCache)
        {
            m_useCache = useCache;
        }

        /// <summary>The security user with the given guid (text form); an empty or invalid guid gives an empty user.</summary>
        public SecUser GetSecurityUser(string userGuid)
        {
            Guid guid;
            Guid.TryParse(userGuid ?? string.Empty, out guid);
            return new SecUser(guid);
        }
    }

    /// <summary>A security user: its guid, and its id once known.</summary>
    internal sealed class SecUser
    {
        public SecUser(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public int UserId { get; set; }
    }

    /// <summary>The user manager: display data of a security user.</summary>
    internal interface IUser
    {
        UserInfo Info(SecUser user);
    }
}
