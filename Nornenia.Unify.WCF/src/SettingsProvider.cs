using System ;
using System.Collections.Generic ;
using System.ComponentModel ;
using System.Globalization ;
using System.Linq ;
using HierarchyModule.Settings ;
using log4net ;
using Nornenia.API ;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common ;
using Nornenia.WCF ;

namespace Nornenia.Unify.WCF {
    /// <summary>
    /// Contains application settings and provides conversion and accessors
    /// </summary>
    public partial class SettingsProvider {
        public SettingsLevel SettingsLevel ;

        public Dictionary<
            SettingsName ,
            CascadingSetting
            >
            CascadingSettings =
                new Dictionary<
                    SettingsName ,
                    CascadingSetting
                    >() ;

        private readonly int m_hierarchyId ;
        private readonly int m_siteId ;
        private readonly int m_formatId ;
        private readonly string m_itemUri ;
        private readonly bool m_Ok ;
        private readonly UnifyWcfConfiguration m_configuration ;
        private readonly
            NorneniaWCF
            m_wcf ;

        /// <summary>
        /// Create an instance of <see cref="SettingsProvider"/>
        /// </summary>
        /// <param name="norneniaWCF"></param>
        /// <param name="config"/>
        /// <param name="settingsLevel">Level of Settings to load</param>
        /// <param name="settingsNames">Specific Setting Names to load</param>
        /// <param name="hierarchyId">Optional <see cref="SettingsLevel.Hierarchy"/> Level context</param>
        /// <param name="siteId">Optional <see cref="SettingsLevel.Site"/> Level context</param>
        /// <param name="formatId">Optional <see cref="SettingsLevel.Format"/> Level context</param>
        /// <param name="itemUri">Optional item context</param>
        public SettingsProvider (
            NorneniaWCF norneniaWCF ,
            UnifyWcfConfiguration config ,
            SettingsLevel settingsLevel ,
            SettingsName[] settingsNames ,
            int hierarchyId = 0 ,
            int siteId = 0 ,
            int formatId = 0 ,
            string itemUri = null
        ) {
            m_wcf = norneniaWCF ;
            m_configuration = config ;
            SettingsLevel = settingsLevel ;
            m_hierarchyId = hierarchyId ;
            m_siteId =      siteId ;
            m_formatId =    formatId ;
            m_itemUri =     itemUri ;

            // Dictionary.Add throws ArgumentException on a duplicate name, so each requested
            // setting must appear once. Every entry starts as null and stays null unless
            // LoadSettings finds data or a default for it.
            foreach ( SettingsName sn in settingsNames ) {
                CascadingSettings.Add (
                    sn ,
                    null
                ) ;
            }

            // Only the names requested here are fetched; the indexers throw KeyNotFoundException
            // for any name not in this array.
            LoadSettings ( CascadingSettings.Keys.Select (
                cs => cs.ToString ( )
            ).ToArray ( ) ) ;

            m_Ok = true ;
        }

        private static readonly ILog LOGGER =
            LogManager.GetLogger ( "AsyncFileLogAppender" ) ;


        private void LoadSettings ( string[] settingNames ) {
            SettingsDataAccess sda = new SettingsDataAccess ( ) ;
            List<CascadingSetting> settingsList ;

            // The configured connection is disposed when this block ends, so every load opens and
            // releases it.
            using ( m_configuration.DbConnection ) {
                // At Tenant level and above, the current user's id and tenant scope the lookup;
                // below that, zeros are passed so only the hierarchy, site, format and item
                // context apply.
                if ( SettingsLevel >= SettingsLevel.Tenant ) {
                    NorneniaUser pu = m_wcf.CurrentNorneniaUser ;
                    settingsList = sda.GetAllSettings (
                        settingNames ,
                        SettingsLevel ,
                        pu.Id.Value ,
                        pu.TenantId ,
                        m_hierarchyId ,
                        m_siteId ,
                        m_formatId ,
                        pu.Id.Value ,
                        m_itemUri
                    ) ;
                } else {
                    settingsList = sda.GetAllSettings (
                        settingNames ,
                        SettingsLevel ,
                        0 ,
                        0 ,
                        m_hierarchyId ,
                        m_siteId ,
                        m_formatId ,
                        0 ,
                        m_itemUri
                    ) ;
                }
            }

            // Rows whose name is not a SettingsName member are logged and skipped, leaving any
            // existing entry untouched.
            foreach ( CascadingSetting cs in settingsList ) {
                if ( ! Enum.TryParse (
                    cs.Name ,
                    out SettingsName settingName 
                    ) ) {
                    LOGGER.Warn (
                        ( ) => "CascadingSetting: " + cs.Name.ToStringEx() + " cannot be found" 
                    ) ;

                    continue ;
                }


                //If a Setting has no values, attempt to get it from defaults
                if ( cs.Settings.Count == 0 ) {
                    if ( Common.SettingsDefaults.Settings == null
                         || ! Common.SettingsDefaults.Settings.ContainsKey ( settingName ) ) {
                        LOGGER.Warn (
                            ( ) =>
                            "CascadingSetting: " + cs.Name.ToStringEx() + " has no value" 
                        ) ;

                        continue ;
                    }

                    // The stored entry is the defaults object itself, not a copy.
                    CascadingSettings [ settingName ] =
                        Common.SettingsDefaults.Settings [ settingName ] ;
                } else {
                    // Assigning by index also adds names that were not requested in the
                    // constructor, such as a name passed to Reset.
                    CascadingSettings [ settingName ] = cs ;
                }
            }
        }

        /// <summary>
        /// Gets the specified <see cref="Setting"/> Value from <see cref="CascadingSetting"/> Settings dictionary
        /// </summary>
        /// <param name="settingsName"></param>
        public string this [ SettingsName settingsName ] {
            get {
                // Returns null, not empty, when the entry was never loaded or has no values.
                if ( ! m_Ok ) return string.Empty ;

                // Takes the first value in the order the data access returned them, without
                // filtering by level.
                return CascadingSettings [ settingsName ]?.Settings
                    .FirstOrDefault ( )
                    ?.Value ;
            }
        }

        /// <summary>
        /// Gets the specified <see cref="Setting"/> Value from <see cref="CascadingSetting"/> Settings dictionary by SettingsLevel
        /// </summary>
        /// <param name="settingsName"></param>
        /// <param name="settingsLevel"></param>
        /// <returns></returns>
        public string this [
            SettingsName settingsName ,
            SettingsLevel settingsLevel
        ] {
            get {
                if ( ! m_Ok ) return string.Empty ;

                // Returns null when no value exists at exactly the requested level; there is no
                // fallback to other levels.
                return CascadingSettings [ settingsName ]?.Settings
                    .FirstOrDefault ( s => s.Level == settingsLevel )
                    ?.Value ;
            }
        }

        /// <summary>
        /// Reloads the specified setting
        /// </summary>
        public void Reset ( string settingName ) {
            // Re-reads one setting through the same level and context given to the constructor.
            LoadSettings ( new [ ] { settingName } ) ;
        }


        /// <summary>
        /// Simplified method of getting a typed value of configured <see cref="Setting"/> by <see cref="SettingsName"/> 
        /// Consumes Exception handling
        /// <br/>
        /// Examples include <see cref="SettingsName.Hierarchies_SiteOnly"/> and <see cref="SettingsName.Search_UseSentenceSearch"/>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public T Convert<T> (
            SettingsName name ,
            T defaultValue
        ) {
            if ( ! m_Ok ) {
                LOGGER.Warn ( ( ) => "SettingsProvider UNINITIALIZED: returning default value: " + name + "-->" + defaultValue ) ;
                return defaultValue ;
            }

            // Checking the key first avoids the KeyNotFoundException the indexer would throw for a
            // name that was never requested.
            if ( CascadingSettings == null
                 || ! CascadingSettings.ContainsKey ( name )
            ) {
                LOGGER.Warn ( ( ) => "CascadingSetting not found: " + name + "-->" + defaultValue ) ;
                return defaultValue ;
            }

            string strValue = this [ name ] ;
            // A null entry and an empty string are both treated as missing and give the default.
            if ( string.IsNullOrEmpty ( strValue ) ) {
                LOGGER.Warn ( ( ) => "CascadingSetting has no value: " + name + "-->" + defaultValue ) ;
                return defaultValue ;
            }

            try {
                // The invariant culture fixes the parse format; for example, "1.5" converts to a
                // double of 1.5 whatever the server's locale.
                TypeConverter tc = TypeDescriptor.GetConverter ( typeof ( T ) ) ;
                if ( tc != null ) {
                    return ( T ) tc.ConvertFromString (
                        null ,
                        CultureInfo.InvariantCulture ,
                        strValue
                    ) ;
                }

                LOGGER.Warn ( ( ) => "CascadingSetting has no converter: " + name + "-->" + defaultValue ) ;
                return defaultValue ;
            } catch ( Exception ) {
                LOGGER.Warn ( ( ) => "CascadingSetting: " + name + " not process: " + strValue + "-->" + defaultValue ) ;
                return defaultValue ;
            }
        }

        /// <summary>
        /// Simplified method which checks if a field is visible.
        /// </summary>
        /// <remarks>
        /// If the configured group is -1, returns false.
        /// If the configured group is 0, returns true.
        /// Otherwise returns whether the user is a member of the configured group.
        /// </remarks>
        public bool IsVisible (
            SettingsName settingsName ,
            int userId
        ) {
            if ( ! m_Ok ) return false ;

            // A missing, empty or unsupported value gives 0, which makes the field visible to
            // everyone.
            int groupId = Convert (
                settingsName ,
                0
            ) ;

            // hidden
            if ( groupId == -1 ) return false ;

            // unrestricted visibility
            if ( groupId == 0 ) return true ;

            // restricted visibility
            using ( NorneniaDBConnection dbc = m_configuration.DbConnection )
                return DataAccess.IsUserInGroup (
                    dbc ,
                    null ,
                    userId ,
                    groupId
                ) ;
        }
    }
}
