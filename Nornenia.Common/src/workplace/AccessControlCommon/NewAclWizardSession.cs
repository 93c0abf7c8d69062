/*
 * Serializable bag of public fields for creating or assigning an ACL. It holds the chosen object,
 * users, groups and repository details, plus results such as failed deletions and an error
 * message.
 */
namespace workplace.AccessControlCommon
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;

    [Serializable]
    public class NewAclWizardSession
    {
        #region Fields

        public string action;
        public AclType aclType;
        public int objectTypeId;
        public string objectOrModulName;
        public int aclId;
        public string aclName;
        public string aclDescr;
        public string userIDs;
        public string groupIDs;
        public bool isAclCreated;
        public bool useForSharing;
        public int repositoryID;
        public ArrayList repositoryFieldIDs;
        public bool makeACopy;
        public bool readOnly;
        public int tenantId;
        public string departmentName;
        public string archive;
        public string repositoryName;
        public int tableID;
        public string tableName;
        public string defineDefAcl4Folder;
        public int classificationID;
        public SelectedObject selectedObject;
        public ArrayList aclIDsDeleteFailed;
        public bool creatingWithWizard;
        public string errorMsg;
        public StringCollection assignAclToDocidList;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Only the two ArrayLists are created here. Other reference fields, including
        /// assignAclToDocidList, start null, and selectedObject starts as Folder, the zero value.
        /// </summary>
        public NewAclWizardSession()
        {
            this.aclIDsDeleteFailed = new ArrayList();
            this.repositoryFieldIDs = new ArrayList();
        }

        #endregion

        #region Enums

        /// <summary>
        /// Explicit values of 0 and 1 keep stored or serialized numbers stable if members are
        /// reordered.
        /// </summary>
        public enum SelectedObject
        {
            Folder = 0, 
            Document = 1, 
        }

        #endregion
    }
}
