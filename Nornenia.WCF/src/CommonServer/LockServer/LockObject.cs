using System;
using System.Runtime.Serialization;

namespace CommonServer.LockServer
{
    /// <summary>
    /// A lock a client holds on an archive object while it replaces or checks in its content: the object, the
    /// holder and when it was taken. The content calls get it to store the new content under that lock.
    /// </summary>
    [DataContract]
    public partial class LockObject
    {
        public LockObject()
        {
        }

        public LockObject(string itemUri, int userId, string machine)
        {
            ItemUri = itemUri;
            UserId = userId;
            Machine = machine;
            LockedAt = DateTime.Now;
        }

        [DataMember] public string ItemUri { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public string Machine { get; set; }
        [DataMember] public DateTime LockedAt { get; set; }
        [DataMember] public int LockType { get; set; }

        public override string ToString()
        {
            return ItemUri + " locked by " + UserId + "@" + Machine;
        }
    }
}
