namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Kind of a link between two items (stored as int in the link table).
    /// </summary>
    public enum ItemLinkType
    {
        Default = 0,
        /// <summary>Classic shortcut: a document shown in a second folder.</summary>
        CLASSIC = 1,
        /// <summary>Reserved link (the link target is validated before the link is stored).</summary>
        RESERVED = 2,
        Reference = 3,
        Ref = Reference,
        Relation = 4,
        RelatedContent = 5,
        AfterCreateDocumentRelation = 6,
        Child = 7,
        OwnerParentChildren = 8,
        ContentVersion = 9,
        DocumentToFolder = 10,
        Folder = 11,
        FulltextLink = 12,
        Alias = 13,
        Case = 14,
        External = 15,
        Resource = 16,
        Type = 17,
        User = 18,
        DIUnify = 19,
        WobuDocument = 20,
        // The first link type, CLASSIC, as NorneniaWCF names it.
        Type1 = CLASSIC
    }
}
