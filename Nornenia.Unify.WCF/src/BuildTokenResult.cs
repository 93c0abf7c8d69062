using System.Runtime.Serialization;

namespace Nornenia.Unify.WCF
{
    /// <summary>Result of IUnifyWcf.BuildToken: the encrypted calendar-feed token.</summary>
    [DataContract]
    public partial class BuildTokenResult
    {
        /// <summary>The encrypted CalendarToken.</summary>
        [DataMember] public string Token { get; set; }
    }
}
