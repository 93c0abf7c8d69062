using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nornenia.API;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using ElementFormat = Nornenia.Unify.Common.ElementFormat;
using ElementFormatInfo = Nornenia.Unify.Common.ElementFormatInfo;
using ElementFormatInfoWithCount = Nornenia.Unify.Common.ElementFormatInfoWithCount;
using ElementType = Nornenia.Unify.Common.ElementType;
using HierarchyElement = Nornenia.Unify.Common.HierarchyElement;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// IUnifyWcf operations of element formats and search that had no method. Each
    /// forwards to the ElementFormatManager / SearchManager / DataAccess of this instance, for the
    /// tenant of the current user.
    /// </summary>
    public partial class UnifyWcf
    {
        private int CurrentTenantId => norneniaWcf.CurrentNorneniaUser.TenantId;

        #region element formats

        public List<ElementFormatInfoWithCount> ListElementFormatsForElement(HierarchyElement element, ElementType type, bool listAllElementTypes)
        {
            return elementFormatManager.ListElementFormatsForElement(element, type, listAllElementTypes);
        }

        public ElementFormat GetElementFormat(int ownerFormatId)
        {
            return GetElementFormat(ownerFormatId, true);
        }

        public ElementFormat GetElementFormat(int formatId, bool localize)
        {
            return elementFormatManager.GetElementFormat(formatId, CurrentTenantId, localize);
        }

        public ElementType GetElementTypeForItemUri(int hierarchyId, int elementId)
        {
            using (NorneniaDBConnection con = configuration.DbConnection)
            {
                return dataAccess.GetElementTypeForItemUri(con, null, hierarchyId, elementId);
            }
        }

        /// <summary>
        /// The format in force at the item: its folder's format, or the default format (id 0) for
        /// the predefined client lists and for items without an own format.
        /// </summary>
        public ElementFormat GetElementFormatByItemUri(string itemURI)
        {
            int formatId = elementFormatManager.GetElementFormatIdByItemUri(itemURI, CurrentTenantId, SiteItems);
            return elementFormatManager.GetElementFormat(formatId, CurrentTenantId, true) ?? ElementFormat.GetCompleteDefaultElementFormat();
        }

        /// <summary>The format as its owner (site administrator) defined it: the stored IP_FORMAT_OWNER row.</summary>
        public ElementFormat GetElementFormatOwnerDefined(int formatId)
        {
            return elementFormatManager.GetElementFormat(formatId, CurrentTenantId, true);
        }

        /// <summary>
        /// The user's variant of an owner format. This server stores formats per owner only
        /// (IP_FORMAT_OWNER), so every user sees the owner's format.
        /// </summary>
        public ElementFormat GetElementFormatUserDefined(int ownerFormatId)
        {
            return GetElementFormatOwnerDefined(ownerFormatId);
        }

        public int CreateElementFormat(ElementFormat elementFormat)
        {
            return elementFormatManager.CreateElementFormat(elementFormat);
        }

        public int DeleteElementFormat(int elementFormatId)
        {
            return elementFormatManager.DeleteElementFormat(SiteItems, elementFormatId, norneniaWcf.CurrentNorneniaUser.Id.Value, CurrentTenantId);
        }

        /// <summary>
        /// Changes or (format null) drops the user's own variant of a format. User variants are not
        /// stored by this server (see GetElementFormatUserDefined), so nothing can be changed.
        /// </summary>
        public int ModifyDeleteElementFormatUser(int formatId, ElementFormat format)
        {
            throw new NotSupportedException("User-defined element formats are not stored by this server; only owner formats (IP_FORMAT_OWNER) can be changed.");
        }

        /// <summary>
        /// Saves the owner format under formatId. With clearUserFormats the users' own layouts of
        /// the format are removed too, so everybody sees the new format. Returns the format id, or
        /// -1 when no row was changed.
        /// </summary>
        public int ModifyElementFormatOwner(int formatId, ElementFormat format, bool clearUserFormats)
        {
            format.Id = formatId;
            if (!elementFormatManager.ModifyElementFormat(format, CurrentTenantId))
            {
                return -1;
            }
            if (clearUserFormats)
            {
                using (NorneniaDBConnection con = configuration.DbConnection)
                {
                    using (IDbTransaction trans = con.BeginTransaction())
                    {
                        dataAccess.Layout_DeleteAll(con, trans, format.HierarchyId, format.SiteId, formatId);
                        trans.Commit();
                    }
                }
            }
            return formatId;
        }

        public bool ModifyElementFormat(ElementFormat format)
        {
            return elementFormatManager.ModifyElementFormat(format, CurrentTenantId);
        }

        /// <summary>
        /// Gives the elements of the scope (of the format's element type) the format and queues
        /// their fulltext update when the index is kept in Elasticsearch. Returns the ids of the
        /// elements changed.
        /// </summary>
        public List<int> ApplyElementFormat(HierarchyElement element, ElementFormatScope scope, ElementFormatInfo formatInfo)
        {
            int tenantId = CurrentTenantId;
            int formatId = formatInfo.FormatId;
            ElementType type = formatInfo.ElementType;
            int hierarchyId = new Nornenia.API.ItemURI(element.ItemUri).HierarchyID;
            string itemUri = element.ItemUri.TrimEnd('/');
            bool addToFulltext = wpcommon.ConfigurationFileManager.IndexElasticSearch;

            List<int> ids;
            using (NorneniaDBConnection con = configuration.DbConnection)
            {
                using (IDbTransaction trans = con.BeginTransaction())
                {
                    switch (scope)
                    {
                        case ElementFormatScope.Element:
                            ids = new List<int> { element.Id };
                            int cut = itemUri.LastIndexOf('/');
                            dataAccess.SetElementFormatForElementsExact(addToFulltext, con, trans, tenantId, formatId, hierarchyId,
                                cut > 0 ? itemUri.Substring(0, cut + 1) : itemUri + "/", ids.ToArray(), new List<string> { element.Id.ToString() });
                            break;
                        case ElementFormatScope.Children:
                            ids = dataAccess.GetChildElementIdsForEfUpdate(con, trans, element.Id, hierarchyId, type, formatId);
                            dataAccess.SetElementFormatForElementsExact(addToFulltext, con, trans, tenantId, formatId, hierarchyId,
                                itemUri + "/", ids.ToArray(), ids.Select(id => id.ToString()).ToList());
                            break;
                        case ElementFormatScope.Subtree:
                            dataAccess.GetChildElementIdsRecursiveForEfUpdate(con, trans, element.Id, hierarchyId, type, formatId, out ids, out List<string> partUris);
                            dataAccess.SetElementFormatForElementsExact(addToFulltext, con, trans, tenantId, formatId, hierarchyId, itemUri, ids.ToArray());
                            break;
                        case ElementFormatScope.Site:
                            ids = dataAccess.GetChildElementIdsRootForEfUpdate(con, trans, element.SiteId, hierarchyId, type, formatId);
                            dataAccess.SetElementFormatForElementsExact(addToFulltext, con, trans, tenantId, formatId, hierarchyId, itemUri, ids.ToArray());
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(scope), scope, "Unknown element format scope.");
                    }
                    elementFormatManager.TouchElementFormat(con, trans, formatId);
                    trans.Commit();
                }
            }
            return ids;
        }

        public List<ElementFormat> GetElementFormats(int[] formatIds)
        {
            return elementFormatManager.GetElementFormats(formatIds, CurrentTenantId);
        }

        /// <summary>The default mail field settings with the captions in the current user's language.</summary>
        public List<MailFieldViewSettings> GetMailFieldViewSettings()
        {
            return elementFormatManager.GetLocalizedMailFieldSettings();
        }

        public List<FormField> GetFormFields()
        {
            return elementFormatManager.BuildFormFields(CurrentTenantId);
        }

        #endregion

        #region search

        public SearchResult DoFulltextSearch_2(List<SearchParameter> searchParams, int page, int pageSize, SearchURI searchUri)
        {
            return searchManager.DoFulltextSearch(searchUri, searchParams, page, pageSize);
        }

        public List<SearchSuggestion> DoFulltextDidYouMeanSearch(string searchTerm)
        {
            return searchManager.DoFulltextDidYouMeanSearch(searchTerm);
        }

        public List<SearchSuggestion> DoFulltextSearchAsYouType(SearchURI searchURI, List<SearchParameter> searchParams)
        {
            return searchManager.DoFulltextSearchAsYouType(searchURI, searchParams);
        }

        public List<SearchSuggestion> OntologySearch(SearchURI searchURI, List<SearchParameter> searchParams)
        {
            return searchManager.OntologySearch(searchURI, searchParams);
        }

        public List<SearchContextorResult> ContextorSearch(string term, List<SearchParameter> searchParams, List<ContextorPropertyDescriptor> propertyNames, int pageSize, HierarchySiteType? siteType, int maxResults)
        {
            return searchManager.ContextorSearch(term, searchParams, propertyNames, pageSize, siteType, maxResults);
        }

        public SearchResult HashSearch(string unqiueHash, string versionIndependentHash, bool excludeUniqueHash, int page, int pageSize, HierarchySiteType siteType)
        {
            return searchManager.SearchByHash(unqiueHash, versionIndependentHash, excludeUniqueHash, page, pageSize, siteType);
        }

        public List<ContextorResult> GetCategoryContextors(SearchURI searchURI)
        {
            return searchManager.GetCategoryContextors(searchURI);
        }

        public ContextorResult GetCategoryContextor(SearchURI searchURI, string fieldName, Nornenia.Unify.Common.ValueType? valueType)
        {
            return searchManager.GetCategoryContextor(searchURI, fieldName, valueType);
        }

        public List<int> GetElementFormatFilter(SearchURI searchUri)
        {
            return searchManager.GetElementFormatFilter(searchUri);
        }

        public List<RecentSearchItem> GetRecentSearchTerms(int count)
        {
            return searchManager.GetRecentSearchTerms(count);
        }

        public List<FavoriteSearchItem> GetFavoriteSearchTerms(int? count = null)
        {
            return searchManager.GetFavoriteSearchTerms(count);
        }

        public void SaveSearchTermAsRecent(string term)
        {
            searchManager.SaveSearchTermAsRecent(term);
        }

        public void SaveSearchTermAsFavorite(string term, string name)
        {
            searchManager.SaveSearchTermAsFavorite(term, name);
        }

        public void RemoveSearchTermFromFavorites(int linkId)
        {
            searchManager.RemoveSearchTermFromFavorites(linkId);
        }

        /// <summary>The search form of the current tenant, or null when there is none (or its XML is broken).</summary>
        public SearchForm GetSearchForm(int searchFormId)
        {
            using (NorneniaDBConnection con = configuration.DbConnection)
            {
                return dataAccess.GetSearchFormInfo(con, null, CurrentTenantId, searchFormId)?.Form;
            }
        }

        /// <summary>The client settings of the user, read the same way Bundle_InitProvider (GetUserData) reads them.</summary>
        public ClientSettings GetClientSettings(NorneniaUser norneniaUser)
        {
            return Messages.ServerContext.GetClientSettings(norneniaUser);
        }

        #endregion
    }
}
