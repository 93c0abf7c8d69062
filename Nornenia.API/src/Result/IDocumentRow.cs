/*
 * A result row for a document: ids, name, index flag, content count, check-out state and who holds
 * it, creator and last-change data, and its level, hierarchy, repository and version.
 */
using System;
using Nornenia.Archive;

namespace Nornenia.API.Result
{
    public interface IDocumentRow : IRowDescription
    {        
        string DocId { get; }
        string Eid { get; }
        string DocumentName { get; }
        /// <summary>
        /// Nullable, so besides true and false it can also hold null.
        /// </summary>
        bool? Indexed { get; }
        
        int ContentCount { get; }        
        CheckOutStatus CheckOutStatus { get; }

        string CreatorName { get; }
        int CreatorId { get; }
        string CheckoutName { get; }
        string CheckoutMachine { get; }
        string LastModifiedBy { get; }
        DateTime LastModifiedDate { get; }
        DateTime CreatedDate { get; }

        int LevelId { get; }
        int HierarchyId { get; }
        int RepositoryId { get; }
        int Version { get; }
    }
}
