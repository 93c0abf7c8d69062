using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Constants of the fulltext index that the category filters use.
    /// </summary>
    public static class ARConst
    {
        /// <summary>
        /// Prefix of element columns in the fulltext index. This server's indexer writes element
        /// properties under their plain column names, so the prefix is empty.
        /// </summary>
        public const string FieldPrefix = "";
    }

    public partial class SearchManager
    {
        /// <summary>Recent searches are the user's links of type SavedSearch (SaveSearchTermAsRecent writes them).</summary>
        private static bool IsSavedSearchLink(workplace.server.docdeskmodule.ElementLink link)
        {
            return link != null && link.LinkType == Nornenia.Archive.API.LinkType.SavedSearch && !string.IsNullOrEmpty(link.Url);
        }

        /// <summary>Favorites are the user's links of the default link type with a search in their url (SaveSearchTermAsFavorite writes them).</summary>
        private static bool IsValidUrlLink(workplace.server.docdeskmodule.ElementLink link)
        {
            return link != null && link.LinkType == default(Nornenia.Archive.API.LinkType) && !string.IsNullOrEmpty(link.Url);
        }

        private static RecentSearchItem ToRecentSearchItem(workplace.server.docdeskmodule.ElementLink link)
        {
            return new RecentSearchItem { LinkId = link.ID, SearchTerm = link.Url, CreatedOn = link.CreatedOn };
        }

        /// <summary>The favorite's session id is its link id, the key of its favorite-search item URI.</summary>
        private static FavoriteSearchItem ToFavoriteSearchItem(workplace.server.docdeskmodule.ElementLink link)
        {
            return new FavoriteSearchItem
            {
                LinkId = link.ID,
                Name = link.Name,
                SearchTerm = link.Url,
                SearchFormSessionId = link.ID.ToString(),
                CreatedOn = link.CreatedOn
            };
        }

        private static DateTime GetCreatedOn(RecentSearchItem item)
        {
            return item.CreatedOn;
        }

        private static string GetFavoriteName(FavoriteSearchItem item)
        {
            return item.Name ?? string.Empty;
        }

        public partial class CategoryResolver
        {
            /// <summary>Name of the index property that holds a form's identity (the contextor prefixes form ids with it).</summary>
            private static readonly string _FormIdentityPropertyName = Nornenia.Unify.Common.Constants.FormIdentityPropertyName;

            public partial class CategoryFieldMap
            {
                private List<FieldDescription> fieldDescriptions = new List<FieldDescription>();

                /// <summary>
                /// A list category is one whose fields hold several values (multiple selection);
                /// the contextor leaves those out of its per-category counts.
                /// </summary>
                public bool IsListCategory
                {
                    get { return FieldDescriptions != null && FieldDescriptions.Count > 0 && FieldDescriptions.All(fd => fd.IsMultipleSelection); }
                }
            }

            public partial class FieldDescription
            {
                /// <summary>Document sites on which a document field is searched (the same three the single-field filter uses).</summary>
                private static readonly HierarchySiteType[] DocumentSites = { HierarchySiteType.NoRevision, HierarchySiteType.News, HierarchySiteType.Current };

                public DocumentField? DocumentField { get => documentField; set => documentField = value; }
                public ElementField? ElementField { get => elementField; set => elementField = value; }
                public HierarchySiteType SiteType { get => siteType; set => siteType = value; }

                /// <summary>True when the form field allows several values.</summary>
                public bool IsMultipleSelection { get; set; }

                /// <summary>Data type of the described field.</summary>
                public TypeEnum Type
                {
                    get
                    {
                        if (FieldType == FieldType.Document && DocumentField.HasValue)
                            return HierarchyDocument.Type(DocumentField.Value);
                        return HierarchyElement.Type(ElementField.GetValueOrDefault());
                    }
                }

                /// <summary>
                /// One filter for this field: a document field is filtered on its own site, an
                /// element field by its (prefixed) index column. Each filter is optional (Should),
                /// so a hit in any field of the category matches.
                /// </summary>
                public List<SearchParameter> CreateFilter(SearchAttribute attribute)
                {
                    List<SearchParameter> ret = new List<SearchParameter>();
                    SearchParameter param = null;
                    if (FieldType == FieldType.Document && DocumentField.HasValue)
                    {
                        param = SearchParameter.CreateFilterDocumentFieldValue(DocumentField.Value, SiteType, attribute);
                    }
                    else if (FieldType == FieldType.Element && ElementField.HasValue)
                    {
                        param = SearchParameter.CreateFilterFieldValue(ARConst.FieldPrefix + HierarchyElement.ColumnName(ElementField.Value), attribute);
                    }
                    if (param != null)
                    {
                        param.Occurance = Nornenia.Unify.Common.Search.SearchOccurance.Should;
                        ret.Add(param);
                    }
                    return ret;
                }

                /// <summary>
                /// Collects the fields of every element format whose common name is the category
                /// (case-insensitive): element fields once (site All), document fields once per
                /// document site.
                /// </summary>
                public static List<FieldDescription> Create(SearchManager searchManager, string category, List<ElementFormat> elementFormats)
                {
                    List<FieldDescription> ret = new List<FieldDescription>();
                    if (string.IsNullOrEmpty(category) || elementFormats == null) return ret;
                    foreach (ElementFormat format in elementFormats)
                    {
                        if (format == null) continue;
                        foreach (ElementFieldViewSettings setting in format.ElementFieldViewSettings ?? new List<ElementFieldViewSettings>())
                        {
                            if (string.Equals(setting.CommonName, category, StringComparison.OrdinalIgnoreCase))
                            {
                                ret.Add(new FieldDescription(format, setting.Field, HierarchySiteType.All) { IsMultipleSelection = setting.IsMultipleSelection, owner = searchManager });
                            }
                        }
                        foreach (DocumentFieldViewSettings setting in format.DocumentFieldViewSettings ?? new List<DocumentFieldViewSettings>())
                        {
                            if (string.Equals(setting.CommonName, category, StringComparison.OrdinalIgnoreCase))
                            {
                                foreach (HierarchySiteType site in DocumentSites)
                                {
                                    ret.Add(new FieldDescription(format, setting.Field, site) { IsMultipleSelection = setting.IsMultipleSelection, owner = searchManager });
                                }
                            }
                        }
                    }
                    return ret;
                }
            }
        }

        public static partial class HitConverter
        {
            public partial class MailFieldDescription
            {
                private MailField fieldKey;
                private Type valueType;
                private string columnName;
            }
        }
    }
}
