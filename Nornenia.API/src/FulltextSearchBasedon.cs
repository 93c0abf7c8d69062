/*
 * Whether fulltext search targets the document (0) or its content (1).
 */
using System;

namespace Nornenia.API
{
    [Serializable()]
    public enum FulltextSearchBasedOn 
    { 
        DOCUMENT = 0,
        CONTENT = 1
    }
}
