/*
 * Defines the status values of a fulltext run, the index actions with their many alternative
 * names, and IndexActionData, the optional details that go with an index action. IndexActionData
 * is turned into bytes or a JSON string and back through SerializationHelper. The byte form and
 * the string form use different helper methods, so data written by one pair of methods should be
 * read back with the same pair.
 */
namespace inPoint.Fulltext.API
{
    using System;
    using System.Runtime.Serialization;

    using Nornenia.Unify.Common;

    public enum FulltextStatus
    {
        NotSet = 0,
        /// <summary>
        /// OK has the same value as NotSet (0), so a status that was never set reads as OK.
        /// </summary>
        OK = NotSet,
        Warning = 1,
        Error = 2
    }

    /* IndexAction Enum */
    public enum IndexAction
    {
        Index = 1,
        LogicalDelete = 3,
        LogicalRestore = 4,
        Delete = 5,
        FormatChange = 6,
        AclChange = 7,
        DeleteLink = 8,
        UpdateField = 9,
        /// <summary>
        /// These aliases share numeric values with the actions above. For example, Create, Insert,
        /// Write, Update and ModifiedItem all equal 1 and compare equal to Index. Because of this,
        /// ToString on such a value may print any one of the names that share it.
        /// </summary>
        CreateOrUpdate = Index,
        Restore = LogicalRestore,
        LinkDelete = DeleteLink,
        // Spellings of the actions above that HierarchyModule uses.
        Create = Index,
        CREATE = Index,
        Insert = Index,
        delete = Delete,
        Recycle = LogicalDelete,
        MARK_AS_DELETED = LogicalDelete,
        MARK_AS_UNDELETED = LogicalRestore,
        // Spellings of Index that NorneniaWCF uses (write or update the entry).
        Write = Index,
        Update = Index,
        // As UnifyWcf names them (settings and item links): a changed item is re-indexed,
        // a deleted item link is the DeleteLink action, and re-indexing an element format is FormatChange.
        ModifiedItem = Index,
        DeletedItemLink = DeleteLink,
        IndexElementFormat = FormatChange,
        // As ElementFormatManager.ModifyElementFormat names it: a changed format re-indexes its site.
        UpdateFormatId = FormatChange
    }

    /* IndexActionData Class */
    [DataContract]
    public class IndexActionData
    {
        /// <summary>
        /// EmitDefaultValue false leaves zero, false and null members out of the serialized data.
        /// When read back they take the same defaults, so a missing member cannot be told apart
        /// from one set to its default.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int ShareStartFolder;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool ShareIsDocument;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string ShareName;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int FormatId;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int AclId;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public int LinkId;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string NewValue;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string OldValue;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string[] FieldNames;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public TypeEnum FieldType;

        public static IndexActionData FromBinary(byte[] data, bool returnDefaultIfNull = false)
        {
            // If the helper returns null for the data, the caller gets null, unless
            // returnDefaultIfNull asks for an empty instance instead.
            IndexActionData actionData = SerializationHelper.FromUtf16JSON<IndexActionData>(data);
            if ((actionData == null) && returnDefaultIfNull)
                return new IndexActionData();
            return actionData;
        }

        public static byte[] ToBinary(IndexActionData actionData)
        {
            return SerializationHelper.ToUtf16JSON<IndexActionData>(actionData, true);
        }

        public byte[] ToBinary()
        {
            return SerializationHelper.ToUtf16JSON<IndexActionData>(this, true);
        }

        public static IndexActionData FromJsonString(string data, bool returnDefaultIfNull = false)
        {
            // Works the same way as FromBinary, but reads a JSON string through FromJSON.
            IndexActionData actionData = SerializationHelper.FromJSON<IndexActionData>(data);
            if ((actionData == null) && returnDefaultIfNull)
                return new IndexActionData();
            return actionData;
        }

        public static string ToJsonString(IndexActionData actionData)
        {
            return SerializationHelper.ToJSON<IndexActionData>(actionData);
        }

        public override string ToString()
        {
            // Lists only ShareStartFolder, ShareName, ShareIsDocument, FormatId and AclId. The
            // link, value and field members are not printed.
            return string.Format("{0}: {1}='{2}', {3}='{4}',{5}='{6}', {7}='{8}', {9}='{10}'",
                "IndexActionData",
                "ShareStartFolder", this.ShareStartFolder,
                "ShareName", this.ShareName.ToStringEx(),
                "ShareIsDocument", this.ShareIsDocument,
                "FormatId", this.FormatId,
                "AclId", this.AclId
                );
        }
    }
}
