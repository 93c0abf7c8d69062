using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using Cryptography;
using inPoint.Common;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using Nornenia;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB;
using Ixvavik.Core;
using static Nornenia.DB.DBAccess;

using WebGlobalization = System.Web.Configuration.GlobalizationSection;

namespace wpcommon
{
	/// <summary>
	/// Holds nornenia configuration settings of the web application.
	/// </summary>
    public partial class ConfigurationFileManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds our instance of the nornenia internal configuration file. 
        /// </summary>
        private static Configuration applicationConfiguration = null;

        /// <summary>
        /// Holds the parsed nornenia section. Its FilePath is the file reread on reloads, and the static
        /// constructor may replace this instance.
        /// </summary>
        private static NorneniaConfigLoader LoaderNorneniaConfig = new NorneniaConfigLoader();

        /// <summary>
        /// Holds all possible archive databases
        /// </summary>
        private static Dictionary<short, ArchiveDB> _archiveDatabases = new Dictionary<short, ArchiveDB>();

        /// <summary>
        /// Defines the identity provider for user authentication and profile management.
        /// </summary>
        private static readonly StringConfigItem _fldIdentityProvider = new StringConfigItem("IdentityProvider", "", LoadIdentityProvider);

        /// <summary>
        /// The supported conversions keyed by their target file ending.
        /// </summary>
        private static Dictionary<string, List<string>> _norneniaSupportedConversions = null;

        /// <summary>
        /// Last probe times of the conversion service checks. Null means never probed, which forces
        /// a probe on the first read.
        /// </summary>
        private static DateTime? _norneniaConversionServiceTimestamp = null;
        private static DateTime? _norneniaConversionServiceWSTimestamp = null;
        private static DateTime? _norneniaTiffConverterWSTimestamp = null;
        private static DateTime? _norneniaOcrConverterWSTimestamp = null;

        private static FileAssociations _fileAssociations = null;

        /// <summary>
        /// The server uris.
        /// </summary>
        private static string[] serverWsAdresses = null;

        /// <summary>
        /// Defines the timeout of asynchronous web service calls.
        /// </summary>
        private static TimeSpan asynchtimeout = TimeSpan.MaxValue;

        //cache
        private static Dictionary<string, Hashtable> htConfigInfo = new Dictionary<string, Hashtable>();

        private static bool? _rawErrorViewersRight;
        private static bool _isCheckedUrlGenerator = false;

        /// <summary>
        /// Defines the current domain.
        /// </summary>
        private static string[] _fldCurrentDomain = null;

        /// <summary>
        /// Null and 0 mean not yet resolved. They are filled from the nornenia config's default archive
        /// or from the archive service.
        /// </summary>
        private static string systemArchiveName = null;
        private static short systemArchiveId = 0;

        /// <summary>
        /// Holds the file extension regular expressions for PDF from which files can be converted to thumbnail
        /// </summary>
        private static List<string> _pdfConverterExtensions = null;

        /// <summary>
        /// Holds the file extension regular expressions for TIFF conversion
        /// </summary>
        private static List<string> _tifConverterExtensions = null;

        /// <summary>
        /// Holds the file extension regular expressions for JPEG conversion
        /// </summary>
        private static List<string> _jpegConverterExtensions = null;

        /// <summary>
        /// Checks that the NorneniaConversionService web service exists.
        /// </summary>
        private static bool? NorneniaConversionService_checked = null;

        /// <summary>
        /// Checks that the NorneniaConversionService web service endpoint exists.
        /// </summary>
        private static bool? NorneniaConversionServiceWS_checked = null;

        /// <summary>
        /// Checks that the NorneniaTiffConveter web service exists.
        /// </summary>
        private static bool? NorneniaTiffConverterWS_checked = null;

        /// <summary>
        /// Checks that the NorneniaOcrConveter web service exists.
        /// </summary>
        private static bool? NorneniaOcrConverterWS_checked = null;

        /// <summary>
        /// Holds the NORNENIA conversion service connection
        /// </summary>
        private static IServiceContract norneniaConversionService = null;

        private static BoolConfigItem _Clipping = new BoolConfigItem("Clipping", false);
        private static BoolConfigItem _Stamps = new BoolConfigItem("Stamps", false);
        private static BoolConfigItem _WP4_Auditieren = new BoolConfigItem("WP4_Auditieren", false);
        private static BoolConfigItem _WP4_CacheEforms = new BoolConfigItem("WP4_CacheEforms", true);
        private static BoolConfigItem _InheritPermissionsInSearch = new BoolConfigItem("InheritPermissionsInSearch", false);
        private static BoolConfigItem _WP4_XmlSchemaParserOn = new BoolConfigItem("WP4_XmlSchemaParserOn", false);
        private static BoolConfigItem _AdHocVisible = new BoolConfigItem("AdHocVisible", false);
        private static BoolConfigItem _ShowTaskTimeLimitLabel = new BoolConfigItem("ShowTaskTimeLimitLabel", true);
        private static BoolConfigItem _WP4_AnnoRightCaching = new BoolConfigItem("WP4_AnnoRightCaching", false);
        private static BoolConfigItem _DeleteDocAllowedForWorkItem = new BoolConfigItem("DeleteDocAllowedForWorkItem", true);
        private static BoolConfigItem _DeleteDocsAllowed = new BoolConfigItem("DeleteDocsAllowed", false);
        private static BoolConfigItem _FullTextEnabled = new BoolConfigItem("FullTextEnabled", false);
        private static BoolConfigItem _ServerLess = new BoolConfigItem("ServerLess", false);
        private static BoolConfigItem _FormEnabled = new BoolConfigItem("FormEnabled", true);
        private static BoolConfigItem _HighlightLocales = new BoolConfigItem("HighlightLocales", false);
        private static BoolConfigItem _WP4_ShowBarcode = new BoolConfigItem("WP4_ShowBarcode", false);
        private static BoolConfigItem _AutoImportUser = new BoolConfigItem("AutoImportUser", false);
        private static BoolConfigItem _AutoUpdateUser = new BoolConfigItem("AutoUpdateUser", false);
        private static BoolConfigItem _WP4_LDAP_IncludeSECGROUPs = new BoolConfigItem("WP4_LDAP_IncludeSECGROUPs", false);
        private static BoolConfigItem _WP_ShowPdfExtensions = new BoolConfigItem("WP_ShowPdfExtensions", false);
        private static BoolConfigItem _WP_ShowTiffExtensions = new BoolConfigItem("WP_ShowTiffExtensions", false);
        private static BoolConfigItem _WP_ShowOcrExtensions = new BoolConfigItem("WP_ShowOcrExtensions", false);
        private static BoolConfigItem _WP_ShowThumbnailExtensions = new BoolConfigItem("WP_ShowThumbnailExtensions", false);
        private static BoolConfigItem _DisplayComponentAlert = new BoolConfigItem("DisplayComponentAlert", false);
        private static BoolConfigItem _InboxAutoLoadAll = new BoolConfigItem("InboxAutoLoadAll", true);
        private static BoolConfigItem _allowAllUnrelatedDocuments = new BoolConfigItem("AllowAllUnrelatedDocuments", false);
        private static BoolConfigItem _CustomLocalization = new BoolConfigItem("CustomLocalization", false);
        private static BoolConfigItem _WP_AutoExpandDocGrouping = new BoolConfigItem("WP_AutoExpandDocGrouping", true);
        private static BoolConfigItem _ParentLookupRequired = new BoolConfigItem("ParentLookupRequired", false);
        private static BoolConfigItem _PermissionCheckInAllLevels = new BoolConfigItem("PermissionCheckInAllLevels", false);

        private static IntConfigItem _RemotingPort = new IntConfigItem("RemotingPort", 4000);
        private static IntConfigItem _MailServerPort = new IntConfigItem("MailServerPort", 25);
        private static IntConfigItem _userListRowCount = new IntConfigItem("UserListRowCount", 15);
        private static IntConfigItem _folderResultRowCount = new IntConfigItem("FolderResultRowCount", 100);
        private static IntConfigItem _docResultRowCount = new IntConfigItem("DocResultRowCount", 100);
        private static IntConfigItem _wfGroupsResultRowCount = new IntConfigItem("WfGroupsResultRowCount", 100);
        private static IntConfigItem _fullTextResultRowCount = new IntConfigItem("FullTextResultRowCount", 100);
        private static IntConfigItem _xmlSchemMappingPeriod = new IntConfigItem("XmlSchemMappingPeriod", 1);
        private static IntConfigItem _MaxXmlCacheDirSize = new IntConfigItem("MaxXmlCacheDirSize", 500);
        private static IntConfigItem _XmlCacheSizeCheckPeriod = new IntConfigItem("XmlCacheSizeCheckPeriod", 60);
        private static IntConfigItem _MaxXmlResultCacheSize = new IntConfigItem("MaxXmlResultCacheSize", 20);
        private static IntConfigItem _XmlResultPageSize = new IntConfigItem("XmlResultPageSize", 500);
        private static IntConfigItem _RemindCheckTime = new IntConfigItem("RemindCheckTime", 60);
        private static IntConfigItem _BatchFinishCheckTime = new IntConfigItem("BatchFinishCheckTime", 1);
        private static IntConfigItem _BatchFinishThreadCount = new IntConfigItem("BatchFinishThreadCount", 30);
        private static IntConfigItem _ProcessTimeLimitCheckTime = new IntConfigItem("ProcessTimeLimitCheckTime", 60);
        private static IntConfigItem _NorneniaAsynchTimeout = new IntConfigItem("NorneniaAsynchTimeout", 30);
        private static IntConfigItem _lookupLimit = new IntConfigItem("LookupLimit", 500);
        private static IntConfigItem _resultLimit = new IntConfigItem("ResultLimit", 500);
        private static IntConfigItem _AdUpdateInterval = new IntConfigItem("AdUpdateInterval", 24);
        private static IntConfigItem _MaxDownloadSizeKb = new IntConfigItem("MaxDownloadSizeKb", 250000);
        private static IntConfigItem _MaxTaskRecordCount = new IntConfigItem("MaxTaskRecordCount", 50);
        private static IntConfigItem _MaxTaskListRecordCount = new IntConfigItem("MaxTaskListRecordCount", 50);
        private static IntConfigItem _InboxUpdateSec = new IntConfigItem("InboxUpdateSec", 600);
        private static IntConfigItem _AclResultRowCount = new IntConfigItem("AclResultRowCount", 25);
        private static IntConfigItem _ReportServerTimeoutSec = new IntConfigItem("ReportServerTimeoutSec", 300);
        private static IntConfigItem _tempFolderCleanupInterval = new IntConfigItem("TempFolderCleanupInterval", 60);
        private static IntConfigItem _CurrentMailSendType = new IntConfigItem("CurrentMailSendType", 0);
        /// <summary>
        /// Seconds between probes of the conversion service, shared by both probe properties.
        /// </summary>
        private static IntConfigItem _norneniaConversionServiceUriRecheckInterval = new IntConfigItem("NorneniaConversionServiceUriRecheckIntervalInSeconds", 600);
        private static IntConfigItem _SessionPingIntervalInSeconds = new IntConfigItem("SessionPingIntervalInSeconds", 300);
        private static IntConfigItem _MaxRecentLinks = new IntConfigItem("MaxRecentLinks", 15);

        /// <summary>
        /// Parsed form of the system archive connection string, and the source for NorneniaDbServer,
        /// NorneniaDbName and NorneniaDbUser.
        /// </summary>
        private static DbConnectionStringBuilder _connStringBuilder = new DbConnectionStringBuilder();

        private static StringConfigItem _ldapDomain = new StringConfigItem("LdapDomain");
        private static StringConfigItem _fallbackNTDomain = new StringConfigItem("FallbackNTDomain");
        private static StringConfigItem _ldapUser = new StringConfigItem("LdapUser", null);
        private static StringConfigItem _ldapPassword = new StringConfigItem("LdapPassword", null);
        private static StringConfigItem _authenticationServerWp = new StringConfigItem("AuthenticationServer", "");
        private static StringConfigItem _authenticationServerDb = new StringConfigItem("AuthenticationServerDb", "");
        private static StringConfigItem _WP4_LDAP_USER_PATH = new StringConfigItem("WP4_LDAP_USER_PATH", "");
        private static StringConfigItem _WP4_LDAP_GROUP_PATH = new StringConfigItem("WP4_LDAP_GROUP_PATH", "");
        private static StringConfigItem _pluginDir = new StringConfigItem("PluginDir", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"));
        private static StringConfigItem _WfAdmin = new StringConfigItem("WfAdmin", "WfAdministrators");
        private static StringConfigItem _WfNotificationSender = new StringConfigItem("WfNotificationSender", "WfAdmin");
        private static StringConfigItem _WfStatusFields = new StringConfigItem("WfStatusFields");
        private static StringConfigItem _CancelProcessSubject = new StringConfigItem("CancelProcessSubject", "");
        private static StringConfigItem _CancelProcessBody = new StringConfigItem("CancelProcessBody", "");
        private static StringConfigItem _conditionFail = new StringConfigItem("ConditionFail", "Condition failed");
        private static StringConfigItem _NorneniaConversionServiceURI = new StringConfigItem("NorneniaConversionServiceURI", "net.tcp://localhost/NorneniaConversionService");
        private static StringConfigItem _norneniaTIFFConverterWS = new StringConfigItem("NorneniaTIFFConverterWS", "http://localhost/NorneniaTiffConverter/Service.asmx");
        private static StringConfigItem _norneniaOCRConverterWS = new StringConfigItem("NorneniaOCRConverterWS", "http://localhost/NorneniaOcrConverter/Service.asmx");
        private static StringConfigItem _norneniaThumbnailConverterWS = new StringConfigItem("NorneniaThumbnailConverterWS", "http://localhost/NorneniaThumbnailConverter/Service.asmx");
        private static StringConfigItem _norneniaJpegConverterWS = new StringConfigItem("NorneniaJpegConverterWS", "http://localhost/NorneniaJpegConverter/Service.asmx");
        private static StringConfigItem _inpointMailViewerUser = new StringConfigItem("InpointMailViewerUser", "");
        private static StringConfigItem _cacheDirectory = new StringConfigItem("PoolRootDirectory", null, InitPoolRootDirectory);
        private static StringConfigItem _norneniaUser = new StringConfigItem("NorneniaUser");
        private static StringConfigItem _UrlEncryptionKey = new StringConfigItem("UrlEncryptionKey", "<url-encryption-key>");
        private static IntConfigItem _UrlEncryptionSeconds = new IntConfigItem("UrlEncryptionSeconds", 1800);
        private static StringConfigItem _SystemArchiveUnit = new StringConfigItem("SystemArchiveUnit", "Default");
        private static StringConfigItem _rootPassword = new StringConfigItem("RootPassword", null, DecryptRootPassword);
        private static StringConfigItem _nornenia4Url = new StringConfigItem("Nornenia4Url", "", TrimTrailingSlashes);
        private static StringConfigItem _sharingNotificationText = new StringConfigItem("SharingNotificationText");
        private static StringConfigItem _sharingNotificationSubject = new StringConfigItem("SharingNotificationSubject");
        private static StringConfigItem _LogPath = new StringConfigItem("LogPath", "");
        private static StringConfigItem _orderDocumentsBy = new StringConfigItem("OrderDocumentsBy", "");
        private static StringConfigItem _xmlCacheDirectory = new StringConfigItem("XmlCacheDirectory");
        private static StringConfigItem _saOrderOpenTasksBy = new StringConfigItem("SAOrderOpenTasksBy", "TaskId");
        private static StringConfigItem _saOrderClosedTasksBy = new StringConfigItem("SAOrderClosedTasksBy", "ClosedOn");
        private static StringConfigItem _saOrderReminTasksBy = new StringConfigItem("SAOrderReminTasksBy", "TaskId");
        private static StringConfigItem _localeDefinition = new StringConfigItem("LocaleDefinition", "en-US", LowerCaseLocaleDefinition);
        private static StringConfigItem _initialPanel = new StringConfigItem("InitialPanel");
        private static StringConfigItem _loginPage = new StringConfigItem("LoginPage", "Login.aspx");
        private static StringConfigItem _proxyName = new StringConfigItem("ProxyName", "localhost");
        private static StringConfigItem _cachePath = new StringConfigItem("CachePath", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NorneniaCache"));
        private static StringConfigItem _taskActionRendering = new StringConfigItem("TaskActionRendering");
        private static StringConfigItem _sessionState = new StringConfigItem("SessionState");
        private static StringConfigItem _impersonationUsers = new StringConfigItem("ImpersonationUsers");
        private static StringConfigItem _rootUser = new StringConfigItem("RootUser");
        private static StringConfigItem _log4netConfigFile = new StringConfigItem("Log4NetConfigFile", "", ValidateLog4NetConfigFile);
        private static StringConfigItem _NorneniaCustomerConfigFile = new StringConfigItem("NorneniaCustomerConfigFile", "");
        private static GlobalizationConfigItem _CultureDefault = new GlobalizationConfigItem("Culture");
        private static GlobalizationConfigItem _CultureUIDefault = new GlobalizationConfigItem("UICulture");
        private static StringConfigItem _reportServerUrl = new StringConfigItem("ReportServerUrl", null, TrimTrailingSlashes);
        private static StringConfigItem _reportServerFolder = new StringConfigItem("ReportServerFolder", "", EnsureLeadingSlash);
        private static StringConfigItem _reportServerUser = new StringConfigItem("ReportServerUser");
        private static StringConfigItem _reportServerPassword = new StringConfigItem("ReportServerPassword", null, DecryptValue);
        private static StringConfigItem _errorRecipients = new StringConfigItem("ErrorRecipients", "");
        private static StringConfigItem _errorSender = new StringConfigItem("ErrorSender", "");
        private static StringConfigItem _rawErrorViewers = new StringConfigItem("RawErrorViewers", "");
        private static StringConfigItem _serverWsUri = new StringConfigItem("ServerWsUri", "", InitServerWsAddresses);
        private static StringConfigItem _limitedLevelsinWorkflowPublishingDialog = new StringConfigItem("LimitedLevelsinWorkflowPublishingDialog", "");
        private static StringConfigItem _norneniaFTSearch = new StringConfigItem("NorneniaFTSearch", "", ExpandNorneniaFTSearch);
        private static StringConfigItem _norneniaFTSearchWebResult = new StringConfigItem("NorneniaFTSearchWebResult", "", ExpandNorneniaFTSearchWebResult);
        private static StringConfigItem _fulltextConfig = new StringConfigItem("FulltextConfig");
        private static StringConfigItem _norneniaWebDavRoot = new StringConfigItem("NorneniaWebDavRoot", "", ExpandNorneniaWebDavRoot);

        private static BoolConfigItem _ReinitializeTempTablesOnStartup = new BoolConfigItem("ReinitializeTempTablesOnStartup", false);
        private static BoolConfigItem _indexElasticSearch = new BoolConfigItem("IndexElasticSearch", false);
        private static BoolConfigItem _indexIntraFind = new BoolConfigItem("IndexIntraFind", true);
        private static BoolConfigItem _AxonivyV70IsInUse = new BoolConfigItem("AxonivyV70IsInUse", false);
        private static StringConfigItem _webUrl = new StringConfigItem("WebUrl", string.Empty);
        private static BoolConfigItem _webImpersonate = new BoolConfigItem("WebImpersonate", false);
        private static StringConfigItem _secureParamsSecret = new StringConfigItem("SecureParamsSecret", string.Empty);
        private static BoolConfigItem _webservicesEnabled = new BoolConfigItem("StandAlone", false);
        private static BoolConfigItem _HsmEnabled = new BoolConfigItem("EnableHSMRetrieval", false);

        /// <summary>
        /// Static wrapper class for configuration items
        /// </summary>
        private class EnumConfigItem<TEnum> where TEnum : struct, IConvertible
        {
            /// <summary>
            /// Enum setting parsed by name, case-insensitively, from the gateway.wpcommon section
            /// and cached after the first successful read. An optional ValueLoaded handler sees the
            /// parsed value.
            /// </summary>
            public delegate void ValueLoadedHandler(TEnum value, EnumConfigItem<TEnum> sender);
            public event ValueLoadedHandler ValueLoaded;

            private string key;
            private TEnum defaultValue;
            private bool loaded;
            private TEnum cachedValue;

            public EnumConfigItem(string key)
                : this(key, default(TEnum))
            {
            }

            public EnumConfigItem(string key, TEnum defaultValue)
                : this(key, defaultValue, null)
            {
            }

            public EnumConfigItem(string key, TEnum defaultValue, ValueLoadedHandler handler)
            {
                this.key = key;
                this.defaultValue = defaultValue;
                this.loaded = false;

                if (handler != null)
                {
                    this.ValueLoaded += handler;
                }
            }

            public TEnum DefaultValue
            {
                get
                {
                    return this.defaultValue;
                }
                set
                {
                    this.defaultValue = value;
                    this.loaded = false;
                }
            }

            public TEnum Value
            {
                get
                {
                    if (!this.loaded)
                    {
                        // No default is passed here, so a missing key yields null and the enum
                        // default is used below.
                        string value = getDecryptedString(this.key);

                        if (!string.IsNullOrEmpty(value))
                        {
                            // A name not defined in TEnum makes Enum.Parse throw
                            // ArgumentException. Loaded stays false, so each later read throws
                            // again. Numeric text is also accepted and can produce a value that
                            // has no name.
                            this.cachedValue = (TEnum)Enum.Parse(typeof(TEnum), value, true);
                        }
                        else
                        {
                            this.cachedValue = this.defaultValue;
                        }

                        if (this.ValueLoaded != null)
                        {
                            this.ValueLoaded(this.cachedValue, this);
                        }

                        this.loaded = true;
                    }

                    return this.cachedValue;
                }
                set
                {
                    this.cachedValue = value;
                    this.loaded = true;
                }
            }

            public string StringValue
            {
                get
                {
                    return this.Value.ToString();
                }
                set {
                	// Empty text resets to default(TEnum), the type's zero value, not to
                	// DefaultValue.
                	if (string.IsNullOrEmpty(value))
                    this.cachedValue = default(TEnum);
                    else
                    this.cachedValue = (TEnum)Enum.Parse(typeof(TEnum), value, true);
                    this.loaded = true;
                }
            }

            public string Key
            {
                get
                {
                    return this.key;
                }
            }

            public override string ToString()
            {
                // Shows the cached value without loading, so before the first read it prints
                // default(TEnum).
                return this.Key + " is set to " + this.cachedValue;
            }
        }

        /// <summary>
        /// Static wrapper class for configuration items
        /// </summary>
        private class StringConfigItem
        {
            /// <summary>
            /// A setting read lazily from the gateway.wpcommon section on first access and cached
            /// until Value or DefaultValue is assigned. An optional ValueLoaded handler can
            /// validate or rewrite the raw value.
            /// </summary>
            public delegate void ValueLoadedHandler(string value, StringConfigItem sender);
            public event ValueLoadedHandler ValueLoaded;

            private string key;
            private string defaultValue;
            private bool loaded;
            private string cachedValue;

            public StringConfigItem(string key)
                : this(key, null)
            {
            }

            public StringConfigItem(string key, string defaultValue)
                : this(key, defaultValue, null)
            {
            }

            public StringConfigItem(string key, string defaultValue, ValueLoadedHandler handler)
            {
                this.key = key;
                this.defaultValue = defaultValue;
                this.cachedValue = null;
                this.loaded = false;

                if (handler != null)
                {
                    this.ValueLoaded += handler;
                }
            }

            public string DefaultValue
            {
                get
                {
                    return this.defaultValue;
                }
                set
                {
                    // Changing the default forces a fresh read on the next access, since the
                    // default applies only when the setting is missing.
                    this.defaultValue = value;
                    this.loaded = false;
                }
            }

            public string Value
            {
                get
                {
                    if (!this.loaded)
                    {
                        this.cachedValue = getDecryptedString(this.key, this.defaultValue);

                        // Handlers rewrite the result by assigning sender.Value, which replaces
                        // cachedValue. The value returned below is therefore the handler's result,
                        // not the raw setting.
                        if (this.ValueLoaded != null)
                        {
                            this.ValueLoaded(this.cachedValue, this);
                        }

                        // Set only after the handler returns. If the handler throws, the item
                        // stays unloaded, and the next read fetches the setting and runs the
                        // handler again.
                        this.loaded = true;
                    }

                    return this.cachedValue;
                }
                // Setting Value bypasses both the configuration and the handler. The value stays
                // until DefaultValue is changed.
                set
                {
                    this.cachedValue = value;
                    this.loaded = true;
                }
            }

            public string Key
            {
                get
                {
                    return this.key;
                }
            }

            /// <summary>
            /// Does not trigger loading, so before the first read it shows "(empty)".
            /// </summary>
            public override string ToString()
            {
                return this.Key + " is set to " + (string.IsNullOrEmpty(this.cachedValue) ? "(empty)" : this.cachedValue);
            }
        }

        /// <summary>
        /// Integer setting from the gateway.wpcommon section with a fallback default.
        /// </summary>
        private class IntConfigItem
        {
            private string key;
            private int defaultValue;
            private bool loaded;
            private int cachedValue;

            public IntConfigItem(string key)
            {
                this.key = key;
                this.defaultValue = 0;
                this.loaded = false;
            }

            public IntConfigItem(string key, int defaultValue)
            {
                this.key = key;
                this.defaultValue = defaultValue;
                this.loaded = false;
            }

            public int DefaultValue
            {
                get
                {
                    return this.defaultValue;
                }
                set
                {
                    this.defaultValue = value;
                    this.loaded = false;
                }
            }

            public int Value
            {
                get
                {
                    if (!this.loaded)
                    {
                        // A missing key or an empty value gives the default.
                        string value = getDecryptedString(this.key);
                        if (string.IsNullOrEmpty(value))
                        {
                            this.cachedValue = this.defaultValue;
                        }
                        else
                        {
                            // Text that is not an integer throws FormatException, and values
                            // beyond the Int32 range throw OverflowException. Both reach the
                            // caller of the property.
                            this.cachedValue = Convert.ToInt32(value);
                        }
                    }

                    return this.cachedValue;
                }
                set
                {
                    this.cachedValue = value;
                    this.loaded = true;
                }
            }
        }

        /// <summary>
        /// Boolean setting in which only "1", "y", "ja" and "true", in any case, count as true.
        /// </summary>
        private class BoolConfigItem
        {
            private string key;
            private bool defaultValue;
            private bool loaded;
            private bool cachedValue;

            public BoolConfigItem(string key, bool defaultValue)
            {
                this.key = key;
                this.defaultValue = defaultValue;
            }

            public bool Value
            {
                get
                {
                    if (!this.loaded)
                    {
                        // The default is passed as "True" or "False", which the comparison below
                        // maps back to the same bool when the key is missing.
                        string value = getDecryptedString(this.key, this.defaultValue.ToString());
                        // Any other text is false, including "yes", "on" and an empty value. For
                        // example, "Y" gives true and "yes" gives false. The comparison uses the
                        // current culture.
                        this.cachedValue = value.Equals("1", StringComparison.CurrentCultureIgnoreCase)
                            || value.Equals("y", StringComparison.CurrentCultureIgnoreCase)
                            || value.Equals("ja", StringComparison.CurrentCultureIgnoreCase)
                            || value.Equals("true", StringComparison.CurrentCultureIgnoreCase);

                        this.loaded = true;
                    }

                    return this.cachedValue;
                }
                set
                {
                    this.cachedValue = value;
                    this.loaded = true;
                }
            }
        }

        /// <summary>
        /// Works like StringConfigItem but reads the system.web/globalization section, whose table
        /// holds only the keys "Culture" and "UICulture".
        /// </summary>
        private class GlobalizationConfigItem
        {
            public delegate void ValueLoadedHandler(string value, GlobalizationConfigItem sender);
            public event ValueLoadedHandler ValueLoaded;

            private string key;
            private string defaultValue;
            private bool loaded;
            private string cachedValue;

            public GlobalizationConfigItem(string key)
                : this(key, null)
            {
            }

            public GlobalizationConfigItem(string key, string defaultValue)
                : this(key, defaultValue, null)
            {
            }

            public GlobalizationConfigItem(string key, string defaultValue, ValueLoadedHandler handler)
            {
                this.key = key;
                this.defaultValue = defaultValue;
                this.cachedValue = null;
                this.loaded = false;

                if (handler != null)
                {
                    this.ValueLoaded += handler;
                }
            }

            public string Value
            {
                get
                {
                    if (!this.loaded)
                    {
                        this.cachedValue = getDecryptedSystemWebString(this.key, this.defaultValue);

                        if (this.ValueLoaded != null)
                        {
                            this.ValueLoaded(this.cachedValue, this);
                        }

                        this.loaded = true;
                    }

                    return this.cachedValue;
                }
                set
                {
                    this.cachedValue = value;
                    this.loaded = true;
                }
            }

            public string Key
            {
                get
                {
                    return this.key;
                }
            }

            public override string ToString()
            {
                string text = this.Key;
                string text2 = " is set to ";
                string text3;
                if (string.IsNullOrEmpty(this.cachedValue))
                {
                    text3 = "(empty)";
                }
                else
                {
                    text3 = this.cachedValue;
                }
                return text + text2 + text3;
            }
        }
        /// <summary>
        /// Initializes the <see cref="ConfigurationFileManager"/> class.
        /// </summary>
        /// <remarks>On the first access to this class it is tried to read the internal configuration file from the file system.</remarks>
        static ConfigurationFileManager()
        {
            // Everything runs inside one try, so any failure is only logged and type
            // initialization never fails. Later reads then fall back to item defaults. A failure
            // part way skips the remaining steps, for example the change handler and the log4net
            // setup.
            try
            {
                // With an explicit config file, settings come from that file through
                // LoadConfiguration. Otherwise they come from the application's own configuration
                // through ConfigurationManager.
                if (!string.IsNullOrEmpty(ConfigurationFileManagerOptions.ConfigFile))
                {
                    LoadConfiguration(ConfigurationFileManagerOptions.ConfigFile); // load the config files
                    // Audit rules are initialized from the same file, and only in this branch.
                    Nornenia.Audit.Rules.Manager.LoadConfiguration(ConfigurationFileManagerOptions.ConfigFile); // inits the rules files
                }
                else
                {
                    LoaderNorneniaConfig = new NorneniaConfigLoader();
                    NorneniaConfigSection norneniaConfigSection = LoaderNorneniaConfig.LoadAndWatch(null, true);
                    // Builds the archive map from the section LoadAndWatch just parsed, without
                    // reading the file a second time.
                    LoadNorneniaConfig(false);
                    object section = ConfigurationFileManager.GetSection("gateway.wpcommon");
                    // Without the gateway.wpcommon section the remaining setup is skipped. The
                    // connection string builder stays empty, archive changes are not picked up,
                    // and log4net is not configured from Log4NetConfigFile.
                    if (section == null)
                    {
                        Logger.Error("Config section (gateway.wpcommon) is missing in Program.exe.Config");
                        return;
                    }

                    // Must follow LoadNorneniaConfig, because NorneniaDbConnectionstring looks up the system
                    // archive in the archive map. An id missing there triggers a file reload and
                    // then KeyNotFoundException.
                    _connStringBuilder.ConnectionString = NorneniaDbConnectionstring;
                    // Subscribed only after the first load, so the initial map is built once here.
                    // Later change events rebuild only the archive map.
                    LoaderNorneniaConfig.ConfigChanged += new NorneniaConfigLoader.ConfigChangedEvt(OnNorneniaConfigChanged);

                    // Reading Log4NetConfigFile runs ValidateLog4NetConfigFile, which throws
                    // ConfigurationErrorsException for a path that does not exist. The outer catch
                    // logs that error.
                    if (!string.IsNullOrEmpty(Log4NetConfigFile))
                    {
                        // ConfigureAndWatch reapplies the log4net file when it is edited, without
                        // restarting the application.
                        ICollection collection = XmlConfigurator.ConfigureAndWatch(new FileInfo(Log4NetConfigFile));
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Error loading configuration file in ConfigurationFileManager: " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Called by the loader's ConfigChanged event. It rebuilds the archive map from the section
        /// the loader already holds. Cached setting items and the parsed connection string keep
        /// their values.
        /// </summary>
        private static void OnNorneniaConfigChanged()
        {
            LoadNorneniaConfig(false);
        }

        /// <summary>
        /// Rebuilds the archive map from the loaded nornenia section, and the system archive from its
        /// default archive. With loadFromFile, the file at LoaderNorneniaConfig.FilePath is parsed
        /// first. Errors are logged and the previous map stays in use.
        /// </summary>
        private static void LoadNorneniaConfig(bool loadFromFile = false)
        {
            try
            {
                if (loadFromFile)
                {
                    var configFile = LoaderNorneniaConfig.FilePath;
                    var norneniaConfigSection = LoaderNorneniaConfig.Load(configFile, replacePasswordWithCrypted: true);
                }

                if (LoaderNorneniaConfig.NorneniaSection != null)
                {
                    // The map is filled into a new dictionary and swapped in at the end. Readers
                    // therefore see either the old map or the complete new one. If the section is
                    // null, the old map is kept.
                    Dictionary<short, ArchiveDB> list = new Dictionary<short, ArchiveDB>();
                    foreach (var archive in LoaderNorneniaConfig.NorneniaSection.archives)
                    {
                        // Duplicate archive ids do not throw; the indexer keeps the last archive
                        // listed with that id.
                        list[archive.id] = new ArchiveDB(archive.id, archive.name, archive.MakeConnectionString(), archive.dbType, archive.dbScheme, archive.TenantId, archive.Status);
                    }

                    // Zero or a negative number means the config names no default archive. The
                    // system archive name and id then keep whatever they held, possibly values
                    // resolved from the archive service.
                    if (LoaderNorneniaConfig.NorneniaSection.defaultArchive > 0)
                    {
                        var archive = LoaderNorneniaConfig.NorneniaSection.archives.FindById(LoaderNorneniaConfig.NorneniaSection.defaultArchive);
                        // A default archive id not found among the archives is ignored the same
                        // way.
                        if (archive != null)
                        {
                            systemArchiveName = archive.name;
                            systemArchiveId = archive.id;
                        }
                    }

                    _archiveDatabases = list;
                }
            }
            catch (Exception exc)
            {
                var undecrypted = "nornenia config file";
                // Reading FilePath is wrapped separately so a failure there cannot stop the
                // original error from being logged.
                try
                {
                    undecrypted = LoaderNorneniaConfig?.FilePath ?? "nornenia config file";
                }
                catch (Exception)
                { }
                Logger.Error("Error loading " + undecrypted + " in ConfigurationFileManager.LoadNorneniaConfig: " + Environment.NewLine + "Last resort, using the connection strings in the web application's config file." + Environment.NewLine + "Expect inconsistencies.", exc);
            }
        }

        /// <summary>
        /// Looks up an archive in the cached map. A miss forces one reload from the file, so
        /// archives added to the file are found without a restart. An id still missing throws
        /// KeyNotFoundException, and every lookup of an unknown id rereads the file.
        /// </summary>
        private static ArchiveDB GetArchiveInternal(short archiveId)
        {
            if (_archiveDatabases.TryGetValue(archiveId, out var archiveDB))
                return archiveDB;

            LoadNorneniaConfig(loadFromFile: true);
            if (_archiveDatabases.TryGetValue(archiveId, out archiveDB))
                return archiveDB;

            throw new KeyNotFoundException(string.Format("No archive database has been loaded for archive {0}", archiveId));
        }

        private static ArchiveDB SystemCurrentArchive
        {
            get {
                    return GetArchiveInternal(SystemArchiveId);
                }
        }


        /// <summary>
        /// Configures log4net from the file named by the appSettings key "log4net.Config".
        /// "log4net.Watch" selects watching and defaults to true when missing or not parseable as a
        /// bool. Errors go to Trace because log4net may not be working yet.
        /// </summary>
        public static void Loadlog4netFromAppSettings(string appConfig)
        {
            string file = null;
            bool watch = true;
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = appConfig;
                AppSettingsSection settings = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).AppSettings;
                file = settings.Settings["log4net.Config"]?.Value;

                string watchString = settings.Settings["log4net.Watch"]?.Value;

                if (!Boolean.TryParse(watchString, out watch)) watch = true;
                
                if (!string.IsNullOrEmpty(file))
                {
                    // Relative paths are resolved against the folder of appConfig:
                    // "C:\App\app.config" with "log4net.xml" gives "C:\App\log4net.xml".
                    if (!Path.IsPathRooted(file))
                    {
                        FileInfo info = new FileInfo(Path.Combine(Path.GetDirectoryName(appConfig), file));
                        file = info.FullName;
                    }

                    FileInfo fi = new FileInfo(file);
                    if (watch)
                    {
                        XmlConfigurator.ConfigureAndWatch(fi);
                    }
                    else
                    {
                        XmlConfigurator.Configure(fi);
                    }
                    
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("log4net config file for application configuration failed: " + file + " error: " + exc.Message);
                // Clearing file routes execution to the fallback below, which configures log4net
                // from appConfig itself and watches it.
                file = null;
            }

            try
            {
                if (string.IsNullOrEmpty(file))
                {
                    FileInfo fi = new FileInfo(appConfig);
                    ICollection collection = XmlConfigurator.ConfigureAndWatch(fi);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("log4net config file for application configuration failed: " + appConfig + " error: " + exc.Message);
                file = null;
            }
        }

        /// <summary>
        /// Loads the configuration file from the file system.
        /// </summary>
        /// <param name="configFile">The path to the configuration file.</param>
        public static void LoadConfiguration(string configFile)
        {
            // Order matters here. The new file and an empty section cache must be in place before
            // anything reads a setting. The connection string builder is refreshed last because it
            // reads the archive map. Items already read keep their cached values until
            // ReloadSettings.
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = configFile;
            applicationConfiguration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            htConfigInfo.Clear();

            try
            {
                // Errors while loading the nornenia section or the archive connect configuration are
                // only logged. LoadNorneniaConfig then works with whatever section the loader still
                // holds.
                NorneniaConfigSection norneniaConfigSection = LoaderNorneniaConfig.Load(configFile, replacePasswordWithCrypted: true);

                NorneniaArchiveConnect.LoadConfiguration(configFile);
            }
            catch (Exception exc)
            {
                Logger.Error("Error loading configuration file in ConfigurationFileManager: " + exc.Message, exc);
            }

            LoadNorneniaConfig();
            _connStringBuilder.ConnectionString = NorneniaDbConnectionstring;
        }

        /// <summary>
        /// Reads a key from gateway.wpcommon. Any failure, such as a missing section or one that is
        /// not a key/value map, yields the default instead of an exception, so config items fall
        /// back silently.
        /// </summary>
        private static string getDecryptedString(string key, string defaultValue = null)
        {
            try
            {
                return GetSectionSetting("gateway.wpcommon", key, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Any failure, including a globalization section of another type, yields the default.
        /// </summary>
        private static string getDecryptedSystemWebString(string key, string defaultValue = null)
        {
            try
            {
                return GetSystemWebGlobalizationSectionSetting("system.web/globalization", key, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Falls back to the IdentityProvider value under HKLM\SOFTWARE\Nornenia when the setting is
        /// empty. The result is lower-cased with invariant rules, so "Ldap" becomes "ldap".
        /// </summary>
        private static void LoadIdentityProvider(string value, StringConfigItem item)
        {
            if (string.IsNullOrEmpty(value))
            {
                // The 32-bit registry view is opened explicitly, so a 64-bit process reads the
                // same key as a 32-bit one.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey("SOFTWARE\\Nornenia", false))
                    {
                        // A missing key or value leaves null, and the item then holds null.
                        value = subKey?.GetValue("IdentityProvider", null, RegistryValueOptions.None) as string;
                    }
                }
            }
            item.Value = value?.ToLowerInvariant();
        }

        /// <summary>
        /// An empty value is allowed. A path that does not exist throws, and because the item stays
        /// unloaded, every read of Log4NetConfigFile throws until the file exists.
        /// </summary>
        private static void ValidateLog4NetConfigFile(string value, StringConfigItem item)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (!System.IO.File.Exists(value))
                {
                    throw new ConfigurationErrorsException(string.Format("The file {0} ({1}) cannot be found!", item.Key, value));
                }
            }
        }

        /// <summary>
        /// Resolves the pool root and creates it on first read; Create does nothing when the
        /// directory already exists. An empty setting gives TEMP\HttpCache\wp. An invalid path or
        /// missing rights throw, and the item is retried on the next read.
        /// </summary>
        private static void InitPoolRootDirectory(string value, StringConfigItem item)
        {
            string path = value;

            if (string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.GetTempPath();
                path = System.IO.Path.Combine(path, "HttpCache");
                path = System.IO.Path.Combine(path, "wp");
            }

            var di = new System.IO.DirectoryInfo(path);
            di.Create();
            // Stores the full path, so a relative setting is resolved against the current working
            // directory at the time of the first read.
            ConfigurationFileManager._cacheDirectory.Value = di.FullName;
        }

        /// <summary>
        /// Lower-cases with current culture rules, so "en-US" becomes "en-us". The value is not
        /// null here, because the default is "en-US" and keys that exist are read as text.
        /// </summary>
        private static void LowerCaseLocaleDefinition(string value, StringConfigItem item)
        {
            ConfigurationFileManager._localeDefinition.Value = value.ToLower();
        }

        /// <summary>
        /// The stored root password is decrypted only when the DecryptRootPassword setting equals
        /// "true" in any case. Any other value or a missing key returns it as stored. Decryption
        /// uses RijndaelSimple, not the Crypter used for the LDAP and report server passwords.
        /// </summary>
        private static void DecryptRootPassword(string value, StringConfigItem item)
        {
            string text = getDecryptedString("DecryptRootPassword", null);
            bool flag = false;
            if (text != null)
            {
                if (text.ToLower() == "true")
                {
                    flag = true;
                }
            }
            if (flag)
            {
                if (value != null)
                {
                    ConfigurationFileManager._rootPassword.Value = Cryptography.RijndaelSimple.Decrypt(value);
                }
            }
        }

        /// <summary>
        /// Null or empty stays as it is. An exception from Crypter.decrypt reaches the reader and
        /// leaves the item unloaded.
        /// </summary>
        private static void DecryptValue(string value, StringConfigItem item)
        {
            if (!string.IsNullOrEmpty(value))
            {
                item.Value = Cryptography.Crypter.decrypt(value);
            }
        }

        private static void TrimTrailingSlashes(string value, StringConfigItem item)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = value.TrimEnd('/');
                value = value.TrimEnd('\\');
                item.Value = value;
            }
        }

        /// <summary>
        /// Prefixes "/" unless the value starts with "/" or a backslash. "Reports" becomes
        /// "/Reports", and the empty default becomes "/".
        /// </summary>
        private static void EnsureLeadingSlash(string value, StringConfigItem item)
        {
            string text = value;
            if (!text.StartsWith("/"))
            {
                if (!text.StartsWith("\\"))
                {
                    text = "/" + text;
                }
            }
            item.Value = text;
        }

        /// <summary>
        /// Builds the server address list unless the setting is exactly "anonymous",
        /// case-sensitive. In that case serverWsAdresses is left unchanged.
        /// </summary>
        private static void InitServerWsAddresses(string value, StringConfigItem item)
        {
            if (value != "anonymous")
            {
                List<string> list = new List<string>();
                try
                {
                    // A DNS lookup failure is only logged; the list then holds the loopback
                    // address and the configured entries.
                    IPAddress[] hostAddresses = Dns.GetHostAddresses(Environment.MachineName);
                    foreach (IPAddress iPAddress in hostAddresses)
                    {
                        list.Add(iPAddress.ToString());
                    }
                }
                catch (Exception exc)
                {
                    ConfigurationFileManager.Logger.Warn("Could not get machine ip addresses", exc);
                }
                // Ensures the IPv4 loopback address is present even when the host lookup does not
                // return it.
                if (!list.Contains("127.0.0.1"))
                {
                    list.Add("127.0.0.1");
                }
                list.AddRange(value.Split(new string[]
                {
            ";"
                }, StringSplitOptions.RemoveEmptyEntries));
                // Trimming happens after empty entries were dropped, so an entry of only spaces
                // becomes an empty string in the result.
                for (int j = 0; j < list.Count; j++)
                {
                    list[j] = list[j].Trim();
                }
                ConfigurationFileManager.serverWsAdresses = list.ToArray();
            }
        }

        private static void ExpandNorneniaFTSearch(string value, StringConfigItem item)
        {
            if (!string.IsNullOrEmpty(value))
            {
                item.Value = Environment.ExpandEnvironmentVariables(value);
            }
        }

        private static void ExpandNorneniaFTSearchWebResult(string value, StringConfigItem item)
        {
            if (!string.IsNullOrEmpty(value))
            {
                item.Value = Environment.ExpandEnvironmentVariables(value);
            }
        }

        private static void ExpandNorneniaWebDavRoot(string value, StringConfigItem item)
        {
            if (!string.IsNullOrEmpty(value))
            {
                item.Value = Environment.ExpandEnvironmentVariables(value);
            }
        }

        /// <summary>
        /// Retrieves the object from section specified.
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        /// <returns>the section retrieved</returns>
        public static object GetSection(string sectionName)
        {
            // Uses the file opened by LoadConfiguration when one was loaded, otherwise the
            // application's own configuration. Returns null for an undeclared section.
            if (ConfigurationFileManager.applicationConfiguration == null)
            {
                return System.Configuration.ConfigurationManager.GetSection(sectionName);
            }

            return ConfigurationFileManager.applicationConfiguration.GetSection(sectionName);
        }

        /// <summary>
        /// Reads the specified section and returns a map of key value pairs.
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        /// <returns>the map as a hashtable</returns>
        private static Hashtable GetHashTableFromSection(string sectionName)
        {
            object section = ConfigurationFileManager.GetSection(sectionName);

            // Sections registered with a dictionary handler come back as a Hashtable.
            if (section is Hashtable)
            {
                return (Hashtable)section;
            }
            else if (section is DefaultSection)
            {
                // fallback for merging configs with non-registered custom sections
                DefaultSection customSection = (DefaultSection)section;
                // A section without a registered handler comes back as DefaultSection. Its raw XML
                // is parsed with DictionarySectionHandler, which reads add, remove and clear
                // elements with key and value attributes.
                string rawXml = Nornenia.Config.ConfigurationInfo.GetRawXml(customSection);
                XmlDocument doc = new XmlDocument();
                doc.Load(XmlReader.Create(new StringReader(rawXml)));
                Hashtable ht = new DictionarySectionHandler().Create(null, null, doc.DocumentElement) as Hashtable;
                return ht;
            }
            else
            {
                // A null section also ends here, so a missing section throws ArgumentException
                // rather than returning null.
                throw new ArgumentException("Section is not a map. Section: " + sectionName + ".");
            }
        }

        /// <summary>
        /// Reads the configuration setting directly by section and key.
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static string GetSectionSetting(string sectionName, string key, string defaultValue = null)
        {
            // Each section is parsed once and cached in htConfigInfo. Later edits are seen only
            // after LoadConfiguration clears the cache or ReloadSettings rebuilds it. If parsing
            // throws, nothing is cached and the next call tries again.
            if (!htConfigInfo.ContainsKey(sectionName))
            {
                htConfigInfo.Add(sectionName, GetHashTableFromSection(sectionName));
            }
            if (htConfigInfo[sectionName] != null)
            {
                if (htConfigInfo[sectionName].ContainsKey(key))
                {
                    // A key that exists returns its text even when empty, which hides the default.
                    // With value "" for LoginPage, string items hold "" rather than "Login.aspx".
                    // Int and enum items fall back to their default, and bool items read false.
                    return htConfigInfo[sectionName][key].ToString() ?? defaultValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Reads the configuration setting from the global web configuration directly by section and key.
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public static string GetSystemWebGlobalizationSectionSetting(string sectionName, string key, string defaultValue = null)
        {
            // Same per-section caching as GetSectionSetting, but the table is built by
            // GetGlobalizationSectionTable.
            if (!htConfigInfo.ContainsKey(sectionName))
            {
                htConfigInfo.Add(sectionName, GetGlobalizationSectionTable(sectionName));
            }
            if (htConfigInfo[sectionName] != null)
            {
                if (htConfigInfo[sectionName].ContainsKey(key))
                {
                    return htConfigInfo[sectionName][key].ToString() ?? defaultValue;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// A missing or differently typed section throws here. getDecryptedSystemWebString turns
        /// that into the default.
        /// </summary>
        private static Hashtable GetGlobalizationSectionTable(string sectionName)
        {
            WebGlobalization configObj = (WebGlobalization)GetSection(sectionName);
            Hashtable ht = new Hashtable();
            ht.Add("Culture", configObj.Culture);
            ht.Add("UICulture", configObj.UICulture);
            return ht;
        }

        /// <summary>
        /// For required settings, a missing key throws ApplicationException naming the key and
        /// section. A missing section throws ArgumentException from GetHashTableFromSection. An
        /// empty value passes.
        /// </summary>
        public static string GetSectionSettingChecked(string sectionName, string key)
        {
            string ret = GetSectionSetting(sectionName, key);
            if (ret == null)
                throw new ApplicationException("Parameter: " + key + " not found in section " + sectionName);
            return ret;
        }

        /// <summary>
        /// Reloads cached settings
        /// </summary>
        public static void ReloadSettings()
        {
            // The keys are copied first because assigning htConfigInfo[key] while enumerating the
            // Keys collection changes the dictionary version and makes the enumerator throw
            // InvalidOperationException.
            string[] keys = new string[htConfigInfo.Keys.Count];
            htConfigInfo.Keys.CopyTo(keys, 0);
            foreach (string key in keys)
            {
                // The globalization entry needs its own reader. Its section is neither a Hashtable
                // nor a DefaultSection, so GetHashTableFromSection would throw ArgumentException
                // for it.
                if (string.Compare(key, "system.web/globalization", true) == 0)
                    htConfigInfo[key] = GetGlobalizationSectionTable(key);
                else
                    htConfigInfo[key] = GetHashTableFromSection(key);
            }

            // Refreshes every static StringConfigItem and GlobalizationConfigItem field by
            // reflection. Bool, int and enum items keep the values they already loaded. Derived
            // caches are not rebuilt: the LDAP domain list, the server addresses, the asynchronous
            // timeout and the file associations all keep their values.
            var members = typeof(ConfigurationFileManager).GetMembers(BindingFlags.Static | BindingFlags.NonPublic);
            foreach (var member in members)
            {
                if (member.MemberType == MemberTypes.Field)
                {
                    FieldInfo fInfo = (FieldInfo)member;
                    if (fInfo.FieldType.Name == typeof(StringConfigItem).Name)
                    {
                        StringConfigItem value = (StringConfigItem)fInfo.GetValue(null);
                        // Assigning Value marks the item loaded with the raw setting, so its
                        // ValueLoaded handler does not run. A missing key falls back to the
                        // default. Decryption, slash trimming, lower-casing and directory creation
                        // are not reapplied.
                        value.Value = getDecryptedString(value.Key, value.DefaultValue);
                        fInfo.SetValue(null, value);
                    }
                    if (fInfo.FieldType.Name == typeof(GlobalizationConfigItem).Name)
                    {
                        GlobalizationConfigItem value = (GlobalizationConfigItem)fInfo.GetValue(null);
                        value.Value = getDecryptedSystemWebString(value.Key);
                        fInfo.SetValue(null, value);
                    }
                }
            }

            // Re-reads the nornenia config file so the archive map follows the refreshed settings. The
            // parsed connection string behind NorneniaDbServer, NorneniaDbName and NorneniaDbUser is not
            // refreshed here.
            LoadNorneniaConfig(loadFromFile: true);
        }

        /// <summary>
        /// Decrypts the specified secret.
        /// </summary>
        /// <param name="secret">The secret.</param>
        /// <returns>the decrypted secret</returns>
        public static string DecryptString(string secret)
        {
            // Null or empty yields null without calling Crypter.
            if (string.IsNullOrEmpty(secret))
                return null;
            else
                return Crypter.decrypt(secret);
        }

        /// <summary>
        /// the complete path to the file
        /// </summary>
        public static string ConfigFile
        {
            get
            {
                // Null when no explicit file was loaded and settings come from the application's
                // own configuration.
                return applicationConfiguration?.FilePath;
            }
        }

        /// <summary>
        /// Gets a value indicating whether clipping is active.
        /// </summary>
        public static bool ClippingActive
        {
            get
            {
                return ConfigurationFileManager._Clipping.Value;
            }
        }

        public static bool StampsActive
        {
            get
            {
                return ConfigurationFileManager._Stamps.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether logging of access control events is switched on or off
        /// </summary>
        /// <value><c>true</c> if switched on; otherwise, <c>false</c>.</value>
        public static bool Auditing
        {
            get
            {
                return ConfigurationFileManager._WP4_Auditieren.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to cache eforms and xml schemes.
        /// </summary>
        public static bool EformCaching
        {
            get
            {
                return ConfigurationFileManager._WP4_CacheEforms.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to inherit permissions in search.
        /// </summary>
        /// <value>
        /// <c>true</c> if [inherit permissions in search]; otherwise, <c>false</c>.
        /// </value>
        public static bool InheritPermissionsInSearch
        {
            get
            {
                return ConfigurationFileManager._InheritPermissionsInSearch.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Xml Schema Parsing is activated.
        /// </summary>
        public static bool XmlSchemaParserOn
        {
            get
            {
                return ConfigurationFileManager._WP4_XmlSchemaParserOn.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether ad hoc process is visible.
        /// </summary>
        public static bool AdHocVisible
        {
            get
            {
                return ConfigurationFileManager._AdHocVisible.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether annotation right caching is on.
        /// </summary>
        public static bool AnnoRightCaching
        {
            get
            {
                return ConfigurationFileManager._WP4_AnnoRightCaching.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to delete doc allowed for work item.
        /// </summary>
        public static bool DeleteDocAllowedForWorkItem
        {
            get
            {
                return ConfigurationFileManager._DeleteDocAllowedForWorkItem.Value;
            }
        }

        /// <summary>
        /// Deletes the doc allowed.
        /// </summary>
        /// <returns></returns>
        public static bool DeleteDocsAllowed
        {
            get
            {
                return ConfigurationFileManager._DeleteDocsAllowed.Value;
            }
        }

        /// <summary>
        /// Determines whether [is full text enabled].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is full text enabled]; otherwise, <c>false</c>.
        /// </returns>
        public static bool FullTextEnabled
        {
            get
            {
                return ConfigurationFileManager._FullTextEnabled.Value;
            }
        }

        /// <summary>
        /// Determines whether [is server less].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is server less]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ServerLess
        {
            get
            {
                return ConfigurationFileManager._ServerLess.Value;
            }
        }

        /// <summary>
        /// Determines whether [is forms fenabled].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is forms enabled]; otherwise, <c>false</c>.
        /// </returns>
        public static bool FormsEnabled
        {
            get
            {
                return ConfigurationFileManager._FormEnabled.Value;
            }
        }

        /// <summary>
        /// Are locale texts highlighted?
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is highlight locales]; otherwise, <c>false</c>.
        /// </returns>
        public static bool HighlightLocales
        {
            get
            {
                return ConfigurationFileManager._HighlightLocales.Value;
            }
        }

        /// <summary>
        /// Should a bar code be shown in wp?
        /// </summary>
        public static bool ShowBarCode
        {
            get
            {
                return ConfigurationFileManager._WP4_ShowBarcode.Value;
            }
        }


        /// <summary>
        /// Determines whether temp tables should be recalculated on startup.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [reinitialize temp tables on startup]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ReinitializeTempTablesOnStartup
        {
            get
            {
                return ConfigurationFileManager._ReinitializeTempTablesOnStartup.Value;
            }
            set
            {
                // Overrides the setting in memory for this process only; the configuration file is
                // not changed.
                ConfigurationFileManager._ReinitializeTempTablesOnStartup.Value = value;
            }
        }

        public static bool AxonivyV70IsInUse
        {
            get { return ConfigurationFileManager._AxonivyV70IsInUse.Value; }
            set { ConfigurationFileManager._AxonivyV70IsInUse.Value = value; }
        }

        /// <summary>
        /// Gets or sets the URL of the web portal
        /// </summary>
        /// <value>The web URL.</value>
        public static string WebUrl
        {
            get
            {
                return _webUrl.Value;
            }
            set
            {
                _webUrl.Value = value;
            }
        }

        public static bool WebImpersonate
        {
            get
            {
                return _webImpersonate.Value;
            }
            set
            {
                _webImpersonate.Value = value;
            }
        }

        public static string SecureParamsSecret
        {
            get
            {
                return _secureParamsSecret.Value;
            }
            set
            {
                _secureParamsSecret.Value = value;
            }
        }

        public static bool IndexElasticSearch
        {
            get
            {
                return _indexElasticSearch.Value;
            }
            set
            {
                _indexElasticSearch.Value = value;
            }
        }

        public static bool IndexIntraFind
        {
            get
            {
                return _indexIntraFind.Value;
            }
            set
            {
                _indexIntraFind.Value = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to automatically import a user on first login.
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic import user]; otherwise, <c>false</c>.
        /// </value>
        public static bool AutoImportUser
        {
            get
            {
                return _AutoImportUser.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to automatically update users data from ldap
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic update user]; otherwise, <c>false</c>.
        /// </value>
        public static bool AutoUpdateUser
        {
            get
            {
                return _AutoUpdateUser.Value;
            }
        }

        /// <summary>
        /// <c>true</c> if [ldap include SEC GROUP]; otherwise, <c>false</c>
        /// </summary>
        public static bool LdapIncludeSecGroup
        {
            get
            {
                return _WP4_LDAP_IncludeSECGROUPs.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the component alert buttons should be visible.
        /// </summary>
        public static bool DisplayComponentAlert
        {
            get
            {
                return ConfigurationFileManager._DisplayComponentAlert.Value;
            }
        }

        public static bool InboxAutoLoadAll
        {
            get
            {
                return ConfigurationFileManager._InboxAutoLoadAll.Value;
            }
        }

        public static bool ShowTaskTimeLimitLabel
        {
            get
            {
                return ConfigurationFileManager._ShowTaskTimeLimitLabel.Value;
            }
        }

        public static bool ShowPdfExtensions
        {
            get
            {
                return ConfigurationFileManager._WP_ShowPdfExtensions.Value;
            }
        }

        public static bool ShowTiffExtensions
        {
            get
            {
                return ConfigurationFileManager._WP_ShowTiffExtensions.Value;
            }
        }

        public static bool ShowOcrExtensions
        {
            get
            {
                return ConfigurationFileManager._WP_ShowOcrExtensions.Value;
            }
        }

        public static bool ShowThumbnailExtensions
        {
            get
            {
                return ConfigurationFileManager._WP_ShowThumbnailExtensions.Value;
            }
        }

        public static bool AutoExpandDocGrouping
        {
            get
            {
                return ConfigurationFileManager._WP_AutoExpandDocGrouping.Value;
            }
        }

        public static bool ReportingWsExists
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether [is raw error viewer] [the specified username].
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>
        ///   <c>true</c> if [is raw error viewer] [the specified username]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRawErrorViewer(string username)
        {
            // "anonymous", in exact case, grants every user. Otherwise the setting is a semicolon
            // list compared case-insensitively. Entries are not trimmed, so "alice; bob" does not
            // match "bob". Any exception yields false.
            try
            {
                if (_rawErrorViewers.Value == "anonymous")
                {
                    return true;
                }

                string[] s = _rawErrorViewers.Value.Split(';');
                foreach (string s1 in s)
                {
                    if (s1.Equals(username, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [allow all unrelated documents].
        /// </summary>
        public static bool AllowAllUnrelatedDocuments
        {
            get
            {
                return _allowAllUnrelatedDocuments.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [custom localization].
        /// </summary>
        public static bool CustomLocalization
        {
            get
            {
                return _CustomLocalization.Value;
            }
        }

        public static bool ParentLookupRequired
        {
            get
            {
                return ConfigurationFileManager._ParentLookupRequired.Value;
            }
        }

        /// <summary>
        /// Gets the remoting port.
        /// </summary>
        public static int RemotingPort
        {
            get
            {
                return _RemotingPort.Value;
            }
        }

        /// <summary>
        /// Gets the mail server port.
        /// </summary>
        public static int MailServerPort
        {
            get
            {
                return _MailServerPort.Value;
            }
        }

        /// <summary>
        /// Gets the user list row count.
        /// </summary>
        public static int UserListRowCount
        {
            get
            {
                return _userListRowCount.Value;
            }
        }

        /// <summary>
        /// Gets the folder result row count.
        /// </summary>
        public static int FolderResultRowCount
        {
            get
            {
                return _folderResultRowCount.Value;
            }
        }

        /// <summary>
        /// Gets the document result row count.
        /// </summary>
        public static int DocResultRowCount
        {
            get
            {
                return _docResultRowCount.Value;
            }
        }

        /// <summary>
        /// Gets the workflow groups result row count.
        /// </summary>
        public static int WfGroupsResultRowCount
        {
            get
            {
                return _wfGroupsResultRowCount.Value;
            }
        }

        /// <summary>
        /// Gets the full text result row count.
        /// </summary>
        public static int FullTextResultRowCount
        {
            get
            {
                return _fullTextResultRowCount.Value;
            }
        }

        /// <summary>
        /// Gets the lookup limit.
        /// </summary>
        public static int LookupLimit
        {
            get
            {
                return _lookupLimit.Value;
            }
        }

        /// <summary>
        /// Gets the result limit.
        /// </summary>
        public static int ResultLimit
        {
            get
            {
                return _resultLimit.Value;
            }
        }

        /// <summary>
        /// Gets the xml schem mapping period.
        /// </summary>
        public static int XmlSchemMappingPeriod
        {
            get
            {
                return ConfigurationFileManager._xmlSchemMappingPeriod.Value;
            }
        }

        /// <summary>
        /// Maximum size of cache directory in bytes
        /// </summary>
        public static int MaxXmlCacheDirSize
        {
            get
            {
                return ConfigurationFileManager._MaxXmlCacheDirSize.Value;
            }
        }

        /// <summary>
        /// Period to check the cache directory size
        /// </summary>
        public static int XmlCacheSizeCheckPeriod
        {
            get
            {
                return ConfigurationFileManager._XmlCacheSizeCheckPeriod.Value;
            }
        }

        /// <summary>
        /// Maximum size of the cached result view in bytes
        /// </summary>
        public static int MaxXmlResultCacheSize
        {
            get
            {
                return ConfigurationFileManager._MaxXmlResultCacheSize.Value;
            }
        }

        public static int XmlResultPageSize
        {
            get
            {
                return ConfigurationFileManager._XmlResultPageSize.Value;
            }
        }

        /// <summary>
        /// Gets the remind check time.
        /// </summary>
        public static int RemindCheckTime
        {
            get
            {
                return ConfigurationFileManager._RemindCheckTime.Value;
            }
        }

        /// <summary>
        /// Gets the batch finish check time.
        /// </summary>
        public static int BatchFinishCheckTime
        {
            get
            {
                return ConfigurationFileManager._BatchFinishCheckTime.Value;
            }
        }

        public static int BatchFinishThreadCount
        {
            get
            {
                return ConfigurationFileManager._BatchFinishThreadCount.Value;
            }
        }

        public static bool PermissionCheckInAllLevels
        {
            get
            {
                return ConfigurationFileManager._PermissionCheckInAllLevels.Value;
            }
        }

        /// <summary>
        /// Gets the process time limit check time.
        /// </summary>
        public static int ProcessTimeLimitCheckTime
        {
            get
            {
                return ConfigurationFileManager._ProcessTimeLimitCheckTime.Value;
            }
        }

        /// <summary>
        /// The interval in minutes to check for user or group updates in connected active directory servers.
        /// </summary>
        public static int AdUpdateInterval
        {
            get
            {
                return ConfigurationFileManager._AdUpdateInterval.Value;
            }
        }        

        /// <summary>
        /// Id of the current archive
        /// </summary>
        /// <returns></returns>
        public static short SystemArchiveId
        {
            get {
                // 0 means the id is not yet resolved. Reading SystemArchive may itself set
                // systemArchiveId from the service's default archive before GetArchiveID runs.
                if (systemArchiveId == 0)
                {
                    systemArchiveId = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous().GetArchiveID(SystemArchive);
                }
                return systemArchiveId;
            }
        }

        /// <summary>
        /// Gets the maximum download size kb.
        /// </summary>
        public static int MaxDownloadSizeKb
        {
            get
            {
                return ConfigurationFileManager._MaxDownloadSizeKb.Value;
            }
        }

        /// <summary>
        /// Gets the maximum number of tasks returned by the webservice.
        /// </summary>
        public static int MaxTaskRecordCount
        {
            get
            {
                return ConfigurationFileManager._MaxTaskRecordCount.Value;
            }
        }

        /// <summary>
        /// Gets the maximum number of tasks returned by the webservice for rendering in search result list. The limit is only applied to pool tasks, not to personal tasks.
        /// </summary>
        public static int MaxTaskListRecordCount
        {
            get
            {
                return ConfigurationFileManager._MaxTaskListRecordCount.Value;
            }
        }

        /// <summary>
        /// Gets the InboxUpdate interval in seconds.
        /// </summary>
        public static int InboxUpdateSec
        {
            get
            {
                return ConfigurationFileManager._InboxUpdateSec.Value;
            }
        }

        /// <summary>
        /// Report server timeout in seconds.
        /// </summary>
        public static int ReportServerTimeoutSec
        {
            get
            {
                return ConfigurationFileManager._ReportServerTimeoutSec.Value;
            }
        }

        /// <summary>
        /// Gets the ACL result row count.
        /// </summary>
        public static int AclResultRowCount
        {
            get
            {
                return ConfigurationFileManager._AclResultRowCount.Value;
            }
        }

        /// <summary>
        /// Gets the current mail send type.
        /// </summary>
        public static int CurrentMailSendType
        {
            get
            {
                return ConfigurationFileManager._CurrentMailSendType.Value;
            }
        }

        /// <summary>
        /// Gets the session ping interval in seconds.
        /// </summary>
        public static int SessionPingIntervalInSeconds
        {
            get
            {
                return ConfigurationFileManager._SessionPingIntervalInSeconds.Value;
            }
        }

        /// <summary>
        /// Gets the max number of recent links that are shown for a user.
        /// </summary>
        public static int MaxRecentLinks
        {
            get
            {
                return ConfigurationFileManager._MaxRecentLinks.Value;
            }
        }

        /// <summary>
        /// Gets the identity authority.
        /// </summary>
        /// <value>
        /// The identity authority.
        /// </value>
        public static string IdentityAuthority
        {
            get
            {
                return _fldIdentityProvider.Value;
            }
        }


        /// <summary>
        /// Determines whether NORNENIA will be connected to an Oracle database.
        /// </summary>
        /// <returns></returns>
        public static bool IsOracle
        {
            get { return NorneniaDbType.IsOracle(); }
        }

        /// <summary>
        /// Determines whether NORNENIA will be connected to a MS SQL database.
        /// </summary>
        /// <returns></returns>
        public static bool IsMSSQL
        {
            get { return NorneniaDbType.IsMSSQL(); }
        }

        /// <summary>
        /// Gets the database schema name.
        /// </summary>
        public static string NorneniaDbSchema
        {
            get { return SystemCurrentArchive.DbScheme; }
        }

        /// <summary>
        /// Gets the database schema name with trailing dot.
        /// </summary>
        public static string NorneniaDbSchemaDot
        {
            get
            {
                return NorneniaDbSchema + ".";
            }
        }

        /// <summary>
        /// Gets the connectionstring.
        /// </summary>
        public static string NorneniaDbConnectionstring
        {
            get { return SystemCurrentArchive.DBConnectionString; }
        }

        /// <summary>
        /// Gets the connectionstring's server.
        /// </summary>
        public static string NorneniaDbServer
        {
            get
            {
                // Reads from the builder filled at startup or in LoadConfiguration; archive
                // reloads do not update it. Keys are matched case-insensitively, and a connection
                // string without "Data Source" gives null.
                if (!_connStringBuilder.ContainsKey("Data Source"))
                    return null;
                return _connStringBuilder["Data Source"] as string;
            }
        }

        /// <summary>
        /// Gets the connectionstring's database name.
        /// </summary>
        public static string NorneniaDbName
        {
            get
            {
                // A connection string without "Initial Catalog" gives null.
                if (!_connStringBuilder.ContainsKey("Initial Catalog"))
                    return null;
                return _connStringBuilder["Initial Catalog"] as string;
            }
        }

        /// <summary>
        /// Gets the connectionstring's user.
        /// </summary>
        public static string NorneniaDbUser
        {
            get
            {
                if (!_connStringBuilder.ContainsKey("User ID"))
                    return null;
                return _connStringBuilder["User ID"] as string;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NorneniaDBConnection"/> class.
        /// </summary>
        /// <returns></returns>
        public static NorneniaDBConnection NorneniaDbConnection
        {
            get
            {
                // Each access creates a new connection object for the system archive.
                return Nornenia.DB.DBAccess.ConnectNorneniaDB(NorneniaDbConnectionstring, NorneniaDbType);
            }
        }

        /// <summary>
        /// Gets a <see cref="DBContext"/> with our standard connection valid for a session.
        /// </summary>
        /// <param name="externalConnection"></param>
        /// <param name="externalTransaction"></param>
        /// <param name="openTransactionForNew"></param>
        /// <returns></returns>
        public static DBContext CreateOrShareConnection(NorneniaDBConnection externalConnection, IDbTransaction externalTransaction, bool openTransactionForNew)
        {
            // Without an external connection, a context owning a new system archive connection is
            // created. It opens a transaction only when openTransactionForNew is true. Otherwise
            // the caller's connection and transaction are wrapped and openTransactionForNew is
            // ignored.
            if (externalConnection == null)
            {
                return DBContext.CreateOwnDBContext(NorneniaDbConnection, openTransactionForNew);
            }
            else
            {
                return DBContext.CreateExternalDBContext(externalConnection, externalTransaction);
            }
        }

        /// <summary>
        /// Gets a <see cref="DBContextLogger"/> with our standard connection valid for a session.
        /// </summary>
        /// <returns></returns>
        public static DBContextLogger CreateOrShareConnectionLogger(DBConnectionLogger externalConnection, IDbTransaction externalTransaction, bool openTransactionForNew)
        {
            // Same rule as CreateOrShareConnection, using a logger connection to the system
            // archive.
            if (externalConnection == null)
            {
                return DBContextLogger.CreateOwnDBContext(DefaultArchiveDbConnectionLogger, openTransactionForNew);
            }
            else
            {
                return DBContextLogger.CreateExternalDBContext(externalConnection, externalTransaction);
            }
        }

        /// <summary>
        /// Gets a <see cref="DBContext"/> with our standard connection valid for a session.
        /// </summary>
        /// <param name="archiveId"></param>
        /// <param name="archiveConnection"></param>
        /// <param name="archiveTransaction"></param>
        /// <returns></returns>
        public static DBContext CreateDefaultConnection(short archiveId, NorneniaDBConnection archiveConnection, IDbTransaction archiveTransaction)
        {
            // Only the system archive id reuses the caller's connection and transaction. Any other
            // id gets a new system archive connection. There, a non-null archiveTransaction only
            // causes a new transaction to be opened, and the caller's transaction object is not
            // passed on.
            if (archiveId == SystemArchiveId)
            {
                // persistent connection = persistent context supported sharing the transaction
                return DBContext.CreateExternalDBContext(archiveConnection, archiveTransaction);
            }
            else
            {
                // use default NORNENIA connection, create own opened context, share transaction
                return DBContext.CreateOwnDBContext(NorneniaDbConnection, archiveTransaction != null);
            }
        }

        /// <summary>
        /// Initializes archive db connection (physical, no transaction, not opened)
        /// </summary>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public static NorneniaDBConnection CreateDbConnection(short archiveId)
        {
            return GetArchiveInternal(archiveId).Connect();
        }

        /// <summary>
        /// Initializes archive db connection (physical, no transaction, not opened)
        /// </summary>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public static DBConnectionLogger CreateDbConnectionLogger(short archiveId)
        {
            return GetArchiveInternal(archiveId).ConnectDBLogger();
        }

        /// <summary>
        /// Gets our standard connection valid for a session.
        /// </summary>
        public static DBConnectionLogger DefaultArchiveDbConnectionLogger
        {
            get
            {
                return CreateDbConnectionLogger(SystemArchiveId);
            }
        }

        /// <summary>
        /// Gets our standard connection valid for a session.
        /// </summary>
        /// <param name="archiveId"></param>
        /// <param name="openTransaction">should transaction be opened</param>
        /// <returns></returns>
        public static DBContext CreateDbConnection(short archiveId, bool openTransaction)
        {
            // Throws KeyNotFoundException for an unknown archive after one reload attempt.
            var con = GetArchiveInternal(archiveId).Connect();
            return DBContext.CreateOwnDBContext(con, openTransaction);
        }

        /// <summary>
        /// Gets the schema
        /// </summary>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public static string GetDbScheme(short archiveId)
        {
            return GetArchiveInternal(archiveId).DbScheme;
        }

        /// <summary>
        /// Gets the database type
        /// </summary>
        /// <param name="archiveId"></param>
        /// <returns></returns>
        public static DatabaseType GetDbType(short archiveId)
        {
            return GetArchiveInternal(archiveId).DbType;
        }
        
        public static ArchiveDB GetArchiveInfo(short archiveId)
        {
            return GetArchiveInternal(archiveId);
        }

        public static IEnumerable<ArchiveDB> ListArchives(bool includeAllStates)
        {
            // Returns a live view of the current map. A reload replaces the map, so a sequence
            // already obtained keeps showing the old archives. Without includeAllStates, only
            // Active archives are listed, filtered lazily during enumeration.
            if (includeAllStates)
                return _archiveDatabases.Values;
            else
                return _archiveDatabases.Values.Where(a => a.Status == ComponentStatus.Active);
        }

        /// <summary>
        /// One archive as read from the nornenia config. A reload creates new instances instead of
        /// changing existing ones.
        /// </summary>
        public class ArchiveDB
        {
            private readonly short _id;
            private readonly string _name;
            private readonly string _dbConnectionString;
            private readonly DatabaseType _dbType;
            private readonly string _dbScheme;
            private readonly int _tenantId;
            private readonly ComponentStatus _status;

            public ArchiveDB(short id, string name, string dBConnectionString, DatabaseType dbType, string dbScheme, int tenantId, ComponentStatus status)
            {
                _id = id;
                _name = name;
                _dbConnectionString = dBConnectionString;
                _dbType = dbType;
                _dbScheme = dbScheme;
                _tenantId = tenantId;
                _status = status;
            }

            public short Id => _id;

            public string Name
                        => _name;

            public string DBConnectionString
                        => _dbConnectionString;

            public DatabaseType DbType
                        => _dbType;

            public string DbScheme
                        => _dbScheme;

            public int TenantId
                        => _tenantId;

            public ComponentStatus Status
                        => _status;

            public override string ToString()
            {
                return $"{Name} (DB_ID={Id}, TENANT_ID={TenantId}, Scheme={DbScheme}, Status={Status})";
            }

            public NorneniaDBConnection Connect()
            {
                return Nornenia.DB.DBAccess.ConnectNorneniaDB(DBConnectionString, DbType);
            }

            public DBConnectionLogger ConnectDBLogger()
            {
                return Nornenia.DB.DBAccess.ConnectDBLogger(Nornenia.DB.SetupType.Undefined, DBConnectionString, DbType, NorneniaDbSchema);
            }

            public bool IsSameDb(ArchiveDB other)
            {
                if (other == null)
                    return false;

                var sameConString = string.Equals(DBConnectionString, other.DBConnectionString, StringComparison.InvariantCultureIgnoreCase);

                return false;
            }
            public bool IsSameDbAndScheme(ArchiveDB other)
            {
                if (IsSameDb(other))
                    return string.Equals(DbScheme, other.DbScheme, StringComparison.InvariantCultureIgnoreCase);
                return false;
            }

        }

        /// <summary>
        /// Gets the database type.
        /// </summary>
        public static DatabaseType NorneniaDbType
        {
            get { return SystemCurrentArchive.DbType; }
        }

        /// <summary>
        /// Returns the temporary folder cleanup interval.
        /// </summary>
        public static int TempFolderCleanupInterval
        {
            get
            {
                return _tempFolderCleanupInterval.Value;
            }
        }

        /// <summary>
        /// Gets the list of ldap domains in which we search for users.
        /// </summary>
        public static string[] LdapDomainList
        {
            get
            {
                // Split on ";" or "," once and cached; ReloadSettings does not reset the cache.
                // Entries are not trimmed. "a.local;b.local" gives two domains, and LdapDomain
                // returns "a.local".
                if (_fldCurrentDomain == null)
                {
                    if (!string.IsNullOrEmpty(_ldapDomain.Value))
                        _fldCurrentDomain = _ldapDomain.Value.Split(new string[] { ";", "," }, StringSplitOptions.RemoveEmptyEntries);
                    else
                        _fldCurrentDomain = new string[0];
                }
                return _fldCurrentDomain;
            }
        }

        /// <summary>
        /// Gets the Fallback NT domain. This is used when an identity without domain is given for authentication.
        /// </summary>
        public static string FallbackNTDomain
        {
            get
            {
                return _fallbackNTDomain.Value;
            }
            set
            {
                _fallbackNTDomain.Value = value;
            }
        }

        /// <summary>
        /// Gets the primary Ldap 
        /// </summary>
        public static string LdapDomain
        {
            get
            {
                string[] domains = LdapDomainList;
                if (domains.Length > 0)
                    return domains[0];
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Ldap user.
        /// </summary>
        public static string LdapUser
        {
            get
            {
                return _ldapUser.Value;
            }
        }

        /// <summary>
        /// Gets the Ldap password.
        /// </summary>
        public static string LdapPassword
        {
            get
            {
                // Stored encrypted and decrypted on every read; an empty value yields null.
                if (!string.IsNullOrEmpty(_ldapPassword.Value))
                    return Crypter.decrypt(_ldapPassword.Value);
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the authentication server.
        /// </summary>
        public static string AuthenticationServer
        {
            get
            {
                return _authenticationServerWp.Value;
            }
        }

        /// <summary>
        /// Gets the authentication server db.
        /// </summary>
        public static string AuthenticationServerDb
        {
            get
            {
                return _authenticationServerDb.Value;
            }
        }

        /// <summary>
        /// Gets the Ldap user path.
        /// </summary>
        public static string LdapUserPath
        {
            get
            {
                return _WP4_LDAP_USER_PATH.Value;
            }
        }

        /// <summary>
        /// Gets the Ldap group path.
        /// </summary>
        public static string LdapGroupPath
        {
            get
            {
                return _WP4_LDAP_GROUP_PATH.Value;
            }
        }

        /// <summary>
        /// Gets the plugin dir.
        /// </summary>
        public static string PluginDir
        {
            get
            {
                return _pluginDir.Value;
            }
        }

        /// <summary>
        /// Gets the name of WF administrator group.
        /// </summary>
        public static string WfAdmin
        {
            get
            {
                return _WfAdmin.Value;
            }
        }

        /// <summary>
        /// Gets the wf notification sender.
        /// </summary>
        public static string WfNotificationSender
        {
            get
            {
                return _WfNotificationSender.Value;
            }
        }

        /// <summary>
        /// Gets the WF status fields.
        /// </summary>
        public static string WfStatusFields
        {
            get
            {
                return _WfStatusFields.Value;
            }
        }

        /// <summary>
        /// Gets the cancel process subject.
        /// </summary>
        public static string CancelProcessSubject
        {
            get
            {
                return _CancelProcessSubject.Value;
            }
        }

        /// <summary>
        /// Gets the cancel process body.
        /// </summary>
        /// <returns></returns>
        public static string CancelProcessBody
        {
            get
            {
                return _CancelProcessBody.Value;
            }
        }

        /// <summary>
        /// Gets the condition fail text.
        /// </summary>
        /// <returns></returns>
        public static string ConditionFail
        {
            get
            {
                return _conditionFail.Value;
            }
        }

        /// <summary>
        /// Holds the file extension regular expressions for PDF from which files can be converted to thumbnail
        /// </summary>
        public static List<string> PdfConverterExtensions
        {
            get { return _pdfConverterExtensions; }
        }


        /// <summary>
        /// Holds the file extension regular expressions for TIFF conversion
        /// </summary>
        public static List<string> TifConverterExtensions
        {
            get { return _tifConverterExtensions; }
        }


        /// <summary>
        /// Holds the file extension regular expressions for JPEG conversion
        /// </summary>
        public static List<string> JpegConverterExtensions
        {
            get { return _jpegConverterExtensions; }
        }

        /// <summary>
        /// The supported conversions. Conversions are keyed by their target file ending and contain a list of file endings convirted to that target.
        /// </summary>
        public static Dictionary<string, List<string>> NorneniaSupportedConversions
        {
            get
            {
                // Returns null only when no list was ever loaded and the probe fails. Once loaded,
                // the last list is returned even while the service is down.
                if (_norneniaSupportedConversions == null)
                {
                    if (!NorneniaConversionConnectionExists)
                    {
                        return null;
                    }
                }
                return _norneniaSupportedConversions;
            }
        }

        /// <summary>
        /// Gets the is conversion connection exists.
        /// </summary>
        public static bool NorneniaConversionConnectionExists
        {
            get
            {
                // Probes the conversion service at most once per
                // NorneniaConversionServiceUriRecheckIntervalInSeconds, 600 by default. The timestamp
                // is taken before the call. A probe failing at 10:00:00 is therefore not retried
                // before 10:10:00, and the property returns false until then.
                if (!_norneniaConversionServiceTimestamp.HasValue || _norneniaConversionServiceTimestamp.Value.AddSeconds(_norneniaConversionServiceUriRecheckInterval.Value) < DateTime.Now)
                {
                    try
                    {
                        NorneniaConversionService_checked = false;
                        _norneniaConversionServiceTimestamp = DateTime.Now;

                        // When the URI is not net.tcp, NorneniaConversionConnection returns null and
                        // this call throws, which the catch turns into false. The proxy is created
                        // once and reused across probes.
                        _norneniaSupportedConversions = NorneniaConversionConnection.SupportedConversions();
                        NorneniaConversionService_checked = true;

                        Logger.Debug("NorneniaConversionService available");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("NorneniaConversionService unavailable", ex);
                    }
                }
                return NorneniaConversionService_checked.Value;
            }
        }


        /// <summary>
        /// Gets the TiffConverter web service url.
        /// </summary>
        public static string NorneniaTIFFConverterWS
        {
            get { return _norneniaTIFFConverterWS.Value; }
        }

        /// <summary>
        /// Gets the OcrConverter web service url.
        /// </summary>
        public static string NorneniaOCRConverterWS
        {
            get { return _norneniaOCRConverterWS.Value; }
        }

        /// <summary>
        /// Gets the is ThumbnailConverter web service url.
        /// </summary>
        public static string NorneniaThumbnailConverterWS
        {
            get { return _norneniaThumbnailConverterWS.Value; }
        }

        /// <summary>
        /// Gets the is JpegConverter web service url.
        /// </summary>
        public static string NorneniaJpegConverterWS
        {
            get { return _norneniaJpegConverterWS.Value; }
        }

        /// <summary>
        /// Gets the is conversion service web service exists.
        /// </summary>
        public static bool NorneniaConversionServiceWSExists
        {
            get
            {
                // Only net.tcp URIs are probed; for others the result is false. The timestamp is
                // updated only on success, so failed or skipped checks run again on every read.
                if (!_norneniaConversionServiceWSTimestamp.HasValue || _norneniaConversionServiceWSTimestamp.Value.AddSeconds(_norneniaConversionServiceUriRecheckInterval.Value) < DateTime.Now)
                {
                    try
                    {
                        NorneniaConversionServiceWS_checked = false;
                        if (!string.IsNullOrEmpty(NorneniaConversionServiceUri) && NorneniaConversionServiceUri.StartsWith("net.tcp"))
                        {
                            // This proxy is closed right after the call. Its result also fills the
                            // PDF converter extension list.
                            IServiceContract norneniaConversionServiceProxy = Conversion.GetConversionService();

                            var conversionList = norneniaConversionServiceProxy.SupportedConversions();

                            var convExtensions = conversionList[string.Empty];

                            ((ICommunicationObject)norneniaConversionServiceProxy).Close();

                            // PdfConverterExtensions stays null until this check has succeeded
                            // once.
                            _pdfConverterExtensions = new List<string>(convExtensions);
                            NorneniaConversionServiceWS_checked = true;
                            _norneniaConversionServiceWSTimestamp = DateTime.Now;
                            Logger.Debug("NorneniaConversionServiceWS available");
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"NorneniaConversionServiceWS unavailable at {NorneniaConversionServiceUri}", ex);
                    }
                }
                return NorneniaConversionServiceWS_checked.Value;
            }
        }

        /// <summary>
        /// Gets the is TiffConverter web service exists.
        /// </summary>
        public static bool TiffConverterWsExists
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the is JpegConverter web service exists.
        /// </summary>
        public static bool JpegConverterWsExists
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the nornenia conversion service URI.
        /// </summary>
        public static string NorneniaConversionServiceUri
        {
            get
            {
                return ConfigurationFileManager._NorneniaConversionServiceURI.Value;
            }
        }

        /// <summary>
        /// Gets the inpoint mail viewer user.
        /// </summary>
        public static string InpointMailViewerUser
        {
            get
            {
                return ConfigurationFileManager._inpointMailViewerUser.Value;
            }
        }

        /// <summary>
        /// Gets the name of the pool root directory. Per default the TEMP directory is used.
        /// </summary>
        /// <value>
        /// The name of the pool root directory.
        /// </value>
        public static string PoolRootDirectory
        {
            get
            {
                // Reached only when the value was assigned directly, for instance by
                // ReloadSettings with no setting, because the load handler always stores a full
                // path or throws. It gives TEMP\HttpCache\ with a trailing backslash and without
                // the wp folder the handler uses.
                if (string.IsNullOrEmpty(_cacheDirectory.Value))
                {
                    return System.IO.Path.GetTempPath() + "HttpCache\\";
                }
                else
                {
                    return _cacheDirectory.Value;
                }
            }
        }

        /// <summary>
        /// Gets the NORNENIA user.
        /// </summary>
        public static string NorneniaUser
        {
            get
            {
                return _norneniaUser.Value;
            }
        }

        /// <summary>
        /// Gets the URL encryption key.
        /// </summary>
        public static string UrlEncryptionKey
        {
            get
            {
                return _UrlEncryptionKey.Value;
            }
        }

        /// <summary>
        /// Gets the URL encryption seconds.
        /// </summary>
        public static int UrlEncryptionSeconds
        {
            get
            {
                return _UrlEncryptionSeconds.Value;
            }
        }

        /// <summary>
        /// Gets the name of the default of archive unit.
        /// </summary>
        public static string SystemArchiveUnit
        {
            get
            {
                return ConfigurationFileManager._SystemArchiveUnit.Value;
            }
        }

        /// <summary>
        /// Gets the name of the current archive.
        /// </summary>
        /// <returns></returns>
        public static string SystemArchive
        {
            get
            {
                //read from nornenia connect if not already specified
                if (systemArchiveName == null)
                {
                    INorneniaArchive norneniaArchiveServiceProxy = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();

                    // A default archive id of zero or less from the archive service means no
                    // archive is initialized. The getter then throws instead of caching a name.
                    if (norneniaArchiveServiceProxy.DefaultArchive > 0)
                    {
                        systemArchiveId = norneniaArchiveServiceProxy.DefaultArchive;
                        systemArchiveName = norneniaArchiveServiceProxy.GetArchiveName(systemArchiveId);
                    }
                    else
                    {
                        throw new Exception("SystemArchive unknown id, archive is not initialized");
                    }
                }
                return systemArchiveName;
            }
            set
            {
                // Changing the name resets the id to 0, so SystemArchiveId looks it up again for
                // the new name.
                systemArchiveName = value;
                systemArchiveId = 0;
            }
        }

        /// <summary>
        /// Gets the root password.
        /// </summary>
        public static string RootPassword
        {
            get
            {
                return _rootPassword.Value;
            }
        }

        /// <summary>
        /// Gets the IXVAVIK URL.
        /// </summary>
        public static string Nornenia4Url
        {
            get
            {
                return _nornenia4Url.Value;
            }
        }

        /// <summary>
        /// Gets the sharing notification text.
        /// </summary>
        public static string SharingNotificationText
        {
            get
            {
                return _sharingNotificationText.Value;
            }
        }

        /// <summary>
        /// Gets the sharing notification subject.
        /// </summary>
        public static string SharingNotificationSubject
        {
            get
            {
                return _sharingNotificationSubject.Value;
            }
        }

        public static string LogPath
        {
            get
            {
                return _LogPath.Value;
            }
        }

        /// <summary>
        /// Gets the field by witch the documents should be ordered..
        /// </summary>
        public static string OrderDocumentsBy
        {
            get
            {
                return ConfigurationFileManager._orderDocumentsBy.Value;
            }
        }

        /// <summary>
        /// Gets the cache root directory.
        /// </summary>
        public static string XmlCacheDirectory
        {
            get
            {
                return _xmlCacheDirectory.Value;
            }
        }

        /// <summary>
        /// Gets the sa order open tasks by.
        /// </summary>
        public static string[] SAOrderOpenTasksBy
        {
            get
            {
                if (string.IsNullOrEmpty(_saOrderOpenTasksBy.Value))
                    return new string[0];
                // Split on ";" keeping empty parts: "TaskId;ClosedOn" gives two fields, and
                // "TaskId;" gives "TaskId" and "".
                return _saOrderOpenTasksBy.Value.Split(";".ToCharArray());
            }
        }

        /// <summary>
        /// Gets the sa order closed tasks by.
        /// </summary>
        public static string[] SAOrderClosedTasksBy
        {
            get
            {
                if (string.IsNullOrEmpty(_saOrderClosedTasksBy.Value))
                    return new string[0];
                return _saOrderClosedTasksBy.Value.Split(";".ToCharArray());
            }
        }

        /// <summary>
        /// Gets the sa order remin tasks by.
        /// </summary>
        public static string[] SAOrderReminTasksBy
        {
            get
            {
                if (string.IsNullOrEmpty(_saOrderReminTasksBy.Value))
                    return new string[0];
                return _saOrderReminTasksBy.Value.Split(";".ToCharArray());
            }
        }

        /// <summary>
        /// Gets the order open tasks by.
        /// </summary>
        public static string OrderOpenTasksBy
        {
            get { return _saOrderOpenTasksBy.Value; }
        }

        /// <summary>
        /// Gets the order closed tasks by.
        /// </summary>
        public static string OrderClosedTasksBy
        {
            get { return _saOrderClosedTasksBy.Value; }
        }

        /// <summary>
        /// Gets the order remin tasks by.
        /// </summary>
        public static string OrderReminTasksBy
        {
            get { return _saOrderReminTasksBy.Value; }
        }

        /// <summary>
        /// Gets the locale definition.
        /// </summary>
        public static string LocaleDefinition
        {
            get
            {
                return _localeDefinition.Value;
            }
        }

        /// <summary>
        /// Gets the initial panel.
        /// </summary>
        public static string InitialPanel
        {
            get
            {
                return _initialPanel.Value;
            }
        }

        /// <summary>
        /// Gets the login page.
        /// </summary>
        public static string LoginPage
        {
            get
            {
                return _loginPage.Value;
            }
        }

        /// <summary>
        /// Gets the name of the proxy.
        /// </summary>
        public static string ProxyName
        {
            get
            {
                return _proxyName.Value;
            }
        }

        public static string CachePath
        {
            get
            {
                return _cachePath.Value;
            }
        }

        /// <summary>
        /// gets the task action rendering indicator
        /// </summary>
        public static string TaskActionRendering
        {
            get
            {
                return _taskActionRendering.Value;
            }
        }

        public static string SessionState
        {
            get
            {
                return _sessionState.Value;
            }
        }

        public static string RootUser
        {
            get
            {
                return _rootUser.Value;
            }
        }

        /// <summary>
        /// Gets the Url to the mobile portal.
        /// </summary>
        public static string MobilePortal
        {
            get
            {
                // A new item is created on each read, so the value is never cached. The whole
                // string "gateway.wpcommon.MobilePortal" is the key looked up inside the
                // gateway.wpcommon section.
                return new StringConfigItem("gateway.wpcommon.MobilePortal", string.Empty).Value;
            }
        }

        public static string Log4NetConfigFile
        {
            get
            {
                return _log4netConfigFile.Value;
            }
        }

        /// <summary>
        /// the optional configuration file with customer specific settings
        /// </summary>
        public static string CustomerConfigFile
        {
            get
            {
                return _NorneniaCustomerConfigFile.Value;
            }
        }

        public static string CultureDefault
        {
            get
            {
                return _CultureDefault.Value;
            }
        }

        public static string CultureUIDefault
        {
            get
            {
                return _CultureUIDefault.Value;
            }
        }

        /// <summary>
        /// Gets the default culture's language code
        /// </summary>
        public static string CultureDefaultLanguageCode
        {
            get
            {
                // Part before the first hyphen: "de-AT" gives "de", and "fr" gives "fr".
                return _CultureDefault.Value.Split(new char[] { '-' })[0];
            }
        }

        public static string ReportServerUrl
        {
            get
            {
                return _reportServerUrl.Value;
            }
        }

        public static string ReportServerFolder
        {
            get
            {
                return _reportServerFolder.Value;
            }
        }

        public static string ReportServerUser
        {
            get
            {
                return _reportServerUser.Value;
            }
        }

        public static string ReportServerPassword
        {
            get
            {
                return _reportServerPassword.Value;
            }
        }

        public static string ErrorRecipients
        {
            get
            {
                return _errorRecipients.Value;
            }
        }

        public static string ErrorSender
        {
            get
            {
                return _errorSender.Value;
            }
        }

        /// <summary>
        /// Gets the raw error viewers.
        /// </summary>
        /// <value>
        /// The raw error viewers.
        /// </value>
        /// <returns></returns>
        public static string RawErrorViewers
        {
            get
            {
                return _rawErrorViewers.Value;
            }
        }

        /// <summary>
        /// Gets the URL to fulltext webservice
        /// </summary>
        /// <value>The NorneniaFT URL.</value>
        public static string NorneniaFTSearch
        {
            get
            {
                return _norneniaFTSearch.Value.TrimEnd(new char[] { '/' });
            }
        }

        /// <summary>
        /// Gets the URL to fulltext webservice
        /// </summary>
        /// <value>The NorneniaFT URL.</value>
        public static string NorneniaFTSearchWebResult
        {
            get
            {
                return _norneniaFTSearchWebResult.Value.TrimEnd(new char[] { '/' });
            }
        }
        /// <summary>
        /// Gets the fulltext config file.
        /// </summary>
        public static string FulltextConfig
        {
            get
            {
                return _fulltextConfig.Value;
            }
        }

        /// <summary>
        /// Gets the nornenia web dav root.
        /// </summary>
        public static string NorneniaWebDavRoot
        {
            get
            {
                string norneniaWebDavRoot = _norneniaWebDavRoot.Value;
                if (string.IsNullOrEmpty(norneniaWebDavRoot))
                    norneniaWebDavRoot = Nornenia4Url + "pamdav/";
                return norneniaWebDavRoot;
            }
        }

        /// <summary>
        /// Gets the impersonation users.
        /// </summary>
        public static string ImpersonationUsersAsString
        {
            get
            {
                return _impersonationUsers.Value;
            }
        }

        /// <summary>
        /// Gets the impersonation users.
        /// </summary>
        public static string[] ImpersonationUsers
        {
            get
            {
                if (string.IsNullOrEmpty(_impersonationUsers.Value))
                    return new string[0];
                // Split on ";" or "," with empty parts removed: "a;;b,c" gives three users.
                // Entries are not trimmed.
                return _impersonationUsers.Value.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }


        /// <summary>
        /// Gets the asynchronous timeout.
        /// </summary>
        /// <returns>
        /// the time after asynchronous web service requests are timed out.
        /// </returns>
        public static TimeSpan Asynchtimeout
        {
            get
            {
                // TimeSpan.MaxValue marks the value as not computed yet. The setting is in
                // seconds, so the default 30 gives 30 seconds. It is computed once and kept for
                // the life of the process, ReloadSettings included.
                if (asynchtimeout == TimeSpan.MaxValue)
                {
                    int to = _NorneniaAsynchTimeout.Value;
                    Logger.Debug("Asynchtimeout is: " + to.ToString() + " msec. (value for the web service requests before they time out)");
                    asynchtimeout = TimeSpan.FromSeconds(to);
                }
                return asynchtimeout;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [server ws anonymous].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [server ws anonymous]; otherwise, <c>false</c>.
        /// </value>
        public static bool ServerWsAnonymous
        {
            // Exact, case-sensitive comparison with "anonymous".
            get
            { return (_serverWsUri.Value == "anonymous"); }
        }
        /// <summary>
        /// Gets the server ws addresses.
        /// </summary>
        /// <value>
        /// The server ws addresses.
        /// </value>
        public static string[] ServerWsAdresses
        {
            get
            {
                // Reading ServerWsAnonymous loads _serverWsUri first, which runs
                // InitServerWsAddresses and fills serverWsAdresses before it is returned. The
                // result is null when the setting is "anonymous".
                if (ServerWsAnonymous)
                    return null;
                return serverWsAdresses;
            }
        }

        /// <summary>
        /// Gets the limited levels for WFPublish control.
        /// </summary>
        /// <value>
        /// The limited levels for WFPublish control.
        /// </value>
        public static string[] LimitedLevelsinPublishingDialog
        {
            get
            {
                return _limitedLevelsinWorkflowPublishingDialog.Value.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Checks if WebUI is running in standalone mode
        /// </summary>
        public static bool StandAlone
        {
            get
            {
                return _webservicesEnabled.Value;
            }
        }

        public static bool EnableHSMRetrieval
        {
            get
            {
                return _HsmEnabled.Value;
            }
        }

        /// <summary>
        /// Gets the file associations to nornenia files by its extension.
        /// </summary>
        public static FileAssociations FileAssociations
        {
            get
            {
                // Built on first read and kept for the process; ReloadSettings does not rebuild
                // it. A missing section gives an empty collection before the defaults are added.
                if (_fileAssociations == null)
                {
                    _fileAssociations = (FileAssociations)GetSection("FileAssociations");
                    if (_fileAssociations == null)
                    {
                        _fileAssociations = new FileAssociations();
                    }
                    // add default support for .pdf and .eform if not given in config file
                    if (_fileAssociations.Find(".pdf") == null)
                        _fileAssociations.Add(new FileAssociation(".pdf", string.Empty, string.Empty, string.Empty, true));
                    if (_fileAssociations.Find(".eform") == null)
                        _fileAssociations.Add(new FileAssociation(".eform", string.Empty, string.Empty, string.Empty, true));
                }
                return _fileAssociations;
            }
        }

        #region NorneniaAXIS_Conversion

        /// <summary>
        /// Checks the ocr_Converter_service web service exists.
        /// </summary>
        public static bool OcrConverterWsExists
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Gets the current NORNENIA conversion service proxy
        /// </summary>
        public static IServiceContract NorneniaConversionConnection
        {
            get
            {
                // The proxy is created once and kept for the process, and later calls reuse it.
                // URIs that are not net.tcp return null.
                if (norneniaConversionService == null)
                {
                    if (!string.IsNullOrEmpty(NorneniaConversionServiceUri) && NorneniaConversionServiceUri.StartsWith("net.tcp"))
                    {
                        // Streamed transfer with unlimited timeouts and message sizes lets large
                        // documents pass without WCF quota or timeout errors. Transport protection
                        // is switched off.
                        NetTcpBinding binding = new NetTcpBinding();
                        binding.TransferMode = TransferMode.Streamed;
                        binding.SendTimeout = TimeSpan.MaxValue;
                        binding.MaxBufferSize = int.MaxValue;
                        binding.MaxReceivedMessageSize = long.MaxValue;
                        binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                        binding.CloseTimeout = TimeSpan.MaxValue;
                        binding.Security.Transport.ProtectionLevel = ProtectionLevel.None;
                        var baseAddress = new Uri(NorneniaConversionServiceUri);
                        var address = new EndpointAddress(baseAddress);
                        ChannelFactory<IServiceContract> channelFactory = new ChannelFactory<IServiceContract>(binding, address);
                        IServiceContract norneniaConversionServiceProxy = channelFactory.CreateChannel();

                        // Stored before SupportedConversions runs, so a failure there still leaves
                        // the proxy cached, and the exception reaches the caller.
                        norneniaConversionService = norneniaConversionServiceProxy;
                        _norneniaSupportedConversions = norneniaConversionService.SupportedConversions();
                    }
                    else
                    {
                        Logger.Debug(string.Format("NorneniaConversionServiceUri as net.tcp endpoint is not defined: {0})", NorneniaConversionServiceUri));
                    }
                }
                return norneniaConversionService;
            }
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether search result exports are issued using xml exporter.
        /// </summary>
        public static bool IsXMLResult
        {
            get
            {
                // Reads the section on every call and returns true when any interceptor name
                // equals "XMLExporter" exactly. A section of another type throws
                // InvalidCastException.
                System.Collections.ArrayList l = (System.Collections.ArrayList)ConfigurationFileManager.GetSection("Showtask/ShowtaskViewController/SearchResults/Interception");
                if (l != null)
                {
                    foreach (Interception p in l)
                    {
                        if (p.interceptor == "XMLExporter")
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// gets archive definition from Nornenia.config
        /// </summary>
        public static NorneniaConfigSection NorneniaArchiveConfig
        {
            get
            {
                // Parses the nornenia config file on every read and does not update the cached archive
                // map.
                string configFile = LoaderNorneniaConfig.FilePath;
                return LoaderNorneniaConfig.Load(configFile, replacePasswordWithCrypted: true);
            }
        }

    }
}
