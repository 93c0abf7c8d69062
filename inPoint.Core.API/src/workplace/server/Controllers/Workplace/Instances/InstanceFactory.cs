/*
 * Builds the per-request working context from a WorkplaceToken. Create resolves the token's user,
 * opens a Nornenia connection for them and a Unify connection over it, then hands these to the
 * private constructor, which adds four new empty caches. Callers read the connections and token
 * through the properties and fill the caches themselves, since the factory only creates them. Each
 * instance starts with its own dictionaries, so cached users, breadcrumbs, formats and
 * localizations live as long as the factory object.
 */
using System;
using System.Collections.Generic;
using wpcommon;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using workplace.server.usermodule;


namespace workplace.server.Controllers.Workplace.Instances
{
    class InstanceFactory
    {
        #region CONSTRUCTOR and PROPERTIES

        private readonly WorkplaceToken _token;
        private readonly IPrincipalInfo _currentUser;
        private readonly NorneniaWCF _norneniaWcf;
        private readonly UnifyWcf _unifyWcf;
        /// <summary>
        /// The properties return these same Dictionary instances rather than copies, so anything a
        /// caller adds is seen by every later reader of this factory.
        /// </summary>
        private readonly Dictionary<int, UserDetails> _userCache;
        private readonly Dictionary<string, string> _breadcrumbCache;
        private readonly Dictionary<int, ElementFormat> _formatCache;
        private readonly Dictionary<string, List<LocalizationValue>> _localizationsCache;

        /// <summary>
        /// Private, so instances come only from Create or other members of this class; every
        /// argument is checked for null before any field is set.
        /// </summary>
        private InstanceFactory(WorkplaceToken token, IPrincipalInfo currentUser, NorneniaWCF norneniaWcf, UnifyWcf unifyWcf)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));
            if (currentUser == null)
                throw new ArgumentNullException(nameof(currentUser));
            if(norneniaWcf == null)
                throw new ArgumentNullException(nameof(norneniaWcf));
            if(unifyWcf == null)
                throw new ArgumentNullException(nameof(unifyWcf));
            _token = token;
            _currentUser = currentUser;
            _norneniaWcf = norneniaWcf;
            _unifyWcf = unifyWcf;
            _userCache = new Dictionary<int, UserDetails>();
            _breadcrumbCache = new Dictionary<string, string>();
            _formatCache = new Dictionary<int, ElementFormat>();
            _localizationsCache = new Dictionary<string, List<LocalizationValue>>();
        }

        /// <summary>
        /// The user is looked up from the token's UserId first, because the Nornenia connection is
        /// opened as that user and the Unify connection is built on top of the Nornenia connection.
        /// </summary>
        public static InstanceFactory Create(WorkplaceToken token)
        {
            if (token == null)
                throw new ArgumentNullException(nameof(token));
            var currentUser = workplace.server.usermodule.Manager.GetUserById(token.UserId);
            var norneniaWcf = new NorneniaWCF(currentUser);
            var unifyWcf = new UnifyWcf(norneniaWcf);
            return new InstanceFactory(token, currentUser, norneniaWcf, unifyWcf);
        }

        /// <summary>
        /// The token is kept as given, so its locale, time interval and search settings stay
        /// reachable for code that receives only the factory.
        /// </summary>
        public WorkplaceToken Token => _token;

        public IPrincipalInfo CurrentUser => _currentUser;

        public NorneniaWCF NorneniaWcf => _norneniaWcf;

        public UnifyWcf UnifyWcf => _unifyWcf;

        public Dictionary<int, UserDetails> UserCache => _userCache;

        public Dictionary<string, string> BreadcrumbCache => _breadcrumbCache;

        public Dictionary<int, ElementFormat> FormatCache => _formatCache;

        public Dictionary<string, List<LocalizationValue>> LocalizationsCache => _localizationsCache;

        #endregion CONSTRUCTOR and PROPERTIES

        
    }
}
