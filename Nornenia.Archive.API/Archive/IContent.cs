using System;
using System.Collections.Generic;

namespace Nornenia.Archive
{
    /// <summary>
    /// One content (file) of an archived document, with its extensions (renditions such as PDF, TIFF,
    /// OCR text, thumbnails) and its own index fields. Data contracts implement it with properties only,
    /// so the look-ups over it are extension methods (<see cref="ContentExtensions"/>).
    /// </summary>
    public partial interface IContent
    {
        string ConId { get; }
        INorneniaFileInfo File { get; }
        string Creator { get; }
        DateTime CreationDate { get; }
        int Version { get; }
        DateTime LastModifiedDate { get; }
        string LastModifiedUser { get; }
        string LastModifiedMachine { get; }
        int? CreatorId { get; }
        int? LastModifiedId { get; }
        int ExtensionCount { get; }
        int ColdformFile { get; set; }
        string OcrReference { get; set; }
        bool Changed { get; }
        int Order { get; set; }
        EFormType EformType { get; set; }
        ConRetrieveActions Action { get; set; }
        string ActionParam { get; set; }
        ContentType ContentType { get; set; }
        IDictionary<string, IDescValue> UserProps { get; }
        IList<IExtension> Extensions { get; }
    }
}
