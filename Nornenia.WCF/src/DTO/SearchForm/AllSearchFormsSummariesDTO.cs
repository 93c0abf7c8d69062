/*
 * Groups search-form summaries into four serialized lists, private forms, public forms, saved
 * queries and recent queries, and inherits the extended-properties dictionary from the base
 * contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.WCF.DTO.SearchForm
{
    [DataContract]
    public class AllSearchFormsSummariesDTO : BaseDTO
    {
        private List<SearchFormSummaryDTO> _privateForms;
        private List<SearchFormSummaryDTO> _publicForms;
        private List<SearchFormSummaryDTO> _savedQueries;
        private List<SearchFormSummaryDTO> _recentQueries;

        /// <summary>
        /// Each list starts empty rather than null, so callers can add items right after
        /// construction; DataContractSerializer does not run constructors, so a list missing from
        /// an incoming message can still arrive null.
        /// </summary>
        public AllSearchFormsSummariesDTO()
        {
            PrivateForms = new List<SearchFormSummaryDTO>();
            PublicForms = new List<SearchFormSummaryDTO>();
            SavedQueries = new List<SearchFormSummaryDTO>();
            RecentQueries = new List<SearchFormSummaryDTO>();
        }

        [DataMember]
        public List<SearchFormSummaryDTO> PrivateForms
        {
            get { return _privateForms; }
            set { _privateForms = value; }
        }

        [DataMember]
        public List<SearchFormSummaryDTO> PublicForms
        {
            get { return _publicForms; }
            set { _publicForms = value; }
        }

        [DataMember]
        public List<SearchFormSummaryDTO> SavedQueries
        {
            get { return _savedQueries; }
            set { _savedQueries = value; }
        }

        [DataMember]
        public List<SearchFormSummaryDTO> RecentQueries
        {
            get { return _recentQueries; }
            set { _recentQueries = value; }
        }
    }
}
