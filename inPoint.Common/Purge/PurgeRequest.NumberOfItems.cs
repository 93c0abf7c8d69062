using System.Runtime.Serialization;

namespace inPoint.Common.Purge
{
    public partial class PurgeRequest
    {
        /// <summary>The number of items of the request (filled when the caller asks for it; else 0).</summary>
        [DataMember] public int NumberOfItems { get; set; }
    }
}
