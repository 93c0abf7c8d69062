using System;
using System.Globalization;

namespace Nornenia.API
{
    // The archive-object form of an item URI (used by NorneniaWCF), which names a folder path
    // and the user, tenant, process, repository, document and version it belongs to
    // (new ItemURI(folder, user, tenant, process, repository, document, name, version, dataVersion)).
    public partial class ItemURI
    {
        /// <summary>Module of the text form of an archive-object URI.</summary>
        public const string ObjectModule = "nornenia-object";

        private string objFolderName;
        private int objUserId;
        private int objTenantId;
        private int objProcessId;
        private int objRepositoryId;
        private int objDocumentId;
        private string objDocumentName;
        private int objVersionNumber;
        private int objDataVersionNumber;
        private int objFolderId;
        private bool isObjectUri;

        /// <summary>An archive-object URI: the folder path and the ids it lives under (0 or -1: not given).</summary>
        public ItemURI(string folderName, int userId, int tenantId, int processId, int repositoryId, int documentId,
            string documentName, int versionNumber, int dataVersionNumber)
            : this()
        {
            isObjectUri = true;
            objFolderName = folderName ?? string.Empty;
            objUserId = userId;
            objTenantId = tenantId;
            objProcessId = processId;
            objRepositoryId = repositoryId;
            objDocumentId = documentId;
            objDocumentName = documentName ?? string.Empty;
            objVersionNumber = versionNumber;
            objDataVersionNumber = dataVersionNumber;
        }

        /// <summary>True for a URI made as an archive object (folder path and ids) rather than a hierarchy URI.</summary>
        public bool IsObjectUri => isObjectUri;

        public string FolderName { get { return objFolderName; } set { objFolderName = value; } }
        public int UserId { get { return objUserId; } set { objUserId = value; } }
        public int TenantId { get { return objTenantId; } set { objTenantId = value; } }
        public int ProcessId { get { return objProcessId; } set { objProcessId = value; } }
        public int RepositoryId { get { return objRepositoryId; } set { objRepositoryId = value; } }
        public int DocumentId { get { return objDocumentId; } set { objDocumentId = value; } }
        public string DocumentName { get { return objDocumentName; } set { objDocumentName = value; } }
        public int VersionNumber { get { return objVersionNumber; } set { objVersionNumber = value; } }
        public int DataVersionNumber { get { return objDataVersionNumber; } set { objDataVersionNumber = value; } }

        /// <summary>The database id of the folder (0 until it is known).</summary>
        public int FolderId { get { return objFolderId; } set { objFolderId = value; } }

        /// <summary>
        /// The text form: for an archive-object URI
        /// <c>nornenia-object://user-tenant/process/repository/document/version/dataVersion?name|folder</c>,
        /// otherwise the hierarchy form (<see cref="ToString"/>). <see cref="ParseObjectUri"/> reads it back.
        /// </summary>
        public string ItemUri()
        {
            if (!isObjectUri)
                return ToString();
            return string.Format(CultureInfo.InvariantCulture, "{0}://{1}-{2}/{3}/{4}/{5}/{6}/{7}?{8}|{9}",
                ObjectModule, objUserId, objTenantId, objProcessId, objRepositoryId, objDocumentId, objVersionNumber,
                objDataVersionNumber, Uri.EscapeDataString(objDocumentName ?? ""), Uri.EscapeDataString(objFolderName ?? ""));
        }

        /// <summary>True when the text is an archive-object URI.</summary>
        public static bool IsObjectUriText(string text)
        {
            return text != null && text.StartsWith(ObjectModule + "://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Reads the text form of <see cref="ItemUri"/>; null when the text is not an archive-object URI.</summary>
        public static ItemURI ParseObjectUri(string text)
        {
            if (!IsObjectUriText(text))
                return null;
            string rest = text.Substring(ObjectModule.Length + 3);
            string names = string.Empty;
            int q = rest.IndexOf('?');
            if (q >= 0)
            {
                names = rest.Substring(q + 1);
                rest = rest.Substring(0, q);
            }
            string[] parts = rest.Split('/');
            string[] owner = parts[0].Split('-');
            if (parts.Length != 6 || owner.Length != 2)
                throw new ArgumentException("URI '" + text + "' is not an archive-object URI");
            int N(string s) => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
            int bar = names.IndexOf('|');
            string documentName = Uri.UnescapeDataString(bar >= 0 ? names.Substring(0, bar) : names);
            string folderName = bar >= 0 ? Uri.UnescapeDataString(names.Substring(bar + 1)) : string.Empty;
            return new ItemURI(folderName, N(owner[0]), N(owner[1]), N(parts[1]), N(parts[2]), N(parts[3]), documentName, N(parts[4]), N(parts[5]));
        }
    }
}
