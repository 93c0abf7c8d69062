/*
 * Read-only description of one stored document: its EID, mapping name, repository, version and
 * last change time.
 */
using System;
using Nornenia.Archive;

namespace Nornenia.API
{
    public interface IDocumentInfo
    {        
        EID EID { get; }
        String MappingName { get; }
        int RepositoryID { get; }
        int Version { get; }
        DateTime LastModDate { get; }
    }
}
