/*
 * Carries a pending copy or cut of selected drafts together with their source: archive unit, item
 * URI and repository id. The default constructor starts with no action and an empty selection. The
 * other constructor stores the given collection reference as is.
 */
using System;

namespace wpcommon
{
    public class DocumentCopyPasteInfo
    {
        public enum ActionType
        {
            None = 0,
            Copy = 1,
            Cut = 2
        };

        /// <summary>
        /// None marks that no copy or cut is pending.
        /// </summary>
        public ActionType actionType;
        public DraftCollection selectedDocs;
        public String sourceArchiveUnit;
        public String sourceItemURI;
        public int sourceDocRepositoryID;

        public DocumentCopyPasteInfo()
        {
            selectedDocs = new DraftCollection();
            actionType = ActionType.None;
        }

        public DocumentCopyPasteInfo(ActionType actionType, String sourceArchiveUnit, String sourceItemURI, int sourceDocRepositoryID, DraftCollection selectedDocs)
        {
            this.actionType = actionType;
            this.sourceItemURI = sourceItemURI;
            this.selectedDocs = selectedDocs;
            this.sourceArchiveUnit = sourceArchiveUnit;
            this.sourceDocRepositoryID = sourceDocRepositoryID;
        }

    }
}
