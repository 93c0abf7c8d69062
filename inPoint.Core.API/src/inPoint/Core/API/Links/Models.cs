/*
 * Converts a backend ItemLink into one of two API link models, chosen by which entity ids the link
 * carries. Both Create factories read the same ItemLink and return null when it does not match
 * their shape, so a caller can try each in turn. The two shapes exclude each other because one
 * needs SourceEid to be null and the other needs it set. Neither factory accepts a link whose
 * TargetEid is set, so such a link maps to no model.
 */
namespace inPoint.Core.API.Links
{
    public abstract class LinkDTO
    {
        /// <summary>
        /// Id link 
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// TenantId 
        /// </summary>
        public int TenantId { get; set; }
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
    }

    public class FolderLink : LinkDTO
    {
        public FolderLink() { }
        /// <summary>
        /// Source folder 
        /// </summary>
        public string SourceFolder { get; set; }
        /// <summary>
        /// Target folder 
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// Builds a folder-to-folder link: both ends are taken from the item URIs, and the link
        /// must carry no source or target EID.
        /// </summary>
        public static FolderLink Create(Nornenia.Unify.Common.ItemLink link)
        {
            // Example: SourceEid null and TargetEid null gives a FolderLink; SourceEid set makes
            // this return null, and DocumentLink.Create accepts that link instead.
            if (link != null && link.SourceEid == null && link.TargetEid == null)
            {
                return new FolderLink()
                {
                    Id = link?.Id ?? 0,
                    TenantId = link?.TenantId ?? 0,
                    SourceFolder = link?.SourceItemUri,
                    TargetFolder = link?.TargetItemUri,
                    Description = link?.Description
                };
            }
            return null;
        }
    }

    public class DocumentLink : LinkDTO
    {
        public DocumentLink() { }
        /// <summary>
        /// Source document rendition URI
        /// </summary>
        public string SourceDocument { get; set; }
        /// <summary>
        /// Source folder 
        /// </summary>
        public string SourceFolder { get; set; }
        /// <summary>
        /// Source folder EID
        /// </summary>
        public string SourceEid { get; set; }
        /// <summary>
        /// Target folder 
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// Builds a document-to-folder link. SourceDocument is copied from link.Source,
        /// SourceFolder from SourceItemUri, and the source EID is carried through.
        /// </summary>
        public static DocumentLink Create(Nornenia.Unify.Common.ItemLink link)
        {
            // Needs a source EID but no target EID; any other combination, including a null link,
            // returns null.
            if (link != null && link.SourceEid != null && link.TargetEid == null)
            {
                return new DocumentLink()
                {
                    Id = link?.Id ?? 0,
                    TenantId = link?.TenantId ?? 0,
                    SourceDocument = link?.Source,
                    SourceFolder = link?.SourceItemUri,
                    SourceEid = link?.SourceEid,
                    TargetFolder = link?.TargetItemUri,
                    Description = link?.Description
                };
            }
            return null;
        }
    }
}
