/*
 * Checks the rights a move or copy needs, one right at the source and one at the target folder,
 * each through Security_IsAllowed on the callbacks. Because of the && in each check, the target
 * right is only asked for, and only reported, when the source right is there, so at most one
 * missing right is reported per call. The folder check gives its boolean as an already finished
 * task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.ServiceModule;
using DocumentRights = Nornenia.Security.DocumentRights;

namespace inPoint.Core.API
{
    /// <summary>
    /// Rights of a move or copy: moving needs the right to delete at the source and to create in
    /// the target folder, copying the right to read the source and to create in the target. A
    /// missing right is reported through the callbacks (ShowNoRight) and gives false.
    /// </summary>
    internal partial class ItemValidations : IItemValidations
    {
        private readonly IItemValidationsUtils_Callbacks _callbacks;
        private readonly ItemValidationOptions _options;
        private readonly ILogger _logger;

        public ItemValidations(IItemValidationsUtils_Callbacks callbacks, ItemValidationOptions options, ILogger logger)
        {
            _callbacks = callbacks ?? throw new ArgumentNullException(nameof(callbacks));
            _options = options ?? new ItemValidationOptions();
            _logger = logger;
        }

        /// <summary>
        /// Built anew on each read, carrying the run's FailEvent into ShowNoRight.
        /// </summary>
        private object Payload => new PampamWebServiceCallbacks.LoggingEvents { loggingEvent = _options.FailEvent };

        public Task<bool> CanMoveFolder(ItemURI sourceFolder, ItemURI targetFolder)
        {
            bool allowed = HasFolderRight(sourceFolder, FolderRights.Delete, "Move folder")
                           && HasFolderRight(targetFolder, FolderRights.Create, "Move folder");
            // Computed synchronously; Task.FromResult only fits the asynchronous signature of the
            // interface.
            return Task.FromResult(allowed);
        }

        public bool CanMoveDocument(ItemURI sourceDocument, ItemURI targetFolder)
        {
            return HasDocumentRight(sourceDocument, DocumentRights.Delete, "Move document")
                   && HasFolderRight(targetFolder, FolderRights.Create, "Move document");
        }

        public bool CanCopyDocument(ItemURI sourceDocument, ItemURI targetFolder)
        {
            return HasDocumentRight(sourceDocument, DocumentRights.Read, "Copy document")
                   && HasFolderRight(targetFolder, FolderRights.Create, "Copy document");
        }

        /// <summary>
        /// A null item URI counts as a missing right: it is logged and reported like a refusal,
        /// without asking the service.
        /// </summary>
        private bool HasFolderRight(ItemURI itemUri, FolderRights right, string caption)
        {
            if (itemUri != null && _callbacks.Security_IsAllowed((string)itemUri, right))
                return true;
            _logger?.LogInformation("{Caption}: right {Right} missing on {ItemUri}", caption, right, (string)itemUri);
            _callbacks.ShowNoRight(right, caption, Payload);
            return false;
        }

        /// <summary>
        /// Same steps as HasFolderRight, with a document right passed to Security_IsAllowed.
        /// </summary>
        private bool HasDocumentRight(ItemURI itemUri, DocumentRights right, string caption)
        {
            if (itemUri != null && _callbacks.Security_IsAllowed((string)itemUri, right))
                return true;
            _logger?.LogInformation("{Caption}: right {Right} missing on {ItemUri}", caption, right, (string)itemUri);
            _callbacks.ShowNoRight(right, caption, Payload);
            return false;
        }
    }
}
