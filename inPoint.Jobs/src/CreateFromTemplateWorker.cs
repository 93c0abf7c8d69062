/*
 * Runs a create-from-template job. It copies a recursive folder template, with optional attributes
 * and security rules, under a target repository element through a shared INorneniaWcfAccess.
 * InitializeSettings must run before ProcessJob; otherwise validation in CreateFoldersFromTemplate
 * throws and a failed done message is saved. InitializeNorneniaWCF builds the WCF endpoint address
 * from web.config and configures the factory. SetupImpersonateUser sets the user header that later
 * repository calls send. ProcessJob passes the worker itself as IProgress<int>, so percentages
 * from the recursive creation become resume messages, and it writes the final outcome as a JSON
 * done message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using inPoint.Common;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.Archive.Jobs;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Job;
using Nornenia.Unify.CommonItemURI;
using Nornenia.WCF;
using __ClientAlias = Nornenia.WCF.InproSgmHostingProxy.ClientAliasName;

namespace inPoint.Jobs
{
	/// <summary>
	/// CreateFromTemplate job for NorneniaArchive Job functionality
	/// </summary>
	public class CreateFromTemplateWorker : IProgress<int>, IDisposable {
		/// <summary>
		/// Kept only so other code in the assembly can reach the helper; this worker talks to the
		/// repository through m_wcfAccess, which was built from the same helper.
		/// </summary>
		internal readonly ICommunicationHelper communicationHelper;
		private readonly log4net.ILog m_log;
		/// <summary>
		/// Owned by this worker: Dispose disposes it, and ProcessJob resets its connections after
		/// every run.
		/// </summary>
		private readonly INorneniaWcfAccess m_wcfAccess;
		private readonly IJobManagerForJob m_norneniaArchiveJobManager;
		private readonly Nornenia.Archive.Jobs.JobDescription m_norneniaArchiveJobDescription;
		private readonly IJobManager m_inPointJobManager;
		private readonly Nornenia.Unify.Common.Job.inPointJob m_inPointJob;
		/// <summary>
		/// Null until InitializeSettings runs; CreateFoldersFromTemplate rejects a null value.
		/// </summary>
		private Nornenia.Unify.Common.Job.CreateFromTemplateJob.Settings m_settings;
		/// <summary>
		/// Folders reported so far in the current run; reset to zero at the start of
		/// CreateFoldersFromTemplate.
		/// </summary>
		private int m_counter;
		/// <summary>
		/// Total folders expected in the current run, computed by CountFolders; it is the divisor
		/// for the progress percentage.
		/// </summary>
		private int m_max;

		/// <summary>
		/// The job name only names the logger, so the null-conditional lets a null description
		/// reach the ArgumentNullException in the chained constructor.
		/// </summary>
		public CreateFromTemplateWorker(ICommunicationHelper helper, IJobManagerForJob norneniaArchiveJobManager, JobDescription norneniaArchiveJobDescription, IJobManager inPointJobManager, Nornenia.Unify.Common.Job.inPointJob inPointJob)
			: this(helper, norneniaArchiveJobManager, norneniaArchiveJobDescription, inPointJobManager, inPointJob, CreateLogAndWcfAccess(helper, norneniaArchiveJobDescription?.JobName))
		{
		}
		/// <summary>
		/// Takes a prepared logger and WCF access so both can be supplied from outside instead of
		/// being created from the helper.
		/// </summary>
		internal CreateFromTemplateWorker(ICommunicationHelper helper, IJobManagerForJob norneniaArchiveJobManager, JobDescription norneniaArchiveJobDescription, IJobManager inPointJobManager, Nornenia.Unify.Common.Job.inPointJob inPointJob, Tuple<log4net.ILog, INorneniaWcfAccess> logAndWcfAccess)
		{
			communicationHelper = helper ?? throw new ArgumentNullException(nameof(helper));
			m_norneniaArchiveJobManager = norneniaArchiveJobManager ?? throw new ArgumentNullException(nameof(norneniaArchiveJobManager));
			m_norneniaArchiveJobDescription = norneniaArchiveJobDescription ?? throw new ArgumentNullException(nameof(norneniaArchiveJobDescription));
			m_inPointJobManager = inPointJobManager ?? throw new ArgumentNullException(nameof(inPointJobManager));
			m_inPointJob = inPointJob ?? throw new ArgumentNullException(nameof(inPointJob));
			m_log = logAndWcfAccess.Item1;
			m_wcfAccess = logAndWcfAccess.Item2;
		}

		/// <summary>
		/// Get NorneniaArchiveJobManager  job manager
		/// </summary>
		/// <returns></returns>
		public IJobManagerForJob NorneniaArchiveJobManager => m_norneniaArchiveJobManager;

		/// <summary>
		/// Get NorneniaArchiveJobDescription  
		/// </summary>
		/// <returns></returns>
		public JobDescription NorneniaArchiveJobDescription => m_norneniaArchiveJobDescription;

		/// <summary>
		/// Get inPointJobManager 
		/// </summary>
		/// <returns></returns>
		public IJobManager inPointJobManager => m_inPointJobManager;

		/// <summary>
		/// Get inPointJob 
		/// </summary>
		/// <returns></returns>
		public Nornenia.Unify.Common.Job.inPointJob inPointJob => m_inPointJob;
		/// <summary>
		/// Names the logger "inPoint.Jobs." plus the job name, for example "inPoint.Jobs.MyJob".
		/// The helper is checked here because this runs before the chained constructor's own null
		/// checks.
		/// </summary>
		private static Tuple<log4net.ILog, INorneniaWcfAccess> CreateLogAndWcfAccess(ICommunicationHelper helper, string jobName)
		{
			if (helper == null) { throw new ArgumentNullException(nameof(helper)); }
			var log = log4net.LogManager.GetLogger("inPoint.Jobs." + jobName);
			var wcfAccess= new NorneniaWcfAccess(log, helper);
			return new Tuple<log4net.ILog, INorneniaWcfAccess>(log, wcfAccess);
		}

		/// <summary>
		/// Initialize job settings
		/// </summary>
		/// <param name="settings">settings</param>
		/// <returns></returns>
		public void InitializeSettings(byte[] settings)
		{
			// Replaces any earlier settings. The bytes are decoded by Settings.FromBytes.
			this.Settings = Nornenia.Unify.Common.Job.CreateFromTemplateJob.Settings.FromBytes(settings);
		}

		/// <summary>
		/// Get job settings
		/// </summary>
		/// <returns></returns>
		public Nornenia.Unify.Common.Job.CreateFromTemplateJob.Settings Settings {
			get => m_settings;
			private set => m_settings = value;
		}

		/// <summary>
		/// Configure  nornenia wcf factory 
		/// </summary>
		/// <param name="webConfigPath">web.config path</param>
		/// <returns></returns>
		public void InitializeNorneniaWCF(string webConfigPath)
		{
			// Resolution chain: the inpoint ClientAlias node gives the configuration group, alias
			// and identity. The group selects the Endpoint whose BaseUri is used. The InPoint
			// ServicesWcfHostingPath setting supplies the host path that the relative BaseUri is
			// resolved against.
			var config = new System.Xml.XmlDocument();
			config.Load(webConfigPath);
			var wcfClientAliasData = GetWcfClientAliasData(config.DocumentElement);
			var inpointNorneniaDacWcfClientAlias = wcfClientAliasData.Item2;
			var inpointNorneniaDacWcfClientIdentity = wcfClientAliasData.Item3;
			var inpointNorneniaDacWcfBaseUri = GetInpointNorneniaDacWcfBaseUri(config.DocumentElement, wcfClientAliasData.Item1);
			string inpointNorneniaDacWcfUri;
			// Only application-relative base URIs are accepted; any other form throws
			// InvalidOperationException.
			if (inpointNorneniaDacWcfBaseUri.StartsWith("~/"))
			{
				// Host is forced to localhost and the scheme to the value from
				// GetWcfClientAliasData, which is always "http". Port -1 drops any port from the
				// hosting path, so the scheme's default port is used.
				var ub = new UriBuilder(GetInpointServicesWcfHostingPath(config.DocumentElement))
				{
					Scheme = wcfClientAliasData.Item4,
					Host = "localhost",
					Port = -1,
				};
				ub.Path += inpointNorneniaDacWcfBaseUri.Substring(2);
				inpointNorneniaDacWcfBaseUri = string.Format("{0}", ub.Uri);
			}
			else {
				throw new InvalidOperationException("Url not supported: " + inpointNorneniaDacWcfBaseUri);
			}
			inpointNorneniaDacWcfUri = inpointNorneniaDacWcfBaseUri + inpointNorneniaDacWcfClientAlias;
			m_log.Debug("InpointNorneniaDacWcfUri=[" + inpointNorneniaDacWcfUri);
			m_wcfAccess.ConfigureNorneniaWcfFactory(inpointNorneniaDacWcfClientIdentity, inpointNorneniaDacWcfUri);
		}
		/// <summary>
		/// Returns (configuration group, alias, client name, scheme). If no matching node exists,
		/// all four items are null. Missing attributes are only logged, and null is returned in
		/// their place.
		/// </summary>
		private (string, string, string, string) GetWcfClientAliasData(XmlElement config)
		{
			// The first ClientAlias node with the inpoint alias is used. Its parent's Id attribute
			// is the configuration group that selects the endpoint in GetInpointNorneniaDacWcfBaseUri.
			string xPath = $"//ClientAlias[@Alias='{__ClientAlias.inpoint}']";
			var inpoint_nornenia_dac = config.SelectNodes(xPath)?.Item(0);
			if (inpoint_nornenia_dac == null)
			{
				m_log.Error("Node with xPath=[" + xPath);
				return (null, null, null, null);
			}
			var parentsInpoint_nornenia_dac = inpoint_nornenia_dac.ParentNode;
			var configurationGroup = parentsInpoint_nornenia_dac.Attributes["Id"]?.Value;
			if (string.IsNullOrEmpty(configurationGroup))
			{
				m_log.Warn("Configuration group for " + parentsInpoint_nornenia_dac.OuterXml + " not found");
			}
			var inpointNorneniaDacWcfClientAlias = inpoint_nornenia_dac.Attributes["Alias"]?.Value;
			if (string.IsNullOrEmpty(inpointNorneniaDacWcfClientAlias))
			{
				m_log.Warn("WCF client alias for " + inpoint_nornenia_dac.OuterXml + " not found");
			}
			var inpointNorneniaDacWcfClientIdentity = inpoint_nornenia_dac.Attributes["Name"]?.Value;
			if (string.IsNullOrEmpty(inpointNorneniaDacWcfClientIdentity))
			{
				m_log.Warn("WCF client name for " + inpoint_nornenia_dac.OuterXml + " not found");
			}
			// The scheme is fixed to http here and not read from the configuration.
			var httpProtocol = "http";
			return (configurationGroup, inpointNorneniaDacWcfClientAlias, inpointNorneniaDacWcfClientIdentity, httpProtocol);
		}
		private string GetInpointNorneniaDacWcfBaseUri(XmlElement config, string configurationGroup)
		{
			// The endpoint must match both the configuration group from the ClientAlias parent and
			// the DAC client's endpoint configuration name; the first match is used.
			string xPath = $"//Endpoint[@ConfigurationGroup='{configurationGroup}' and @Id='{Nornenia.WCF.NorneniaDAC.Client.EndPointConfigName}']";
			var endpointInpoint_nornenia_dac = config.SelectNodes(xPath)?.Item(0);
			if (endpointInpoint_nornenia_dac == null)
			{
				m_log.Error("Node with xPath=[" + xPath);
				return null;
			}
			var inpoint_nornenia_dac_uri = endpointInpoint_nornenia_dac.Attributes["BaseUri"]?.Value;
			// A missing BaseUri is only logged, and null is returned to the caller.
			if (string.IsNullOrEmpty(inpoint_nornenia_dac_uri))
			{
				m_log.Warn("Configuration group for " + endpointInpoint_nornenia_dac.OuterXml + " not found");
			}
			return inpoint_nornenia_dac_uri;
		}
		private string GetInpointServicesWcfHostingPath(XmlElement config)
		{
			// Reads the Value of the first InPoint ServicesWcfHostingPath setting, or null when
			// the node is absent.
			string xPath = $"//Setting[@ModuleId='InPoint' and @Name='ServicesWcfHostingPath']";
			var XmlNodeList = config.SelectNodes(xPath);
			var inPointApi = XmlNodeList == null ? null : XmlNodeList.Item(0);
			if (inPointApi == null)
			{
				m_log.Error("Node with xPath=[" + xPath);
				return null;
			}
			var _value = inPointApi.Attributes["Value"]?.Value;
			if (string.IsNullOrEmpty(_value))
			{
				m_log.Warn("ServicesWcfHostingPath for " + inPointApi.OuterXml + " not found");
			}
			return _value;
		}

		/// <summary>
		/// Setup user for folder template
		/// </summary>
		/// <param name="itemUri">itemUri</param>
		/// <returns></returns>
		public void SetupImpersonateUser(string itemUri)
		{
			// The first header makes the hierarchy lookup below run as the root user. The second
			// assignment then replaces it, so later calls run as the tenant admin group of the
			// hierarchy that owns itemUri.
			m_wcfAccess.CustomHeaders = new AddressHeader[]
			{
				AddressHeader.CreateAddressHeader("InproUserName", "", NorneniaUser.GetRootUser().Name),
			};
			var itemURI = new ItemURI(itemUri);
			// The tenant is taken from the hierarchy of the item URI, so the impersonated login
			// depends on where the folder will be created.
			var tenantAdminLogin = PrincipalInfo.TenantAdminGroupFqdn(m_wcfAccess.AdminGetHierarchy(itemURI.HierarchyID).tenantId);
			m_wcfAccess.CustomHeaders = new AddressHeader[]
			{
				AddressHeader.CreateAddressHeader("InproUserName", "", tenantAdminLogin),
			};
		}
		public void Dispose()
		{
			m_wcfAccess?.Dispose();
		}
		/// <summary>
		/// Create folder structure from template
		/// </summary>
		/// <param name="targetParentElementItemUri">targetParentElementItemUri</param>
		/// <returns></returns>
		public async Task<bool> ProcessJob(string targetParentElementItemUri)
		{
			try {
				// The worker passes itself as the progress sink, so each reported percentage
				// becomes a SaveResume call through IProgress<int>.Report.
				string resultItemUri = await CreateFoldersFromTemplate(targetParentElementItemUri, this);
				var progressResult = new Nornenia.Unify.Common.Job.CreateFromTemplateJob.DoneMessage()
				{
					Message = $"Folder {Settings?.FolderName} created! Result: true",
					Fault = null,
					NewItemUri = resultItemUri,
				};
				// The new item URI is the created root folder's URI, or the target parent's URI
				// when the root folder is skipped.
				m_inPointJobManager.SaveDone(m_inPointJob.JobId, true, progressResult.ToJSON());

				return true;
			}
			catch (System.ServiceModel.FaultException<Nornenia.Unify.Common.inPointFault> fe)
			{
				// Repository faults keep their own detail, including recovery types such as the
				// duplicate-name case, so the done message carries the original fault.
				var progressResult = new Nornenia.Unify.Common.Job.CreateFromTemplateJob.DoneMessage()
				{
					Message = $"Folder {Settings?.FolderName} created! Result: false",
					Fault = fe.Detail,
					NewItemUri = null,
				};
				m_inPointJobManager.SaveDone(m_inPointJob.JobId, false, progressResult.ToJSON());
				m_norneniaArchiveJobManager.LogError(m_norneniaArchiveJobDescription.JobId, 1, 0, null, $"Error in {nameof(CreateFromTemplateWorker)}.{nameof(ProcessJob)}", fe.Message);
				return false;
			}
			catch (Exception ex)
			{
				// Any other exception is wrapped as an ErrorInternal fault carrying both the
				// message and the full exception text.
				var progressResult = new Nornenia.Unify.Common.Job.CreateFromTemplateJob.DoneMessage()
				{
					Message = $"Folder {Settings?.FolderName} created! Result: false",
					Fault = new Nornenia.Unify.Common.inPointFault() {
						ErrorCode = inPointStatus.ErrorInternal,
						ErrorMessage = ex.Message,
						ExceptionMessage = ex.ToString(),
					},
					NewItemUri = null,
				};
				m_inPointJobManager.SaveDone(m_inPointJob.JobId, false, progressResult.ToJSON());
				m_norneniaArchiveJobManager.LogError(m_norneniaArchiveJobDescription.JobId, 1, 0, null, $"Error in {nameof(CreateFromTemplateWorker)}.{nameof(ProcessJob)}", ex.Message);
				return false;
			}
			finally
			{
				// Runs after success and after either failure path, so connections never outlive a
				// single job run.
				m_wcfAccess.ResetConnections();
			}
		}

		/// <summary>
		/// Implements progress report for the folder template job
		/// </summary>
		/// <param name="value">progress value</param>
		/// <returns></returns>
		void IProgress<int>.Report(int value) {
			// Settings is dereferenced without a null check here, unlike the messages in
			// ProcessJob.
			var progressResult = new Nornenia.Unify.Common.Job.CreateFromTemplateJob.ProgressMessage()
			{
				Message = $"Creating folder template {Settings.FolderName} - {value}% complete.",
				Progress = value,
			};
			m_inPointJobManager.SaveResume(m_inPointJob.JobId, progressResult.ToJSON(),
			  "Creating folder template");
		}

		/// <summary>
		/// Create folder structure
		/// </summary>
		/// <param name="targetParentElementItemUri"></param>
		/// <param name="progress"></param>
		public async Task<string> CreateFoldersFromTemplate(string targetParentElementItemUri, IProgress<int> progress)
		{
			// Validation order: target URI, settings, template folder, folder name, creator id.
			// The first failure throws and ProcessJob turns it into a failed done message.
			if (string.IsNullOrEmpty(targetParentElementItemUri))
			{
				throw new ArgumentNullException(nameof(targetParentElementItemUri), "Target parent element URI is empty");
			}
			if (Settings == null)
			{
				throw new ArgumentNullException(nameof(Settings), "Settings are not initialized");
			}
			if (Settings.Folder == null)
			{
				throw new ArgumentException(nameof(Settings), "Template folder is not defined");
			}
			if (string.IsNullOrEmpty(Settings.FolderName))
			{
				throw new ArgumentException(nameof(Settings), "Folder name is not defined");
			}
			if (Settings.CreatorId < 1)
			{
				throw new ArgumentException(nameof(Settings), "Creator id is not valid");
			}
			ItemURI itemUri;
			try
			{
				// A malformed URI is rethrown as ArgumentException with the parse error kept as
				// the inner exception.
				itemUri = new ItemURI(targetParentElementItemUri);
			}
			catch (Exception ex)
			{
				throw new ArgumentException($"Invalid {nameof(targetParentElementItemUri)}={targetParentElementItemUri.ToStringEx()}", nameof(targetParentElementItemUri), ex);
			}
			// Only the new root folder's name is checked for uniqueness in the target; template
			// children are not checked here.
			if (!m_wcfAccess.ItemIsNameUnique(targetParentElementItemUri, Settings.FolderName))
			{
				throw inPointFault.CreateFault(inPointStatus.ErrorWithRecovery, $"Folder with name '{Settings.FolderName}' already exist in the target element",
														inPointFault.AddTreeItemCaptionRecoveryType);
			}
			// Progress state is reset before each run, so repeated calls on one worker start again
			// from zero.
			m_counter = 0;
			m_max = CountFolders(Settings.Folder);
			// The explicit cast turns the resulting ItemURI into its string form for the done
			// message.
			return (string)await CreateFolderStructure(itemUri, Settings.Folder, Settings.FolderName,
													Settings.CreatorId, progress,
													Settings.IncludeAttributes, Settings.SkipRootFolder, Settings.SkipSecurity);
		}
		/// <summary>
		/// Sums NumberOfChildren at every level below the root; the root itself is not counted.
		/// Example: a root declaring 2 children, one declaring 1 and the other 0, gives 3.
		/// </summary>
		private int CountFolders(inPoint.Plugins.CommandAction.FolderTemplates.HierarchyElementRecursive folderRecursive)
		{
			int cnt = folderRecursive.NumberOfChildren;
			if (folderRecursive.Children != null)
			{
				foreach (var item in folderRecursive.Children.Where(i => i != null))
				{
					cnt += CountFolders(item);
				}
			}
			return cnt;
		}
		/// <summary>
		/// Create new level of tree structure
		/// </summary>
		/// <param name="parentURI">parent folder where to create structure</param>
		/// <param name="folderRecursive">new structure</param>
		/// <param name="includeAttributes">keep attribute schema fields of the new structure</param>
		/// <param name="skipSecurity">skip security rules from new structure</param>
		/// <returns></returns>
		private async Task<ItemURI> CreateFolderStructure(ItemURI parentURI, inPoint.Plugins.CommandAction.FolderTemplates.HierarchyElementRecursive folderRecursive, string newName,
													int creatorEmployeeId, IProgress<int> progress, bool includeAttributes, bool skipRootFolder, bool skipSecurity)
		{
			m_log.Debug(() =>
			  "Create folder structure into parent element with URI=[" + (string)parentURI + "] and folder name=[" + newName);
			var newParentURI = parentURI;
			// When the root is skipped, the children are created directly under parentURI.
			// Recursive calls always pass false, so only the top level can be skipped.
			if (!skipRootFolder)
			{
				folderRecursive.ParentId = -1;
				folderRecursive.Id = -1;
				folderRecursive.SiteId = parentURI.GetSiteIdOriginal();
				folderRecursive.CreatorId = creatorEmployeeId;
				folderRecursive.CreationDate = DateTime.UtcNow;
				folderRecursive.ModifiedDate = DateTime.UtcNow;
				folderRecursive.WebDavName = newName;
				// Without attributes, the created element gets an empty extra-field set and an
				// empty description.
				if (!includeAttributes)
				{
					folderRecursive.ExtraFields = new Dictionary<ElementField, HierarchyItemExtraField>();
					folderRecursive.Description = string.Empty;
				}
				try {
					this.m_wcfAccess.RepositoryCreateItem(folderRecursive, parentURI);
				}
				catch (Exception ex)
				{
					m_log.Exception(ex, $"Creating folder with name [{folderRecursive.WebDavName}] in parent element with URI [{(string)parentURI}");
					throw inPointFault.CreateFaultExMessage(inPointStatus.ErrorWithRecovery, $"Creating folder with name {folderRecursive.WebDavName.ToStringEx()} failed",
																			 ex.Message, inPointFault.AddTreeItemCaptionRecoveryType);
				}
				// The created element's URI is read back from folderRecursive.ItemUri after the
				// create call and becomes the parent for the children.
				newParentURI = new ItemURI(folderRecursive.ItemUri);
			}
			if (folderRecursive.Children != null)
			{
				foreach (var child in folderRecursive.Children.Where(i => i != null))
				{
					// The counter advances before each non-null child is created. Example: with
					// m_max 3, the second child reports round(100*2/3) = 67. The clamp keeps the
					// value within 0 to 100 when NumberOfChildren and the actual non-null children
					// differ.
					if(progress != null)
					{
						m_counter += 1;
						var cnt = (int)Math.Round(100 * (double)m_counter / (double)m_max);
						if(cnt < 0) { cnt = 0; }
						if(cnt > 100) { cnt = 100; }
						progress.Report(cnt);
					}

					// ParentId comes from parentURI, the URI this call received, and not from
					// newParentURI; the actual create call uses newParentURI as its parent.
					child.ParentId = parentURI.GetItemIdOriginal();
					child.Id = -1;
					child.SiteId = folderRecursive.SiteId;
					// The URI is cleared so the value read after RepositoryCreateItem comes from
					// the create call and not from the template.
					child.ItemUri = string.Empty;
					child.CreatorId = creatorEmployeeId;
					child.CreationDate = DateTime.UtcNow;
					child.ModifiedDate = DateTime.UtcNow;

					var resultUri = await CreateFolderStructure(newParentURI, child, child.WebDavName, creatorEmployeeId,
																	progress, includeAttributes, false, skipSecurity);
				}
			}
			// With skipSecurity, neither template rules nor direct rights are applied, at any
			// level.
			if (skipSecurity)
			{
				return newParentURI;
			}
			if (folderRecursive.Rules is { Count: > 0 })
			{
				List<int> ruleIds = new List<int>();
				for (var i = 0; i < folderRecursive.Rules.Count; i++)
				{
					var rule = folderRecursive.Rules[i];
					int? ruleId = null;
					// Rules other than group membership are created as new rules on the item. A
					// group-membership rule is not created; the item's existing rule of that type
					// is reused, if there is one.
					if (rule.Rule.RuleType != workplace.AccessControlCommon.SecurityRuleType.GroupMembership)
					{
						ruleId = this.m_wcfAccess.RepositoryCreateItemSecurityRule((string) newParentURI, rule.Rule.Name, rule.Rule.Description);
					}
					else
					{
						ruleId = this.m_wcfAccess.RepositoryGetItemSecurityRules((string) newParentURI)
					  .FirstOrDefault(c_ => c_.RuleType == workplace.AccessControlCommon.SecurityRuleType.GroupMembership)?.RuleId;
					}
					// A group-membership rule with no existing counterpart on the item gets no id
					// and is skipped entirely.
					if (ruleId.HasValue)
					{
						rule.Rule.RuleId = ruleId.Value;
						rule.Rule.AclId = 0;
						// Parameters are defined only for newly created rules, and only those ids
						// go into the order list passed to RepositorySetRulesOrder.
						if (rule.Rule.RuleType != workplace.AccessControlCommon.SecurityRuleType.GroupMembership)
						{
							this.m_wcfAccess.RepositoryDefineSecurityRuleParameters((string) newParentURI, ruleId.Value,
																	 rule.Rule.SecurityRuleParams);
							ruleIds.Add(ruleId.Value);
						}
						this.m_wcfAccess.RepositorySetSecurityRule((string) newParentURI, rule.Rule, rule.Rights);
					}
				}
				// The order follows the template's rule list. Security is re-evaluated once, after
				// all rules and the order are set.
				bool result = this.m_wcfAccess.RepositorySetRulesOrder((string) newParentURI, ruleIds.ToArray());
				this.m_wcfAccess.RepositoryReevaluateSecurity((string) newParentURI);
			}
			else 
			if ((this.m_wcfAccess.RepositoryGetElementFormatSecurityRules(folderRecursive.FormatId)?.Count ?? 0) == 0 && folderRecursive.Rights != null)
			{
				this.m_wcfAccess.RepositorySetSecurity((string)newParentURI, folderRecursive.Rights, false);
			}

			// This is the created element's URI, or the incoming parent URI when the root was
			// skipped.
			return newParentURI;
		}
	}
}
