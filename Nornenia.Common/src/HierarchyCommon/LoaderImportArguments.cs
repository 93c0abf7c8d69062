/*
 * Builds the per-run state for a hierarchy import from the loader's parameters. It inherits
 * tenant, area code and site from SiteInfo, and adds import mode, archive, hybrid-store and
 * hierarchy settings. The constructor derives the create flags from whether a tenant name was
 * given. Unless a version check is running, it resets the archive configuration and then either
 * looks up an existing archive by id, checking that it belongs to the tenant, or takes the schema
 * straight from the parameters. Later import steps change this state through the Set and Clear
 * methods, and Clone gives a shallow copy, so copies share reference fields such as the
 * ConfigurationService.
 */
using System;
using Nornenia.API.Loader;
using Nornenia.Archive;
using Nornenia.Archive.Config.Client;
using Nornenia.Loader;

namespace HierarchyCommon
{
    public class LoaderImportArguments : SiteInfo, ICloneable
    {
        public const string DefaultSchema = "nornenia";

        private ConfigurationService configurationService;
        private short archiveId;

        public LoaderImportArguments(LoaderParameters loaderParameters)
            : base(
                loaderParameters.GetTenantId(),
                loaderParameters.AreaCode,
                loaderParameters.Imp_SiteName,
                SystemComponentId.Hierarchy)
        {
            // All three flags start with the same value: true only when a tenant name was
            // supplied. CreateTenantOriginal keeps that first value so SetCreateTenantFromOriginal
            // can restore CreateTenant after SetTenantId has cleared it.
            CreateArchive = 
                CreateTenantOriginal = 
                CreateTenant = !string.IsNullOrEmpty(loaderParameters.Imp_TenantName);

            TenantName = loaderParameters.Imp_TenantName;
            ImpersonateDownLevelLogonName = loaderParameters.Imp_ImpersonateDownLevelLogonName;
            // Only DeleteGSR gets its own import mode; every other loader action imports as
            // Create.
            if (loaderParameters.Action == LoaderAction.DeleteGSR)
            {
                ImportMode = ImportAction.DeleteGSR;
            }
            else
            {
                ImportMode = ImportAction.Create;
            }

            // If the version check was done then we don't have an open database connection so setting the Archive details will fail so we will skip them
            if (!loaderParameters.VersionCheck)
            {
                // This must run before the lookup below, because it creates the
                // configurationService used there; without it the field would still be null.
                ResetArchiveConfig();
                if (loaderParameters.GetArchiveId() > 0)
                {
                    Archive archive = configurationService.GetArchiveById(loaderParameters.GetArchiveId());

                    // The archive must belong to this run's tenant; for example, an archive with
                    // TenantId 3 in a run for TenantId 5 throws ArgumentException.
                    if (archive.TenantId != TenantId)
                    {
                        throw new ArgumentException(
                            string.Format("Archive with id {0} and schema {1} does not belong to Tenant with Id {2}", archive.Id, archive.TenantId, TenantId));
                        
                    }
                    // SetArchiveIdAndSchema also clears CreateArchive, so a run given an existing
                    // archive id does not create an archive even when a tenant name was supplied.
                    SetArchiveIdAndSchema(archive.Id, archive.DBSchema);
                }
                else
                {
                    ArchiveDBSchema = loaderParameters.Imp_ArchiveDBSchema;
                }

                ArchiveDBConnectionString = loaderParameters.Imp_ArchiveDBConnectionString;
                ArchiveDBPassWord = loaderParameters.Imp_ArchiveDBPassWord;

                // new Guid throws FormatException for a non-blank string that is not in a Guid
                // format; a blank value leaves HybridStoreTenant at Guid.Empty.
                if (!string.IsNullOrWhiteSpace(loaderParameters.Imp_HybridStoreTenant))
                {
                    HybridStoreTenant = new Guid(loaderParameters.Imp_HybridStoreTenant);
                }

                HybridStoreUrl      = loaderParameters.Imp_HybridStoreUrl;
                // A missing HSM scheme becomes 0 through GetValueOrDefault.
                HsmSchemeForCont    = loaderParameters.Imp_HsmSchemeForCont.GetValueOrDefault();
                HsmSchemeForExt     = loaderParameters.Imp_HsmSchemeForExt.GetValueOrDefault();
                HsmSchemeForTemp    = loaderParameters.Imp_HsmSchemeForTemp.GetValueOrDefault();
            }
            
            HierarchyId = loaderParameters.Imp_HierarchyId;
            HierarchyName = loaderParameters.Imp_HierarchyName;

            // This is true only outside area G, for the default tenant id and with no tenant name.
            // The base flag is then overwritten with it, replacing the constructor's value, which
            // ignored the tenant name.
            CalledFromSetup = !CreateGSR && 
                              (TenantId == workplace.AccessControlCommon.Tenant.DefaultTenantId) && 
                              string.IsNullOrEmpty(loaderParameters.Imp_TenantName);

            base.SetIsDefaultTenantAndSites(CalledFromSetup);     // we're temporarily resetting this
        }

        /// <summary>
        /// Each call replaces configurationService with a new instance created after the archive
        /// access configuration has been reset.
        /// </summary>
        private void ResetArchiveConfig()
        {
            NorneniaArchiveAccessInt.ResetConfiguration(null, false, true, true);
            configurationService = new ConfigurationService(null);
        }

        public ImportAction ImportMode { get; private set; }
        public ImportAction LocalImportMode { get; private set; }

        public void SetImportMode( ImportAction importMode)
        {
            ImportMode = importMode;
        }

        public void SetLocalImportMode(ImportAction importMode)
        {
            LocalImportMode = importMode;
        }

        public override void SetGSR(AreaCode areaCode, string siteName, string hierarchyName)
        {
            base.SetGSR(areaCode, siteName, hierarchyName);
            // Keeps HierarchyName in step with the group site record; ClearGSR empties it again.
            HierarchyName = hierarchyName;
        }

        public override void ClearGSR()
        {
            base.ClearGSR();
            HierarchyName = string.Empty;
        }


        public int? HierarchyId { get; private set; }
        public string HierarchyName { get; private set; }

        public string ArchiveDBConnectionString { get; set; }
        public string ArchiveDBPassWord { get; set; }
        public string ArchiveDBSchema { get; set; }

        public string HybridStoreUrl { get; set; }

        public Guid HybridStoreTenant { get; set; }
        public int  HsmSchemeForCont { get; set; }
        public int  HsmSchemeForExt { get; set; }
        public int  HsmSchemeForTemp { get; set; }


        /// <summary>
        /// This is null when the parameters requested a version check, because ResetArchiveConfig
        /// is then never called.
        /// </summary>
        public ConfigurationService ConfigurationService => configurationService;
        public string TenantName { get; private set; }

        public void SetTenantName(string tenantName)
        {
            TenantName = tenantName;
        }

        /// <summary>
        /// For example, TenantName "Sales" gives "Sales AD Sync"; a null TenantName gives " AD
        /// Sync".
        /// </summary>
        public string GetAdSyncJobName()
        {
            return TenantName + " " + AdSyncJobNameSuffix;
        }

        /// <summary>
        /// Only a tenant id above the default tenant id clears CreateTenant and the
        /// default-tenant-and-sites flag; an equal or lower id leaves both flags as they were.
        /// </summary>
        public void SetTenantId( int tenantId, short defaultTenantArchiveId)
        {
            base.SetTenantId(tenantId);
            DefaultTenantArchiveId = defaultTenantArchiveId;
            if (tenantId > workplace.AccessControlCommon.Tenant.DefaultTenantId)
            {
                CreateTenant = false;
                base.SetIsDefaultTenantAndSites(false);
            }
        }

        public bool CreateTenant { get; private set; }
        public bool CreateTenantOriginal { get; private set; }
        public void SetCreateTenantFromOriginal()
        {
            CreateTenant = CreateTenantOriginal;
        }

        public short DefaultTenantArchiveId { get; private set; }

        /// <summary>
        /// An archiveId of 0 means unset, so reading this before SetArchiveId, or after
        /// ClearArchiveId, throws ApplicationException.
        /// </summary>
        public short ArchiveId
        {
            get
            {
                if (archiveId == 0)
                {
                    throw new ApplicationException("Tried to get Archive Id before it was set");
                }

                return archiveId;
            }
        }


        /// <summary>
        /// Setting an id also clears CreateArchive; call SetCreateArchive afterwards if the archive
        /// must still be created.
        /// </summary>
        public void SetArchiveId(short archiveId)
        {
            this.archiveId = archiveId;
            CreateArchive = false;

        }

        /// <summary>
        /// This only resets the id; CreateArchive keeps its current value.
        /// </summary>
        public void ClearArchiveId()
        {
            this.archiveId = 0;
        }

        public void SetCreateArchive()
        {
            CreateArchive = true;
        }
        public bool CreateArchive { get; private set; }

        public bool CalledFromSetup { get; private set; }

        public string ImpersonateDownLevelLogonName { get; }

        public override void SetCurrentDefaultComponentId(SystemComponentId currentDefaultComponentId)
        {
            base.SetCurrentDefaultComponentId(currentDefaultComponentId);
        }

        /// <summary>
        /// Derived from the current area code, so SetGSR and ClearGSR change it.
        /// </summary>
        public bool CreateGSR => AreaCode == AreaCode.G;

        public void SetArchiveDBSchema(string schema)
        {
            ArchiveDBSchema = schema;
        }

        public void SetArchiveIdAndSchema(short archiveId, string archiveDBSchema)
        {
            SetArchiveId(archiveId);
            SetArchiveDBSchema(archiveDBSchema);
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly; the ConfigurationService and strings are shared
        /// with the original.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public const string AdSyncJobNameSuffix = "AD Sync";
    }
}
