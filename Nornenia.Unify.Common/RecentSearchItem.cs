using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A recent search of the user (IUnifyWcf.GetRecentSearchTerms): a saved-search link of the user.</summary>
    [DataContract]
    public partial class RecentSearchItem
    {
        /// <summary>Id of the user link that holds the search.</summary>
        [DataMember] public int LinkId { get; set; }
        /// <summary>The search as the client saved it (its term or serialized query).</summary>
        [DataMember] public string SearchTerm { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }

        public override string ToString()
        {
            return $"LinkId={LinkId}, SearchTerm={SearchTerm}, CreatedOn={CreatedOn:s}";
        }
    }

    /// <summary>A favorite search of the user (IUnifyWcf.GetFavoriteSearchTerms): a named user link.</summary>
    [DataContract]
    public partial class FavoriteSearchItem
    {
        /// <summary>Id of the user link that holds the search (RemoveSearchTermFromFavorites takes it).</summary>
        [DataMember] public int LinkId { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>The search as the client saved it (its term or serialized query).</summary>
        [DataMember] public string SearchTerm { get; set; }
        /// <summary>The session id of the search form the favorite was saved from (UnifyWCF.36 matches favorites to a form by it).</summary>
        [DataMember] public string SearchFormSessionId { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }

        public override string ToString()
        {
            return $"LinkId={LinkId}, Name={Name}, SearchTerm={SearchTerm}, SearchFormSessionId={SearchFormSessionId}";
        }
    }
}
