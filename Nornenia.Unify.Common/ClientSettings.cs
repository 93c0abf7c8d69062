using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Settings of the user's client (IUnifyWcf.GetClientSettings, InitProviderResult.ClientSettings):
    /// the language the client shows (two-letter code, e.g. "de"; empty when not chosen).
    /// </summary>
    [DataContract]
    public partial class ClientSettings
    {
        [DataMember] public string Language { get; set; }

        public override string ToString()
        {
            return $"Language={Language}";
        }
    }
}
