/*
 * Builds a per-user syndication feed for a WCF web endpoint and returns it as RSS 2.0 or Atom 1.0.
 * The static constructor fills the shared static managers and configuration once per AppDomain.
 * Each instance wraps one NorneniaWCF and builds its own data access, format and search managers
 * from those statics. GetFeed reads the query string, applies the user's culture and loads
 * localized templates. It then joins items from shares, reminders and each subscribed element, and
 * the search backend for subscriptions is picked from configuration flags.
 */
using log4net;
using Nornenia.Archive;
using Nornenia.Config;
using Nornenia.Unify.Common;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Syndication;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml;
using workplace.server.docdeskmodule;
using wpcommon;
using DefaultFeedTemplates = Nornenia.Unify.Common.SystemLocalization.DefaultFeedTemplates;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    ///     This represents the WCF Server
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        private const string HtmlHeader = "<html><head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'/></head><body>";
        private const string HtmlFooter = "</body></html>";
        /// <summary>
        /// Static, so one searcher per int key is shared across all service instances and threads;
        /// ConcurrentDictionary lets concurrent requests read and add entries.
        /// </summary>
        private static ConcurrentDictionary<int, inPoint.Fulltext.Searcher> searcherCache = new ConcurrentDictionary<int, inPoint.Fulltext.Searcher>();
        private DataAccess dataAccess;
        private ElementFormatManager elementFormatManager;
        private SearchManager searchManager;
        private static ElementManager elementManager;
        private static UnifyWcfConfiguration configuration;
        private Nornenia.WCF.NorneniaWCF norneniaWcf;
        private static NorneniaFTSearchWcf ftSearchService;
        private static PermissionManager permissionManager;
        private static ShareManager shareManager;
        private static ReminderManager reminderManager;
        private static ConcurrentDictionary<int, SettingsProvider> settingsProviders;
        private static readonly ILog log = LogManager.GetLogger(ResourceStrings.StringLookup.GetString(62745));
        private static readonly SwLog stopWatchLog = new SwLog(ResourceStrings.StringLookup.GetString(62745));
        private static NorneniaConfigSection.Archive archiveConfig;
        private const string ArchiveSourceName = "UNIFYARCHIVE";
        /// <summary>
        /// One shared, static list holding a single Equal-operator parameter, built once when the
        /// type initializes.
        /// </summary>
        private static readonly List<SearchParam> searchParams = new List<SearchParam>{new SearchParam(ResourceStrings.StringLookup.GetString(60343),false,SearchOperator.Equal,0)};
        private static NorneniaConfigLoader<NorneniaConfigSection> configLoader;
        private const string UserDisplayNamesKey = "UserIdNameDisplayNames";
        private static int defaultGroupId;
        private string watchedFolder;
        private static List<string> cacheKeys = new List<string>();
        private static FileSystemWatcher fileWatcher = null;
        private static object watcherLock = new object();
        private static object configLock = new object();
        /// <summary>
        /// Both app settings are read once at type initialization; the SystemPassword value is
        /// decrypted then and kept for the AppDomain's lifetime.
        /// </summary>
        private static readonly string appSetting = ConfigurationManager.AppSettings["ApplicationPath"];
        private static readonly string decryptedSetting = ConfigurationFileManager.DecryptString(ConfigurationManager.AppSettings["SystemPassword"]);
        private const string IdPrefix = "ID:";
        private ISchemaRetriever schemaRetriever;
        private IElementListResultBuilder elementListResultBuilder;
        private DocTemplates.Service.IService docService;
        private DocTemplates.Service.ServiceFactory docServiceFactory;

        /// <summary>
        /// AssemblyResolve is hooked before InitializeStatics so assemblies loaded during
        /// initialization can already be resolved. The exception is logged and rethrown, so the
        /// type fails to initialize and every later use of UnifyWcf raises
        /// TypeInitializationException.
        /// </summary>
        static UnifyWcf()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            log.Debug(ResourceStrings.StringLookup.GetString(62836));
            try
            {
                InitializeStatics();
            }
            catch (Exception e)
            {
                log.Error(ResourceStrings.StringLookup.GetString(62895), e);
                throw;
            }
        }

        /// <summary>
        /// The parameterless constructor is the one WCF uses per instance; the other lets a caller
        /// supply its own NorneniaWCF.
        /// </summary>
        public UnifyWcf() : this(new Nornenia.WCF.NorneniaWCF())
        {
        }

        /// <summary>
        /// The order matters because dataAccess is passed into elementFormatManager, and both go
        /// into searchManager; the static managers are already set because the static constructor
        /// runs before any instance constructor.
        /// </summary>
        public UnifyWcf(Nornenia.WCF.NorneniaWCF norneniaWCF)
        {
            norneniaWcf = norneniaWCF;
            dataAccess = new DataAccess(norneniaWCF);
            elementFormatManager = new ElementFormatManager(norneniaWCF, configuration, dataAccess, permissionManager);
            searchManager = new SearchManager(ftSearchService, norneniaWCF, permissionManager, elementManager, dataAccess, configuration, archiveConfig, elementFormatManager);
        }

        private string GetLocalizedValue(List<LocalizationValue> localizations, int localizationId)
        {
            // Takes the first entry with a matching Id; when none matches, the template text
            // becomes an empty string rather than null.
            var localization = localizations.FirstOrDefault(loc => loc.Id == localizationId);
            if (localization == null)
                return string.Empty;
            return localization.Value;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SyndicationFeedFormatter GetFeed()
        {
            try
            {
                Dictionary<DefaultFeedTemplates, string> templates = new Dictionary<DefaultFeedTemplates, string>();

                string daysVar = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["days"];
                // Default window of 30 days; if "days" is present but not an integer, TryParse
                // sets days to 0 and the window starts today. Example: days=7 gives fromDate =
                // today's midnight minus 7 days.
                int days = 30;

                if (daysVar != null) { bool result = Int32.TryParse(daysVar, out days); }

                DateTime fromDate = DateTime.Today - TimeSpan.FromDays(days);
                DateTime? toDate = null;

                var fromDateVar = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["fromdate"];
                var toDateVar = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["todate"];

                // Explicit dates override the days window only when both are given; one without
                // the other is ignored. Only a given end date limits the items.
                if (fromDateVar != null && toDateVar != null)
                {
                    try
                    {
                        // Parsed with the thread's culture before the user's culture is set below.
                        // If toDate fails to parse, fromDate has already been replaced while
                        // toDate stays null, so no end limit applies.
                        fromDate = DateTime.Parse(fromDateVar);
                        toDate = DateTime.Parse(toDateVar);
                    }
                    catch (FormatException) { }
                }

                // Default 1; a non-integer "limit" leaves 0 after TryParse. The value is only
                // written into the "limit" feed extension below.
                int limiter = 1;

                string limiterVar = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["limit"];
                if (limiterVar != null) { bool result = Int32.TryParse(limiterVar, out limiter); }

                string who_am_i_language = ResourceStrings.NorneniaWcfAccessor.GetUser(norneniaWcf.CurrentNorneniaUser).ClientSettings.Language;
                // An unknown language name makes CultureInfo throw, which the outer catch turns
                // into the error feed.
                var culture = new CultureInfo(who_am_i_language);
                // The DefaultThread properties change the default culture for threads in the
                // AppDomain that have no explicit culture, not just this request's thread.
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;

                //Get all localization variables based on the language of the user
                List<LocalizationValue> localizations = norneniaWcf.LocalizationGetAll("feedtemplates", who_am_i_language, true);
                foreach (DefaultFeedTemplates template in Enum.GetValues(typeof(DefaultFeedTemplates)))
                {
                    var text = GetLocalizedValue(localizations, (int)template);
                    // Templates whose enum name ends with "_FEED" are wrapped in a complete UTF-8
                    // HTML page, the same text as HtmlHeader and HtmlFooter.
                    if (template.ToString().EndsWith("_FEED"))
                        text = "<html><head><meta http-equiv='Content-Type' content='text/html;charset=UTF-8'/></head><body>" + text + "</body></html>";

                    templates.Add(template, text);
                }

                // The "{username}" placeholder in the localized title is replaced with the current
                // user's full name.
                var feed = new SyndicationFeed(templates[DefaultFeedTemplates.FEED_TITLE].Replace("{username}", norneniaWcf.CurrentNorneniaUser.FullName), templates[DefaultFeedTemplates.FEED_DESCRIPTION], new Uri("http://feed.example"));
                feed.Language = who_am_i_language;
                feed.Copyright = new TextSyndicationContent("Copyright Example Vendor 2013");
                feed.LastUpdatedTime = new DateTimeOffset(DateTime.UtcNow);
				SyndicationPerson author = new SyndicationPerson("EXAMPLE VENDOR");

                feed.Authors.Add(author);
                feed.Generator = "Atom 1.0 / RSS 2.0 Feed-o-matic";

                //Set extended parameters in feed
                feed.AttributeExtensions.Add(new XmlQualifiedName("xmlns", "http://www.w3.org/2000/xmlns/"), "http://www.vendor.example/archive/2016/sm");
                feed.ElementExtensions.Add("fromdate", "http://www.vendor.example/archive/2016/sm", ResourceStrings.StringLookup.GetString(23061));
                feed.ElementExtensions.Add("limit", "http://www.vendor.example/archive/2016/sm", limiter);
                feed.ElementExtensions.Add("lastupdate", "http://www.vendor.example/archive/2016/sm", DateTime.UtcNow);

                var subscriptions = norneniaWcf.UserGetSubscriptions();
                // Concat and Where are deferred, so the sources are joined lazily and enumerated
                // when the formatter writes the feed. Shares come first, then reminders, then each
                // subscription's items in subscription order.
                feed.Items = getShares(templates, fromDate).Concat(getReminders(templates, fromDate));

                foreach (ElementLink element in subscriptions)
                {
                    feed.Items = feed.Items.Concat(GetItemsForLink(templates, element.Url, fromDate));
                }

                // Comparing DateTimeOffset with a DateTime converts the DateTime using the local
                // offset unless its Kind is UTC.
                if (toDate != null)
                    feed.Items = feed.Items.Where(item => item.LastUpdatedTime <= toDate.Value);

                var option = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["type"];
                if (option != null)
                {
                    // Only "atom", in any letter case, selects Atom; a missing or other "type"
                    // value gives RSS 2.0.
                    if (option.Equals("atom", StringComparison.InvariantCultureIgnoreCase))
                        return new Atom10FeedFormatter(feed);
                }

                return new Rss20FeedFormatter(feed);
            }
            catch (Exception ex)
            {
                log.Exception(ex, "GetFeed");
                // Any failure still returns a valid RSS feed, titled "ERROR" with the exception
                // message as its description, so clients get a feed instead of a fault.
                return new Rss20FeedFormatter(new SyndicationFeed("ERROR", ex.Message, new Uri("http://feed.example")));
            }
        }

        private IEnumerable<SyndicationItem> GetItemsForLink(Dictionary<DefaultFeedTemplates, string> templates, string elementUri, DateTime fromDate)
        {
            // Elasticsearch is used only when it is enabled and IntraFind is not; in every other
            // combination, including both or neither enabled, the IntraFind path runs.
            if (ConfigurationFileManager.IndexElasticSearch && !ConfigurationFileManager.IndexIntraFind)
            {
                return GetElasticItems(templates, elementUri, fromDate);
            }
            else
            {
                return GetIntraFindItems(templates, elementUri, fromDate);
            }
        }

        private T GetNameValue<T>(List<CommonItemURI.NameValue> data, string name, T defaultValue)
        {
            // The name match is exact and case-sensitive, and the first match wins when names
            // repeat.
            var nameValue = data.FirstOrDefault(dt => dt.Name == name);
            // Convert.ChangeType uses the current thread culture, which GetFeed may have set to
            // the user's. Example: Value "42" with T=int returns 42, and a missing name returns
            // defaultValue. A value that cannot convert throws instead of falling back to the
            // default.
            return nameValue == null ? defaultValue : (T)Convert.ChangeType(nameValue.Value, typeof(T));
        }
    }
}
