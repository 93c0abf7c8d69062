using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>A time range; a missing end is open.</summary>
    [DataContract]
    public partial class DateRange
    {
        public DateRange()
        {
        }

        public DateRange(DateTime? from, DateTime? to)
        {
            From = from;
            To = to;
        }

        [DataMember] public DateTime? From { get; set; }
        [DataMember] public DateTime? To { get; set; }

        /// <summary>True when <paramref name="time"/> lies in the range (ends included).</summary>
        public bool Contains(DateTime time)
        {
            return (!From.HasValue || time >= From.Value) && (!To.HasValue || time <= To.Value);
        }
    }

    /// <summary>One document of RestoreDocuments: its URI, the time to restore it to and a comment.</summary>
    [DataContract]
    public partial class RestoreRequestItem
    {
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public DateTime RestoreTime { get; set; }
        [DataMember] public string Comment { get; set; }
    }

    /// <summary>The outcome for one restored item.</summary>
    [DataContract]
    public partial class RestoreResultItem
    {
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public bool Restored { get; set; }
        [DataMember] public int RestoredVersion { get; set; }
        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public partial class DocumentRestoreResponse
    {
        [DataMember] public List<RestoreResultItem> Items { get; set; } = new List<RestoreResultItem>();
        [DataMember] public NorneniaErrorsAndLogs _errors { get; set; } = new NorneniaErrorsAndLogs();
    }

    [DataContract]
    public partial class DocumentRestoreMultipleResponse
    {
        [DataMember] public List<RestoreResultItem> Items { get; set; } = new List<RestoreResultItem>();
        [DataMember] public NorneniaErrorsAndLogs _errors { get; set; } = new NorneniaErrorsAndLogs();
    }

    [DataContract]
    public partial class FolderRestoreResponse
    {
        [DataMember] public string FolderUri { get; set; }
        [DataMember] public int RestoredDocuments { get; set; }
        [DataMember] public List<RestoreResultItem> Items { get; set; } = new List<RestoreResultItem>();
        [DataMember] public NorneniaErrorsAndLogs _errors { get; set; } = new NorneniaErrorsAndLogs();
    }

    [DataContract]
    public partial class FolderRestoreMultipleResponse
    {
        [DataMember] public List<FolderRestoreResponse> Folders { get; set; } = new List<FolderRestoreResponse>();
        [DataMember] public NorneniaErrorsAndLogs _errors { get; set; } = new NorneniaErrorsAndLogs();
    }

    /// <summary>The versions FindVersions found for a URI query.</summary>
    [DataContract]
    public partial class FindVersionResponse
    {
        [DataMember] public string Query { get; set; }
        [DataMember] public List<string> VersionUris { get; set; } = new List<string>();
        [DataMember] public NorneniaErrorsAndLogs _errors { get; set; } = new NorneniaErrorsAndLogs();
    }

    /// <summary>What RecalculateChecksumV31 did: documents processed, and for a folder its folders.</summary>
    [DataContract]
    public partial class RecalculateChecksumReturnValueV31
    {
        public RecalculateChecksumReturnValueV31()
        {
        }

        public RecalculateChecksumReturnValueV31(int processedDocuments)
        {
            ProcessedDocuments = processedDocuments;
        }

        [DataMember] public int ProcessedDocuments { get; set; }
        [DataMember] public int ProcessedFolders { get; set; }
        [DataMember] public string Checksum { get; set; }
    }

    /// <summary>One document of a delete order: its URI and its place in the order.</summary>
    [DataContract]
    public partial class DocumentURIOrderInfo
    {
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public int Order { get; set; }
    }

    /// <summary>The caller of a long-running job (user, tenant and where progress is reported).</summary>
    [DataContract]
    public partial class UserInfoV33
    {
        [DataMember] public int UserId { get; set; }
        [DataMember] public int TenantId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string ProgressReportInfo { get; set; }
    }

    /// <summary>Who stores a content and why (the check-in comment).</summary>
    [DataContract]
    public partial class NorneniaContentOfUser
    {
        [DataMember] public int UserId { get; set; }
        [DataMember] public int TenantId { get; set; }
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Comment { get; set; }
    }

    /// <summary>An entry of a folder listing (document or folder).</summary>
    public partial interface IFileListingElement
    {
        string Name { get; }
        string ItemUri { get; }
        bool IsFolder { get; }
        long Size { get; }
        DateTime Modified { get; }
    }

    /// <summary>The listing entry the business layer returns.</summary>
    [DataContract]
    public partial class FileListingElement : IFileListingElement
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public bool IsFolder { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public DateTime Modified { get; set; }
    }

    /// <summary>The answer of RenameRepository: a status code in <see cref="Guid"/>, the JSON result or the error.</summary>
    [DataContract]
    public partial class ActionResponse
    {
        public ActionResponse()
        {
        }

        public ActionResponse(int status)
        {
            Guid = status.ToString();
        }

        [DataMember] public string Guid { get; set; }
        [DataMember] public string Response { get; set; }
        [DataMember] public string ErrorResponse { get; set; }
    }
}
