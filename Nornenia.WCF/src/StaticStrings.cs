namespace Nornenia.WCF
{
    /// <summary>
    /// Names of the security values the service writes into master items and document descriptions:
    /// the ACL id column of the repositories (Nornenia.DB.Defaults.ACL_ID_COLUMN_NAME), whether the ACL
    /// is inherited from the parent, and how it was assigned.
    /// </summary>
    public static partial class StaticStrings
    {
        public const string OBJECT_CURRENT_ACL_ID_FIELD_NAME = Nornenia.DB.Defaults.ACL_ID_COLUMN_NAME;
        public const string OBJECT_IS_INHERIT_ACL_FIELD_NAME = "IS_INHERIT_ACL";
        public const string OBJECT_ACL_ASSIGNMENT_TYPE_FIELD_NAME = "ACL_ASSIGNMENT_TYPE";
        public const string OBJECT_OWNER_ID_FIELD_NAME = "OWNER_ID";
    }

    /// <summary>Description property names of documents (the document name is "Name", see DocumentFields.Name).</summary>
    public static partial class NameField
    {
        public const string DOCUMENT_PROP_NAME = DocumentDescriptionProperties.DocumentName;
    }
}
