/*
 * Adapts the doc-template backend operations to two service objects supplied at construction.
 * Element, document, format and template lookups go to UnifyWcf, while item updates and the
 * archive host lookup go through NorneniaWCF. Most async methods contain no await, so they run
 * synchronously, and any exception they raise is carried in the returned task. Downloading content
 * first authorizes the user for the item, then connects to the archive and copies the item's first
 * content file to a local path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Common.DocTemplates;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF.DocTemplates.Service;
using Nornenia.WCF;
using wpcommon;


namespace Nornenia.Unify.WCF.DocTemplates.Service
{
	/// <summary>
	/// Implementation of <see cref="IServiceBackend"/>, that interacts with Nornenia.Unify.
	/// </summary>
	public class ServiceBackend : IServiceBackend, IDocTemplateTokenizerReplacerBackend
	{
		public ServiceBackend(UnifyWcf unifyWcf, NorneniaWCF norneniaWcf)
		{
			unifyWcf_ = unifyWcf;
			norneniaWcf_ = norneniaWcf;
		}


		// Inherited members.
		public async Task<HierarchyElement> fetchHierarchyElement(string itemUriOrLink, Action<string, Exception> addError = null)
		{
			try
			{
				return unifyWcf_.GetHierarchyElement(itemUriOrLink);
			}
			catch (Exception ex)
			{
				// The callback receives the message before the rethrow, so the caller both records
				// the error and still gets the original exception; a null callback skips
				// reporting.
				addError?.Invoke("Failed to get hierarchy element using uriOrLink '" + itemUriOrLink, ex);
				throw;
			}
		}

		public async Task<HierarchyDocument> fetchHierarchyDocument(string itemUriOrLink)
		{
			return unifyWcf_.GetDocument(itemUriOrLink, false);
		}

		public async Task<ElementFormat> fetchElementFormat(int formatId, Action<string, Exception> addError = null)
		{
			try
			{
				return unifyWcf_.GetElementFormat(formatId);
			}
			catch (Exception ex)
			{
				addError?.Invoke("Failed to get ElementFormat - FormatId '" + formatId + "':", ex);
				throw;
				
			}
		}

		public async Task<ElementFormat> fetchElementFormat(string itemUriOrLink)
		{
			return unifyWcf_.GetElementFormatByItemUri(itemUriOrLink);
		}

		public async Task updateHierarchyElement(HierarchyElement element)
		{
			// The element is sent as a name-value list under its own ItemUri.
			string result = norneniaWcf_.RepositoryModifyItem(element.ItemUri, element.ToNameValueList());
		}

		public string CurrentUserDisplayName
		{
			get
			{
				var user = (PrincipalInfo)unifyWcf_.GetUserDetailsByIdFromCacheOrDB(unifyWcf_.NorneniaWcfService.CurrentNorneniaUser.Id.Value);
				return user.DisplayName;
			}
		}

		public async Task<DocTemplate> fetchDocTemplate(string pluginVersion, string templateId)
		{
			// SingleOrDefault yields null when no template has this id and throws if several
			// match.
			return unifyWcf_.DocTemplate_Find(new DocTemplateFilter { IDs = new[] { templateId } }, pluginVersion).SingleOrDefault();
		}

		public async Task<string> fetchDocumentContent(NorneniaUser user, ItemURI itemUri, string destinationPath, CancellationToken? cancelToken = null, IProgress<int> progress = null, bool? overwriteDownloadFiles = null)
		{
			using (var security = new workplace.AccessControlModule.SecurityManager())
			{
				// Authorization for Read and View happens before any archive access, so a failure
				// raised here stops the download early.
				var docLink = security.AuthorizeDocument(user, itemUri, new[] { DocumentAcl.Read, DocumentAcl.View }.ToList(), true);
			}

			var archive = wpcommon.NorneniaArchiveHelper.ConnectForUser(user, norneniaWcf_.FindClientHost());
			// Only the first content entry is used; an item with no contents makes the method
			// return null instead of a path.
			var file = archive.Retrieve(itemUri.Eid).Contents.FirstOrDefault()?.File;
			if (file == null)
			{
				return null;
			}

			using (FileOut serverFile = archive.GetFile(file.Id))
			{
				// CreateNew throws IOException if the destination already exists, unless the
				// overwrite flag is set, in which case the file is replaced.
				using (var output = File.Open(destinationPath, overwriteDownloadFiles == true ? FileMode.Create : FileMode.CreateNew))
				{
					// This copy is the only awaited step, so the output file is complete before
					// the path is returned.
					await serverFile.File.CopyToAsync(output);
				}
				return destinationPath;
			}
		}

		private readonly UnifyWcf unifyWcf_;
		private readonly NorneniaWCF norneniaWcf_;
	}
}
