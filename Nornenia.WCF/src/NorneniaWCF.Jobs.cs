/*
 * Exposes WCF operations for running server jobs through a shared job manager channel, for AD
 * group sync and its jobs, and for document thumbnails, folder listings, contents and versions.
 * All job calls reach the manager through GetJobManager, which builds one channel on first use and
 * keeps it in a static field. Calls on a single job go through JobManagerAndCheckTenant, and
 * listing calls filter by tenant for callers who are not root or tenant admin. The AD sync and job
 * operations log any exception and rethrow it as a fault from CreateFault. AdSyncCreateJob and
 * AdSyncUpdateJob fill in fixed job fields and typed settings before handing the description to
 * JobsCreate or JobsUpdate.
 */
using inPoint.Common;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Archive.Jobs;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Forms.Search;
using Nornenia.Notification;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using Nornenia.WCF.DTO.Document;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IdentityModel.Selectors;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Threading;
using wpcommon;
using workplace.AccessControlModule;
using workplace.server;
using workplace.server.docdeskmodule;
using workplace.server.usermodule;
using workplace.server.usermodule.ADSynchronisation;
using Search = workplace.searchenginemodule.SearchEngineModule;

namespace Nornenia.WCF
{
  public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
  {
    /// <summary>
    /// Looks the group up by its AD guid; an unknown group is imported and the value returned by
    /// ImportGroup is passed back, while a known group is updated in place and its existing GroupID
    /// is returned. Only the caller's admin rights are checked, not a tenant.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public int AdSyncImportOrUpdateGroup(System.Guid groupGuid)
    {
      try
      {
        var user = CurrentNorneniaUser;
        AuthorizeAdmin(user, Nornenia.Language.NorneniaLang.GeneralAdminRightsRequired);
        var group = UserModule.GetServices().FindGroup(groupGuid);
        // The sync is created for the caller's tenant and disposed when either branch returns.
        using(var sync = UserModule.instance().manager().CreateAdSync(user.TenantId))
        {
          if(group == null)
          {
            return sync.ImportGroup(groupGuid, AdSynchronizeSetting.ONLY_GROUPS);
          }

          sync.UpdateGroup(group.GroupID, groupGuid, AdSynchronizeSetting.ONLY_GROUPS);
          // The user info cache is cleared after the update, and only on this path.
          workplace.server.usermodule.Manager.CacheClearUserInfos();
          return group.GroupID;
        }
      }
      catch(Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in AdSyncImportOrUpdateGroup()!");
      }
    }

    /// <summary>
    /// Reads the job through JobsGetJob, so the same tenant check applies before the settings are
    /// parsed.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public JobDescription AdSyncGetJob(string jobId, out AdSyncJobSettings jobSettings)
    {
      try
      {
        var job = JobsGetJob(jobId);
        jobSettings = job.ReadSettingsXML<AdSyncJobSettings>(true);
        // Settings is cleared on the returned description, so the caller receives the settings
        // only through the out parameter.
        job.Settings = null;
        return job;
      }
      catch(Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in AdSyncGetJob()!");
      }
    }

    /// <summary>
    /// Whatever the caller sent for type, product, class, app base and config is overwritten: the
    /// job runs the AdSyncJob class from the ADSync folder under the service's base directory,
    /// using the service's own config file.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string AdSyncCreateJob(JobDescription jobDesc, AdSyncJobSettings jobSettings)
    {
      try
      {
        jobDesc.JobType = JobType.Server;
        jobDesc.Product = Product.schema_nornenia;
        jobDesc.JobClass = typeof(AdSyncJob).AssemblyQualifiedName;
        jobDesc.AppBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ADSync");
        jobDesc.AppConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        jobDesc.WriteSettingsXML<AdSyncJobSettings>(jobSettings);
        // Tenant is forced to the caller's tenant, so the check in JobsCreate always runs against
        // the caller's own tenant.
        jobDesc.Tenant = CurrentNorneniaUser.TenantId;

        return JobsCreate(jobDesc);
      }
      catch(Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in AdSyncCreateJob()!");
      }
    }

    /// <summary>
    /// Sets the same fixed fields as AdSyncCreateJob but not Tenant; JobsUpdate decides the tenant
    /// from the stored job and the caller's rights.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void AdSyncUpdateJob(JobDescription jobDesc, AdSyncJobSettings jobSettings)
    {
      try
      {
        jobDesc.JobType = JobType.Server;
        jobDesc.Product = Product.schema_nornenia;
        jobDesc.JobClass = typeof(AdSyncJob).AssemblyQualifiedName;
        jobDesc.AppBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ADSync");
        jobDesc.AppConfig = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        jobDesc.WriteSettingsXML<AdSyncJobSettings>(jobSettings);

        JobsUpdate(jobDesc);
      }
      catch(Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in AdSyncUpdateJob()!");
      }
    }

    /// <summary>
    /// Runs the tenant admin or root check for the given tenant before handing out the shared
    /// manager; JobsCreate passes the tenant taken from the incoming description.
    /// </summary>
    public IJobManager GetJobManagerAndCheck(int tenantId)
    {
      NorneniaUser user = CurrentNorneniaUser;
      bool adminOrRoot = EnsureUserIsTenantAdminOrRoot(user, tenantId, Nornenia.Language.NorneniaLang.ManageTenantAccessDenied);
      return GetJobManager();
    }
    
    /// <summary>
    /// Root and tenant admins get the manager without the job being read. For anyone else the
    /// stored job is fetched by id and its Tenant compared with the caller's; for example a caller
    /// in tenant 3 asking for a job of tenant 5 gets a NotAuthorizedException, which the calling
    /// operation turns into a fault.
    /// </summary>
    private IJobManager JobManagerAndCheckTenant(NorneniaUser user, string jobId)
    {
      if (UserIsAdminOrTenantAdmin(user, Nornenia.Language.NorneniaLang.ManageTenantAccessDenied))
      {
        return GetJobManager();
      }

      IJobManager manager = GetJobManager();

      if (manager.GetJob(jobId).Tenant != CurrentNorneniaUser.TenantId) throw new NotAuthorizedException(Nornenia.Language.NorneniaLang.ManageTenantAccessDenied);

      return manager;
    }

    #region WCF - JobManager 

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void JobsClearLog(string jobId)
    {
      try
      {
        var user = CurrentNorneniaUser;
        // The log is cleared only after the tenant check has passed.
        JobManagerAndCheckTenant(user, jobId).ClearLog(jobId);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsClearLog()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string JobsCreate(JobDescription job)
    {
      try
      {
        // Unlike the single-job calls, the check here uses the Tenant written in the new
        // description, since no stored job exists yet; the new job id is returned.
        return GetJobManagerAndCheck(job.Tenant).CreateJob(job);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsCreate()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool JobsDelete(string jobId)
    {
      try
      {
        var user = CurrentNorneniaUser;
        // Returns the result of DeleteJob once the tenant check has passed.
        return JobManagerAndCheckTenant(user, jobId).DeleteJob(jobId);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsDelete()!");
      }
    }

    /// <summary>
    /// Does the same check as JobManagerAndCheckTenant but inline, so the job is read once and both
    /// checked and returned.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public JobDescription JobsGetJob(string jobId)
    {
      try
      {
        var user = CurrentNorneniaUser;
        bool adminOrRoot = UserIsAdminOrTenantAdmin(user, Nornenia.Language.NorneniaLang.ManageTenantAccessDenied);
        JobDescription job = GetJobManager().GetJob(jobId);
        if(adminOrRoot)
        {
          return job;
        }

        // A non-admin asking for another tenant's job is refused here, after the job has been
        // read.
        if(job.Tenant != CurrentNorneniaUser.TenantId) throw new NotAuthorizedException(Nornenia.Language.NorneniaLang.ManageTenantAccessDenied);

        return job;
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsGetJob()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public List<LogEntry> JobsGetLog(string jobId)
    {
      try
      {
        var user = CurrentNorneniaUser;
        return JobManagerAndCheckTenant(user, jobId).GetLog(jobId);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsGetLog()!");
      }
    }

    /// <summary>
    /// Root and tenant admins get every job of the product; everyone else gets only the jobs whose
    /// Tenant matches their own.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public List<JobDescription> JobsListAllJobs(Product norneniaProduct)
    {
      try
      {
        var user = CurrentNorneniaUser;
        bool adminOrRoot = UserIsAdminOrTenantAdmin(user, Nornenia.Language.NorneniaLang.ManageTenantAccessDenied);
        List<JobDescription> allJobs = GetJobManager().ListAllJobs(norneniaProduct);
        if(adminOrRoot)
        {
          return allJobs;
        }

        return allJobs
          .Where(m => m.Tenant == CurrentNorneniaUser.TenantId)
          .ToList();
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsListAllJobs()!");
      }
    }

    /// <summary>
    /// Same tenant filtering as JobsListAllJobs, applied to the jobs currently running.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public List<JobDescription> JobsListRunningJobs(Product norneniaProduct)
    {
      try
      {
        var user = CurrentNorneniaUser;
        bool adminOrRoot = UserIsAdminOrTenantAdmin(user, Nornenia.Language.NorneniaLang.ManageTenantAccessDenied);
        List<JobDescription> running = GetJobManager().ListRunningJobs(norneniaProduct);
        if(adminOrRoot)
        {
          return running;
        }

        return running
          .Where(m => m.Tenant == CurrentNorneniaUser.TenantId)
          .ToList();
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsListRunningJobs()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void JobsSetStatus(string jobId, bool active)
    {
      try
      {
        var user = CurrentNorneniaUser;
        // The new active flag is set only after the tenant check has passed.
        JobManagerAndCheckTenant(user, jobId).SetJobStatus(jobId, active);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsSetStatus()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void JobsStart(string jobId)
    {
      try
      {
        var user = CurrentNorneniaUser;
        // The job is started only after the tenant check has passed.
        JobManagerAndCheckTenant(user, jobId).StartJob(jobId);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsStart()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public bool JobsStop(string jobId)
    {
      try
      {
        var user = CurrentNorneniaUser;
        // Returns the result of StopJob once the tenant check has passed.
        return JobManagerAndCheckTenant(user, jobId).StopJob(jobId);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsStop()!");
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public void JobsUpdate(JobDescription job)
    {
      try
      {
        var user = CurrentNorneniaUser;
        // The tenant check looks up the stored job by job.JobId, so it runs against the job as
        // saved, not the Tenant value in the incoming description; a caller who is neither root
        // nor tenant admin therefore saves the job under their own tenant.
        IJobManager manager = JobManagerAndCheckTenant(user, job.JobId);
        // The admin check is run again here; for root and tenant admins the Tenant in the incoming
        // description is saved as given.
        if (!UserIsAdminOrTenantAdmin(user, Nornenia.Language.NorneniaLang.ManageTenantAccessDenied))
        {
          job.Tenant = user.TenantId;
        }
        manager.UpdateJob(job);
      }
      catch (Exception ex)
      {
        _log.Exception(ex);
        throw CreateFault(ex, "Exception in JobsUpdate()!");
      }
    }

    /// <summary>
    /// Builds the job manager channel on the first call and caches it in the static _jobManager
    /// field, which all later calls reuse.
    /// </summary>
    public static IJobManager GetJobManager()
    {
      if(_jobManager == null)
      {
        // The app setting comes first. The NORNENIA archive config is used only when the setting is
        // missing or empty. If both are missing, url stays null or empty when the factory is
        // built.
        string url = System.Configuration.ConfigurationManager.AppSettings["PAMWCF_JobManager_Url"];
        if (string.IsNullOrEmpty(url))
        {
          var norneniaConfig = new Nornenia.Archive.NorneniaConfigLoader().Load(null, false) ?? ConfigurationFileManager.NorneniaArchiveConfig;
          if (norneniaConfig != null)
          {
            url = norneniaConfig.JobManagerUrl;
          }
        }
        // The channel factory is built from whichever url was found, and one channel is taken from
        // it.
        _jobManager = JobManager.CreateChannelFactory(url).CreateChannel();
      }
      return _jobManager;
    }

    #endregion

    /// <summary>
    /// Keeps cached files in a FileCache folder under the configured cache path, bounded by the
    /// configured maximum download size in KB.
    /// </summary>
    private static ChunkingHelper CreateFileCache()
    {
      return new ChunkingHelper(Path.Combine(ConfigurationFileManager.CachePath, "FileCache"), 30, ConfigurationFileManager.MaxDownloadSizeKb);
    }

    /// <summary>
    /// Copies an archive file into the file cache under the name AddFile returns, writes the
    /// archive's MD5 into an info file beside it with BinaryFormatter, and returns a handle to that
    /// cached name.
    /// </summary>
    private NorneniaFileHandle CreateFileHandle(INorneniaArchive archive, INorneniaFileInfo fileInfo, string fileName)
    {
      string cachedName;
      using (FileOut fileOut = archive.GetFile(fileInfo.Id))
      {
        // The name returned by AddFile is used for the info file and the handle, since it may
        // differ from fileName.
        cachedName = _fileCache.AddFile(fileOut.File, fileName);
        // The info stream is closed before the handle is created, and the archive file is held
        // open until both writes are done.
        using (Stream infoStream = _fileCache.AddInfoFile(cachedName))
        {
          var formatter = new BinaryFormatter();
          formatter.Serialize(infoStream, fileOut.Md5);
        }
      }
      return NorneniaFileHandleServer.Create(cachedName);
    }

    /// <summary>
    /// Same as the archive variant, but the MD5 is computed from the given bytes and the data is
    /// cached from a read-only MemoryStream.
    /// </summary>
    private NorneniaFileHandle CreateFileHandle(byte[] data, string fileName)
    {
      Md5Value md5 = Md5Value.CreateMD5(data);
      string cachedName = _fileCache.AddFile(new MemoryStream(data, false), fileName);
      using (Stream infoStream = _fileCache.AddInfoFile(cachedName))
      {
        var formatter = new BinaryFormatter();
        formatter.Serialize(infoStream, md5);
      }
      return NorneniaFileHandleServer.Create(cachedName);
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public byte[] GetDocumentThumbnail(string textUri)
    {
      // The incoming URI is resolved to the original item URI before it is authorized and
      // converted.
      textUri = (string)new ItemUriUtil(textUri).OriginalItemURI("GetDocumentThumbnail");
      // Authorization runs outside the try, so a failed read check reaches the caller as an
      // exception instead of a null result.
      using (var securityManager = new SecurityManager())
      {
        securityManager.AuthorizeDocument(CurrentNorneniaUser, new ItemURI(textUri), DocumentAcl.Read, null);
      }

      try
      {
        PageConversionResult result = ConfigurationFileManager.NorneniaConversionConnection.GetDocumentJpgThumbnail(textUri);
        // While conversion is in progress the service polls every 2 seconds until the status
        // changes or 60 seconds have passed, which is about 30 polls; the elapsed time is checked
        // before each sleep, so the wait can run slightly over 60 seconds.
        if (result.Status == ConversionStatus.InProgress)
        {
          DateTime start = DateTime.Now;
          while ((DateTime.Now - start).TotalMilliseconds < 60000)
          {
            Thread.Sleep(2000);
            result = ConfigurationFileManager.NorneniaConversionConnection.GetDocumentJpgThumbnail(textUri);
            if (result.Status != ConversionStatus.InProgress)
            {
              break;
            }
          }
        }

        if (result.Status == ConversionStatus.Success)
        {
          return result.Data;
        }

        // A conversion still in progress after the timeout ends here too: it is logged and null is
        // returned.
        _log.Error("Thumbnail conversion failed: " + result.StatusDetail);
        return null;
      }
      catch (Exception ex)
      {
        // Exceptions from the conversion service are logged and produce null rather than a fault.
        _log.Error("Exception in GetDocumentThumbnail()!", ex);
        return null;
      }
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public DocumentFolderDTO GetDocumentFolder(string norneniaUriText)
    {
      NorneniaUser user = CurrentNorneniaUser;
      ItemURI uri = new ItemURI(norneniaUriText);
      // Stays 0 when AuthorizeFolder returns no folder info, and the search is then run with that
      // value.
      int aclId = 0;
      using (var securityManager = new SecurityManager())
      {
        FolderInfo folderInfo = securityManager.AuthorizeFolder(user, uri, FolderAcl.Read, null);
        if (folderInfo != null)
        {
          aclId = folderInfo.AclId;
        }
      }

      // A null search result produces a null DTO instead of an empty folder.
      DocumentResult documents = Search.GetServices().GetDocuments(user, norneniaUriText, null, new SearchOptions(), aclId);
      if (documents == null)
      {
        return null;
      }

      ResultFormat3 resultFormat = null;
      global::HierarchyModule.HierarchyLevel level = global::HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
      // Result format and grouping columns come from the level's document level; when there is
      // none, level is set to null so GroupColumns becomes an empty array and the result format
      // stays null.
      if (level.HasDocumentLevel)
      {
        resultFormat = level.DocumentLevel.ResultFormat;
      }
      else
      {
        level = null;
      }

      // nextFolderID is incremented on each call, so successive folders get successive ids.
      return new DocumentFolderDTO(documents, resultFormat, nextFolderID++)
      {
        NorneniaUriText = norneniaUriText,
        GroupColumns = level != null ? level.FieldIDs4Groupping.Cast<int>().ToArray() : new int[0]
      };
    }

    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public DocumentContentFolderDTO GetDocumentContents(string eid)
    {
      // The stopwatch scope times the whole call, including authorization and retrieval.
      using (new NorneniaStopWatch(_sw, "GetDocumentContents", eid))
      {
        NorneniaUser user = CurrentNorneniaUser;
        EID documentEid = new EID(eid);
        // Read access is checked on the first URI found for the EID before the document is
        // retrieved; a document the archive does not return produces null.
        ItemURI uri = GetFirstUriForEID(documentEid);
        SecurityManager.AuthorizeDocument(user, DocumentAcl.Read, uri, null);
        IDocument document = GetNorneniaArchive(user, null).Retrieve(documentEid);
        if (document == null)
        {
          return null;
        }
        return new DocumentContentFolderDTO(document, nextFolderID++);
      }
    }

    /// <summary>
    /// Marked obsolete as an error, so code that calls it no longer compiles; it still forwards to
    /// DocDeskModule with the original item URI.
    /// </summary>
    [Obsolete("This method was replaced! Will be removed after 2020.2!", true)]
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public string DocumentIsNameUniqueForCreate(string textUri, string newDocName)
    {
      textUri = (string)new ItemUriUtil(textUri).OriginalItemURI("DocumentIsNameUniqueForCreate");
      return DocDeskModule.Instance.DocumentIsNameUniqueForCreate(textUri, newDocName, null, null);
    }

    /// <summary>
    /// Marked obsolete as an error like DocumentIsNameUniqueForCreate, and forwards the update name
    /// check to DocDeskModule.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    [Obsolete("This method was replaced with UnifyWCF.ValidateElementNameForCreate! Will be removed after 2020.2!", true)]
    public string DocumentIsNameUniqueForUpdate(string textUri, string docName)
    {
      textUri = (string)new ItemUriUtil(textUri).OriginalItemURI("DocumentIsNameUniqueForUpdate");
      return DocDeskModule.Instance.DocumentIsNameUniqueForUpdate(textUri, docName, null, null);
    }

    [Obsolete("This method was replaced with UnifyWCF.ValidateNameForUpdate and UnifyWCF.ValidateDocumentNameForCreate! Will be removed after 2020.4!", true)]
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public NameUniqueResult DocumentIsNameUnique(string textUri, string webDavName)
    {
      textUri = (string)new ItemUriUtil(textUri).OriginalItemURI("DocumentIsNameUnique");
      // int.MaxValue is passed as the limit to DocDeskModule.DocumentIsNameUnique.
      int limit = int.MaxValue;
      return ToNameUniqueResult(DocDeskModule.Instance.DocumentIsNameUnique(textUri, webDavName, limit, null, null));
    }

    /// <summary>
    /// Maps a null NameUnique to null, and otherwise copies only the recommended name and the found
    /// item URI.
    /// </summary>
    [Obsolete("This method was replaced! Will be removed after 2020.4", true)]
    private NameUniqueResult ToNameUniqueResult(NameUnique nameUnique)
    {
      if (nameUnique == null)
      {
        return null;
      }
      return new NameUniqueResult
      {
        RecommendedName = nameUnique.RecommendedName,
        FoundItemUri = nameUnique.FoundItemUri
      };
    }

    /// <summary>
    /// Times the call, checks read access on the URI, then returns the versions from DocDeskModule,
    /// leaving out content info when excludeContentInfo is true.
    /// </summary>
    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
    public IList<IDocument> DocumentVersions(string textUri, bool excludeContentInfo = false)
    {
      using (new NorneniaStopWatch(_sw, "DocumentVersions", textUri, excludeContentInfo))
      {
        NorneniaUser user = CurrentNorneniaUser;
        SecurityManager.AuthorizeDocument(user, DocumentAcl.Read, new ItemURI(textUri), null);
        return DocDeskModule.GetServices().DocVersions(user, textUri, excludeContentInfo);
      }
    }
  }
}
