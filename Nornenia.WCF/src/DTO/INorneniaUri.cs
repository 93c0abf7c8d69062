/*
 * Contract for DTOs carrying a URI as text for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO {
    public interface INorneniaUri {
        [DataMember]
        string NorneniaUriText { get; set; }
    }
}
