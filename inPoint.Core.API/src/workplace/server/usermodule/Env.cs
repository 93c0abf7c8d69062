using System.Collections.Generic;
using inPoint.Core.API.Calendar;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using wpcommon;

namespace workplace.server.usermodule
{
    /// <summary>
    /// What the calendar item builders share for one calendar request: the token, the user, the
    /// services and caches of formats, users, localizations and breadcrumbs (so each is read once).
    /// </summary>
    public partial class Env
    {
        public Env(CalendarTokenPatern token, IPrincipalInfo currentUser, NorneniaWCF norneniaWcf, UnifyWcf unifyWcf)
        {
            Token = token;
            CurrentUser = currentUser;
            NorneniaWcf = norneniaWcf;
            UnifyWcf = unifyWcf;
        }

        public CalendarTokenPatern Token { get; }

        public IPrincipalInfo CurrentUser { get; }

        public NorneniaWCF NorneniaWcf { get; }

        public UnifyWcf UnifyWcf { get; }

        public Dictionary<int, ElementFormat> FormatCache { get; } = new Dictionary<int, ElementFormat>();

        public Dictionary<int, UserDetails> UserCache { get; } = new Dictionary<int, UserDetails>();

        public Dictionary<string, List<LocalizationValue>> LocalizationsCache { get; } = new Dictionary<string, List<LocalizationValue>>();

        public Dictionary<string, string> BreadcrumbCache { get; } = new Dictionary<string, string>();
    }
}
