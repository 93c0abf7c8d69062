/*
 * A node in the item hierarchy: its URI and parent links, repository, id, caption and properties,
 * plus its child items and attached documents.
 */
using System;
using System.Collections.Generic;
using Nornenia.Archive;

namespace Nornenia.API
{
    public interface IItem
    {
        ItemURI Uri { get; set; }
        ItemURI ParentUri { get; set; }
        IItem Parent { get; set; }

        int RepositoryId { get; }

        object Id { get; }
        string Caption {  get; }
        
        ItemProperties Properties { get; }

        IList<IItem> Kids { get; }
        IList<IDocument> Documents { get; }
    }
}
