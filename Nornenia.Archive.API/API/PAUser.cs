using System;

namespace Nornenia.Archive.API
{
    /// <summary>
    /// A user of the archive server, as found by name or built from a Nornenia user.
    /// </summary>
    [Serializable]
    public partial class PAUser
    {
        public PAUser()
        {
        }

        public PAUser(int id, string name, int tenantId)
        {
            Id = id;
            Name = name;
            TenantId = tenantId;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public int TenantId { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Id);
        }
    }
}
