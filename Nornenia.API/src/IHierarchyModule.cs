/*
 * Hierarchy operations: adding documents under a URI, and creating, updating and deleting master
 * items that are described as name/value field lists.
 */
using System;
using System.Collections.Generic;
using Nornenia.DB;

namespace Nornenia.API
{
    public interface IHierarchyModule
    {
        void AddDocumentToHierarchy(INornenia4User User, List<IDocumentInfo> Docs, string uri);
        List<NameValue> CreateMasterItem(INornenia4User user, int repositoryId, List<NameValue> masterItemFields);

        /// <summary>
        /// The true flag makes any call to this overload a compile error, so callers must use the
        /// itemUri overload below, which returns a string instead of a bool.
        /// </summary>
        [Obsolete("This overload is not supported anymore! Please use the overload with the itemUri.", true)]
        bool UpdateMasterItem(INornenia4User user, int repositoryId, List<NameValue> masterItemFields, List<NameValue> primaryKey);

        string UpdateMasterItem(INornenia4User user, string itemUri, List<NameValue> masterItemFields);

        /// <summary>
        /// Takes the concrete NorneniaUser type, unlike the other members, which take INornenia4User.
        /// </summary>
        bool DeleteMasterItem(NorneniaUser user, int repositoryId, List<NameValue> primaryKey);
    }
}
