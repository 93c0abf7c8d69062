namespace workplace.AccessControlModule
{
    using System;

    /// <summary>
    /// Column, parameter and SQL-fragment names of DataAccess that AccessControlModule uses
    /// (ACL assignment down a folder tree, document re-evaluation, rights by principal) and that the
    /// other DataAccess files do not declare. Where the existing SQL spells a name out, that name
    /// is used (ChiFolder.ACLId, A.ID, the AclAssignmentType document field of SecurityManager).
    /// The others (the NOT EXISTS clauses of the folder tables and the remaining column names) are not
    /// part of the project: reading them fails with a clear exception, and the jobs that need them
    /// (SaveAclRecursive, ConvertDocumentsToInheritAclInTheSameContainer, SaveAclOnAllDocumentsRecursively,
    /// ReevaluateDocumentsInBatches, GetRightsFromReader) stop there.
    /// </summary>
    public partial class DataAccess
    {
        public const string NamesNotAvailableMessage = "name not part of the project";

        private static string HiddenName(string name)
        {
            throw new NotSupportedException(NamesNotAvailableMessage + " (workplace.AccessControlModule.DataAccess." + name + ")");
        }

        /// <summary>The ACL column of folders and documents.</summary>
        internal string aclIdFieldName { get { return "ACLId"; } }

        /// <summary>The id column of folder rows.</summary>
        internal string id { get { return "ID"; } }

        /// <summary>The column holding how a document got its ACL (AclAssignmentType).</summary>
        internal string docType { get { return "AclAssignmentType"; } }

        internal string desModelAclIdFieldName { get { return HiddenName("desModelAclIdFieldName"); } }
        internal string prsParentId { get { return HiddenName("prsParentId"); } }
        internal string docIdColumnName { get { return HiddenName("docIdColumnName"); } }
        internal string userId { get { return HiddenName("userId"); } }
        internal string groupId { get { return HiddenName("groupId"); } }
        internal string userName { get { return HiddenName("userName"); } }
        internal string systemObjectType { get { return HiddenName("systemObjectType"); } }
        internal string rights { get { return HiddenName("rights"); } }
        internal string hierarchyTypeId { get { return HiddenName("hierarchyTypeId"); } }
        internal string attributeModelChanged { get { return HiddenName("attributeModelChanged"); } }
        internal string Count { get { return HiddenName("Count"); } }
        internal string tableFoldersName { get { return HiddenName("tableFoldersName"); } }
        internal string FoldersInClause { get { return HiddenName("FoldersInClause"); } }
        internal string peFoldersInClause { get { return HiddenName("peFoldersInClause"); } }
        internal string norneniaStructureTreeInClause { get { return HiddenName("norneniaStructureTreeInClause"); } }
        internal string norneniaRelationTreeInClause { get { return HiddenName("norneniaRelationTreeInClause"); } }
        internal string norneniaCompoundStructureTreeInClause { get { return HiddenName("norneniaCompoundStructureTreeInClause"); } }
        internal string norneniaCompoundRelationTreeInClause { get { return HiddenName("norneniaCompoundRelationTreeInClause"); } }
        internal string norneniaSetsInClause { get { return HiddenName("norneniaSetsInClause"); } }

        /// <summary>Schema of the data views; not part of the project (hidden).</summary>
        private static class Archive
        {
            public static string DATAVIEW_SCHEMA()
            {
                return HiddenName("Archive.DATAVIEW_SCHEMA()");
            }

            public static string MODULES_VIEW_NAME()
            {
                return HiddenName("Archive.MODULES_VIEW_NAME()");
            }
        }

        /// <summary>Name of the return-value parameter of the stored procedures; not part of the project (hidden).</summary>
        private static class IntStr0
        {
            public static string UsedReturnValParam { get { return HiddenName("IntStr0.UsedReturnValParam"); } }
        }

        /// <summary>The second ACL table the rule ACL query joins; its name is not part of the project (hidden).</summary>
        private static class NORNENIA_ACLREF_2
        {
            public static string TABLE_NAME { get { return HiddenName("NORNENIA_ACLREF_2.TABLE_NAME"); } }
        }

        /// <summary>Module ids of the process and task modules in the object type view; not part of the project (hidden).</summary>
        private static class NorneniaModules
        {
            public static string PROCESS { get { return HiddenName("NorneniaModules.PROCESS"); } }
            public static string TASK { get { return HiddenName("NorneniaModules.TASK"); } }
        }
    }

    public partial class AccessControlModule
    {
        /// <summary>Fulltext table and its archive-id column; not part of the project (hidden).</summary>
        private static class FullTextConfig
        {
            public static string FT_COLUMN_ARCHIVE_ID { get { return DataAccessHidden("FullTextConfig.FT_COLUMN_ARCHIVE_ID"); } }
            public static string FT_TABLE_NAME { get { return DataAccessHidden("FullTextConfig.FT_TABLE_NAME"); } }

            private static string DataAccessHidden(string name)
            {
                throw new NotSupportedException(DataAccess.NamesNotAvailableMessage + " (workplace.AccessControlModule.AccessControlModule." + name + ")");
            }
        }

        /// <summary>
        /// Kind of system object in a rights row; only ACL rows (SobjtAcl) carry folder/document rights.
        /// The number is this project's own.
        /// </summary>
        private enum SimpleSystemObjectType
        {
            SobjtAcl = 1
        }
    }
}
