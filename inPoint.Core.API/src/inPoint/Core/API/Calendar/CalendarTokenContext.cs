using System;
using Nornenia.API;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using workplace.server.usermodule;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// The services a calendar request works with: the token's user (calendar URLs are called
    /// without a login, the signed token names the user) with its own NorneniaWCF / UnifyWcf and
    /// the per-request caches of <see cref="Env"/>.
    /// </summary>
    public partial class CalendarTokenContext : Env
    {
        private CalendarTokenContext(CalendarTokenPatern token, IPrincipalInfo user, NorneniaWCF norneniaWcf, UnifyWcf unifyWcf)
            : base(token, user, norneniaWcf, unifyWcf)
        {
        }

        public static CalendarTokenContext Build(CalendarTokenPatern token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));

            IPrincipalInfo user = Manager.GetUserById(token.UserId)
                ?? throw new ArgumentException("The calendar token's user " + token.UserId + " does not exist.", nameof(token));
            var norneniaWcf = new NorneniaWCF(user);
            var unifyWcf = new UnifyWcf(norneniaWcf);
            return new CalendarTokenContext(token, user, norneniaWcf, unifyWcf);
        }
    }
}
