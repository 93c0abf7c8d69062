using System;
using System.Collections.Generic;
using Nornenia.API;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF
    {
        /// <summary>
        /// Archives a new document with the index values under the parent docdesk item of the
        /// profile (admin API CreateItem) and files it there; returns its document id as a number
        /// (0 when the archive's id is not numeric).
        /// </summary>
        public int CreateItem(Nornenia.Archive.Item item, RetrievalProfile profile, string sessionId, Dictionary<string, IDescValue> indexFields)
        {
            if (profile?.Parent == null || string.IsNullOrEmpty(profile.Parent.ItemUri))
            {
                throw new POptiAppsException(POptiAppsErrorCodes.INVALID_ARGUMENT, "CreateItem needs the parent item");
            }
            NorneniaUser user = SessionHandler.GetUserDetailsClone(sessionId).User;
            ItemURI parent = CreateItemUri(profile.Parent.ItemUri, true, false, "CreateItem");
            var location = HierarchyModule.HierarchyModule.GetServices().GetDocumentRepositoryCheckEid(parent, null);
            INorneniaArchive archive = GetNorneniaArchive(user, FindClientHost());
            IDocument document = archive.DocTemplate(location.archiveID, (short)location.archiveUnitID);
            if (!string.IsNullOrEmpty(item?.Name))
            {
                document.UserProps[DocumentDescriptionProperties.DocumentName] = new DescValue(DocumentDescriptionProperties.DocumentName, item.Name);
            }
            foreach (var field in indexFields ?? new Dictionary<string, IDescValue>())
            {
                document.UserProps[field.Key] = new DescValue(field.Key, field.Value?.Value);
            }
            EID eid = archive.Archive(document);
            HierarchyModule.HierarchyModule.Instance.InsertDocumentToHierarchy(user, parent, new List<string> { eid.TextEid }, null, null, false);
            int id;
            return int.TryParse(eid.DocID, out id) ? id : 0;
        }
    }
}
