/*
 * Declares asynchronous storage operations for folder templates: listing all of them, listing
 * those for one template name, adding one and removing one.
 */
using System.Threading;
using System.Threading.Tasks;
using inPoint.Plugins.CommandAction.FolderTemplates;
using System;
using inPoint.Core.API.Shared;
using Microsoft.AspNetCore.Mvc;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Templates
{
	public interface IFolderTemplateDataAccess
	{
		Task<FolderTemplateFetchResult[]> ListAll(IUriInfos info, bool isAdmin);
		Task<FolderTemplate[]> ListForCreation(string templateName, IUriInfos info);
		Task Add(FolderTemplate newFolderTemplate, IUriInfos info, CancellationToken cancellationToken);
		/// <summary>
		/// The caller's matchForDelete predicate is tested against fetch results to choose what is
		/// removed, and the call yields a FolderTemplate.
		/// </summary>
		Task<FolderTemplate> Remove(IUriInfos info, bool isAdmin, CancellationToken cancellationToken, Func<FolderTemplateFetchResult, bool> matchForDelete);
	}
}
