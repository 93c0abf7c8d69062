/*
 * Shared helpers for the WCF service class: they resolve the calling user, turn item URI strings
 * into ItemURI objects, check root, tenant-admin and site-admin rights, convert exceptions into
 * faults and open archive connections. Most operations start from CurrentNorneniaUser, which
 * requires the server to be initialized and then takes the preset user field or asks AuthHelper.
 * Rights checks pass that user to IsRoot or the user-module Manager and throw
 * NotAuthorizedException when they fail. Group ids and the archive connection are cached in static
 * fields on first use and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Config.Client;
using Nornenia.Common.Admin;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB;
using Nornenia.Unify.Common;
using Nornenia.Forms;
using Nornenia.Common;
using System.Net.Http;
using HierarchyModule;
using HierarchyCommon;
using System.Threading.Tasks.Dataflow;
using workplace.AccessControlCommon;
using RepositoryDB;
using System.Net;
using System.ComponentModel;
using log4net;
using workplace.server.usermodule;
using workplace.server;
using workplace;
using Manager = workplace.server.usermodule.Manager;






namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        /// <summary>
        /// Each read resolves the current user again and picks that user's tenant entry from
        /// AllFolderTableNames.
        /// </summary>
        public Dictionary<int, string> FolderTableNames
        {
            get
            {
                return AllFolderTableNames.Get(CurrentNorneniaUser.TenantId);
            }
        }

        /// <summary>
        /// The id is looked up by the translated "Administratoren" group name and kept in the
        /// static field once it is no longer negative, so the lookup normally runs once per
        /// process.
        /// </summary>
        public static int RootGroupId
        {
            get
            {
                if (_rootGroupId < 0)
                {
                    _rootGroupId = ((UserGroup)UserModule.instance().manager().GetGroupInfo(Translate.TP.Text("Administratoren"))).ID;
                }

                return _rootGroupId;
            }
        }

        /// <summary>
        /// Resolved and cached the same way as RootGroupId, but from the translated "Jedermann"
        /// group name.
        /// </summary>
        public static int NorneniaWorldId
        {
            get
            {
                if (_norneniaWorldId < 0)
                {
                    _norneniaWorldId = ((UserGroup)UserModule.instance().manager().GetGroupInfo(Translate.TP.Text("Jedermann"))).ID;
                }

                return _norneniaWorldId;
            }
        }

        /// <summary>
        /// The result is not cached: when mCurrentNorneniaUser is null, AuthHelper resolves the
        /// user on every read, with no member name passed.
        /// </summary>
        public NorneniaUser CurrentNorneniaUser
        {
            get
            {
                workplace.server.Manager.EnsureInitState(ServerState.Initialized);

                NorneniaUser cpu = mCurrentNorneniaUser ?? new AuthHelper().GetCurrentNorneniaUser(null);
                
                return cpu;
            }
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string WhoAmI()
        {
            return CurrentNorneniaUser.Name;
        }

        /// <summary>
        /// DisplayName comes from the UserGetById lookup when it finds the user and falls back to
        /// FullName otherwise; the other fields are copied from the current user.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public UserInfo WhoAmIEx()
        {
            NorneniaUser norneniaUser = CurrentNorneniaUser;

            var userdto = new UserInfo();

            // The explicit cast requires the user's Id to hold a value.
            userdto.Id = (int)norneniaUser.Id;
            userdto.Name = norneniaUser.Name;

            UserInfo u = UserGetById(userdto.Id);
            if (u != null)
            {
                userdto.DisplayName = u.DisplayName;
            }
            else
            {
                userdto.DisplayName = norneniaUser.FullName;
            }

            userdto.EMail = norneniaUser.EmailAddress;
            userdto.Description = norneniaUser.Description;

            userdto.UserGuid = norneniaUser.UserGuid;
            userdto.TenantId = norneniaUser.TenantId;

            return userdto;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string NorneniaVersion()
        {
            // The version is the Name of the ReleaseName attribute on the assembly that declares
            // ReleaseName; First throws if that attribute is absent.
            return typeof(ReleaseName).Assembly.GetCustomAttributes(typeof(ReleaseName), false).Cast<ReleaseName>().First().Name;
        }

        /// <summary>
        /// Only a URI that carries an EID and has HierarchyID 0 is replaced, with the first URI
        /// known for that EID, and then true is returned; any other URI is left as it is and false
        /// is returned.
        /// </summary>
        public bool ExpandEidUri(ref ItemURI itemUri)
        {
            if (!itemUri.HasEid)
            {
                return false;
            }
            if (itemUri.HierarchyID != 0)
            {
                return false;
            }
            itemUri = GetFirstUriForEID(itemUri.Eid);
            return true;
        }


        /// <summary>
        /// Null or empty input throws NothingReadable; methodName is filled by the compiler with
        /// the caller's name so that the error names the calling operation.
        /// </summary>
        public ItemURI CreateItemUri(string itemUri, bool normalize = true, bool flattenLinks = false, [CallerMemberName] string methodName = "")
        {
            if (string.IsNullOrEmpty(itemUri))
            {
                throw new inPointException(inPointStatus.NothingReadable, $"invalid empty itemURI provided in {methodName}", methodName);
            }

            return CreateItemUriInternal(itemUri, normalize, flattenLinks, methodName);
        }

        /// <summary>
        /// Same parsing as CreateItemUri, but null or empty input gives null instead of an
        /// exception.
        /// </summary>
        public ItemURI CreateItemUriIfNotNull(string itemUri, bool normalize = true, bool flattenLinks = false, [CallerMemberName] string methodName = "")
        {
            if (string.IsNullOrEmpty(itemUri))
            {
                return null;
            }

            return CreateItemUriInternal(itemUri, normalize, flattenLinks, methodName);
        }


        /// <summary>
        /// Steps run in a fixed order: parse, then follow a link if flattenLinks is set, then
        /// normalize only if the URI (possibly the link target) is simple. Any failure in these
        /// steps is logged and rethrown as NothingReadable, so callers deal with one exception
        /// type.
        /// </summary>
        private static ItemURI CreateItemUriInternal(string itemUri, bool normalize, bool flattenLinks, string methodName)
        {
            try
            {
                var itemUriO = new ItemURI(itemUri);
           
                if (flattenLinks)
                {
                    if (itemUriO.HasLink)
                    {
                        itemUriO = itemUriO.GetLinkedItemUri();
                    }
                }

                if (normalize && itemUriO.IsSimple) 
                {
                    itemUriO = ItemUriNormalizer.CreateItemUri(itemUriO);
                }
                return itemUriO;
            }
            catch (Exception e)
            {
                string msg = $"Invalid itemUri `{itemUri.ToStringEx()}` in `{methodName}`, error:`{e.Message}`";

                mLog.Exception(e, msg);

                throw new inPointException(inPointStatus.NothingReadable, msg, methodName);
            }
        }
        
        /// <summary>
        /// Only the FileSystem, Archive, Special and Virtual site types are accepted. The result is
        /// 0 when the id map is null, empty or has no entry for the type, so callers must read 0 as
        /// "no standard hierarchy".
        /// </summary>
        public int GetStandardHierarchyId(HierarchySiteType siteType)
        {
            if (siteType == HierarchySiteType.FileSystem || siteType == HierarchySiteType.Archive || (siteType == HierarchySiteType.Special || siteType == HierarchySiteType.Virtual))
            {
                var shiId = StandardHierarchyIds;
                if (shiId != null && shiId.Count > 0)
                {
                    var result = 0;
                    if (shiId.TryGetValue(siteType, out result))
                    {
                        return result;
                    }
                }
                return 0;
            }
            else
            {
                throw new NotSupportedException("SiteType must be special,  virtual, filesystem or Archive");
            }
        }


        /// <summary>
        /// Unlike CurrentNorneniaUser, this skips the initialization check and passes the caller's
        /// member name to AuthHelper.
        /// </summary>
        private NorneniaUser GetCurrentNorneniaUserInternal([CallerMemberName] string memberName = "")
        {
            NorneniaUser cpu = mCurrentNorneniaUser ?? new AuthHelper().GetCurrentNorneniaUser(memberName);
            
            return cpu;
        }

        /// <summary>
        /// The caller's address is resolved to a host name by reverse DNS, and the name is cached
        /// per address. An empty string comes back outside a WCF operation, when the remote
        /// endpoint property is missing, or after any logged failure.
        /// </summary>
        public string FindClientHost()
        {
            using (new NorneniaStopWatch(mSwLog))
            { 
                RemoteEndpointMessageProperty remoteEndpoint = null;
                try
                {
                    var context = OperationContext.Current;
                    if (context == null)
                    {
                        return string.Empty;
                    }

                    object prop;
                    if (context.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out prop))
                    {
                        remoteEndpoint = prop as RemoteEndpointMessageProperty;
                        if (remoteEndpoint != null)
                        {
                            string key = $@"{nameof(FindClientHost)}_{remoteEndpoint.Address}";
                            string cachedValue = ServerCache.Get(key) as string;
                            // An empty cached value counts as a miss, so an address whose host
                            // name is empty is looked up again on every call.
                            if (string.IsNullOrEmpty(cachedValue))
                            {
                                cachedValue = System.Net.Dns.GetHostEntry(remoteEndpoint.Address).HostName;
                                ServerCache.SetSliding(key, cachedValue, 1d);
                            }
                            return cachedValue;
                        }
                    }
                }
                catch (Exception e)
                {
                    mLog.Exception(e, $"cannot RemoteEndpointMessageProperty.Name: {RemoteEndpointMessageProperty.Name}, remoteEndpoint?.Address {remoteEndpoint?.Address}, remoteEndpoint.Port: {remoteEndpoint?.Port}");
                }

                return string.Empty;
            }
        }
        

        public NorneniaUser GetUserByNameWithCache(string username)
        {
            return Manager.GetUserByNameWithCache(username);
        }

        public bool IsRoot()
        {
            var user = CurrentNorneniaUser;
            return IsRoot(user);
        }

        /// <summary>
        /// The check goes through the Manager cache by user id; Id.Value throws if the user has no
        /// id.
        /// </summary>
        public bool IsRoot(NorneniaUser norneniaUser)
        {
            return Manager.IsRootWithCache(norneniaUser.Id.Value);
        }

        public bool IsTenantAdmin()
        {
            var currentUser = CurrentNorneniaUser;
            return IsTenantAdmin(currentUser);
        }

        /// <summary>
        /// Is a tenant admin of this NorneniaUser
        /// </summary>
        public bool IsTenantAdmin(NorneniaUser norneniaUser)
        {
            return Manager.IsTenantAdmin(norneniaUser);
        }
        
        public bool IsSpecialTenantAdminUser(NorneniaUser norneniaUser)
        {
            return Manager.IsSpecialTenantAdminUser(norneniaUser);
        }
        
        /// <summary>
        /// Failures inside the check are turned into a fault whose message includes the URI.
        /// </summary>
        public bool IsSiteAdmin(NorneniaUser norneniaUser, ItemURI uri)
        {
            try
            {
                return Manager.IsSiteAdmin(norneniaUser, uri, ItemURI.IsGetRoot);
            }
            catch (Exception e)
            {
                throw CreateFault(e, $"{nameof(IsSiteAdmin)}, uri: {uri}");
            }
        }


        /// <summary>
        /// A null or empty messageIfNot falls back to the fixed German text about the
        /// 'Administratoren' group.
        /// </summary>
        public void EnsureUserIsRoot(NorneniaUser currentUser, string messageIfNot)
        {
            if (!IsRoot(currentUser))
            {
                if (String.IsNullOrEmpty(messageIfNot))
                {
                    throw new NotAuthorizedException("Sie sind nicht berechtigt. Nur Mitglieder der Gruppe 'Administratoren' dürfen diese Aktion ausführen.");
                }
                else
                {
                    throw new NotAuthorizedException(messageIfNot);
                }
            }
        }

        public static FaultException<inPointFault> CreateFault(Exception ex, [CallerMemberName] string methodName = "")
        {
            return ex.ToFaultException(methodName);
        }

        /// <summary>
        /// The exception is logged first and then mapped by type to a status: inPointException
        /// builds its own fault, both unauthorized types give NotAuthorized, ArgumentException and
        /// its subclasses give Error, KeyNotFoundException gives NotFound, and anything else gives
        /// UnknownError.
        /// </summary>
        public FaultException<inPointFault> CreateAndLogFault(Exception ex, string message, [CallerMemberName] string methodName = "")
        {
            mLog.Exception(ex, message);

            if (ex is inPointException inpex)
            {
                return inpex.CreateFault(message);
            }
            
            else if (ex is UnauthorizedAccessException)
            {
                return inPointFault.CreateFaultExMessage(inPointStatus.NotAuthorized, message, ex.Message, methodName);
            }
            else if (ex is NotAuthorizedException)
            {
                return inPointFault.CreateFaultExMessage(inPointStatus.NotAuthorized, message, ex.Message, methodName);
            }
            else if (ex is ArgumentException)
            {
                return inPointFault.CreateFaultExMessage(inPointStatus.Error, message, ex.Message, methodName);
            }
            else if (ex is KeyNotFoundException)
            {
                return inPointFault.CreateFaultExMessage(inPointStatus.NotFound, message, ex.Message, methodName);
            }
            else
            {
                return inPointFault.CreateFaultExMessage(inPointStatus.UnknownError, message, ex.Message, methodName);
            }
        }


        /// <summary>
        /// Root or tenant admin of any tenant passes. The message is used exactly as given, with no
        /// default text.
        /// </summary>
        private void EnsureUserHasRights(NorneniaUser currentUser, string messageIfNot)
        {
            if (!(IsRoot(currentUser) || Manager.IsTenantAdmin(currentUser)))
            {
                throw new NotAuthorizedException(messageIfNot);
            }
        }

        /// <summary>
        /// If the user is a member of the tenant admin group it must be the same as requested tenant id or root
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="tenantId"></param>
        /// <param name="messageIfNot"></param>
        /// <returns>if is root it is true</returns>
        public bool EnsureUserIsTenantAdminOrRoot(NorneniaUser currentUser, int tenantId, string messageIfNot)
        {
            if (tenantId == currentUser.TenantId)
            {
                if (IsRoot(currentUser))
                {
                    return true;
                }
                else if (Manager.IsTenantAdmin(currentUser))
                {
                    return false;
                }
                else
                {
                    if (string.IsNullOrEmpty(messageIfNot))
                    {
                        throw new NotAuthorizedException("Sie sind nicht berechtigt. Nur Mitglieder der Gruppe 'TenantAdmin' dürfen diese Aktion ausführen.");
                    }
                    throw new NotAuthorizedException(messageIfNot);
                }

            }
            EnsureUserIsRoot(currentUser, messageIfNot);
            return true;
        }



        /// <summary>
        /// No tenant is compared: this returns true for root, false for a tenant admin, and throws
        /// for everyone else, using the default German text when messageIfNot is empty.
        /// </summary>
        internal bool EnsureCurrentIsRootAll(NorneniaUser currentUser, string messageIfNot)
        {
            if (!IsRoot(currentUser))
            {
                if (!IsTenantAdmin(currentUser))
                {
                    if (string.IsNullOrEmpty(messageIfNot))
                    {
                        throw new NotAuthorizedException("Sie sind nicht berechtigt. Nur Mitglieder der Gruppe 'Administratoren' oder 'TenantAdmin' dürfen diese Aktion ausführen.");
                    }
                    throw new NotAuthorizedException(messageIfNot);
                }
                return false;
            }
            return true;
        }

        #region Nornenia Archive
        /// <summary>
        /// Connects to the archive anonymously on behalf of the server, not for a particular user.
        /// </summary>
        public static INorneniaArchive GetNorneniaArchiveForServer()
        {
            return wpcommon.NorneniaArchiveHelper.ConnectForServerAnonymous();
        }

        /// <summary>
        /// Connects to the archive as the given user, from the given client machine.
        /// </summary>
        public static INorneniaArchive GetNorneniaArchive(NorneniaUser user, string userMachine)
        {
			return wpcommon.NorneniaArchiveHelper.ConnectForUser(user, userMachine);
		}
        #endregion

        private static NorneniaArchiveAccess NorneniaArchive
        {
            // The connection is built from the configuration file on first access and then reused
            // by every later access in the process.
            get
            {
                if (mArchive == null)
                {
                    mArchive = ArchiveClient.CreateFromConfig(wpcommon.ConfigurationFileManager.ConfigFile).Connect();
                }
                return mArchive;
            }
        }

        /// <summary>
        /// Delegates to the ToSoapException extension so the caller can throw the result.
        /// </summary>
        private Exception CreateSoapException(Exception ex)
        {
            return ex.ToSoapException();
        }

        /// <summary>
        /// Wraps a plain message in a new Exception before converting it, for places that have no
        /// exception to convert.
        /// </summary>
        public static Exception BuildSoapException(string message)
        {
            return (new Exception(message)).ToSoapException();
       }

        /// <summary>
        /// An archive with TenantId 0 is treated as belonging to every tenant. Otherwise it must
        /// match the current user's tenant: for example, an archive with TenantId 3 is visible only
        /// to users of tenant 3.
        /// </summary>
        private bool IsThisTenantArchive(Nornenia.Archive.Config.Client.Archive archive)
        {
            if (archive.TenantId != 0)
                return archive.TenantId == CurrentNorneniaUser.TenantId;

            return true;
        }
    }
}
