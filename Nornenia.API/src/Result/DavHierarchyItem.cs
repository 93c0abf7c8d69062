/*
 * A serializable pair of a hierarchy item's WebDAV name and its URI; the debugger shows both
 * fields.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Nornenia.API.Result
{
    [DataContract]
	[DebuggerDisplay(@"WebDavName={WebDavName} Uri={Uri}")]
    public struct DavHierarchyItem
    {
        [DataMember]
        public string WebDavName;

        [DataMember]
        public string Uri;
    }
}
