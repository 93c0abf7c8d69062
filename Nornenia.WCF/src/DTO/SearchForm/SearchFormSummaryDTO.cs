/*
 * Serializable summary of a search form holding only its id, name and description, built empty or
 * copied from a search form info object.
 */
using System.Runtime.Serialization;
using SearchBoxCommon;

namespace Nornenia.WCF.DTO.SearchForm
{
    [DataContract]
    public class SearchFormSummaryDTO : BaseDTO
    {
        private string _description;
        private int _id;
        private string _name;

        public SearchFormSummaryDTO() {}

        /// <summary>
        /// Copies just these three values and nothing of the extended properties; a null argument
        /// throws NullReferenceException on the first read.
        /// </summary>
        public SearchFormSummaryDTO(SearchFormInfo sf)
        {
            Id = sf.Id;
            Name = sf.Name;
            Description = sf.Description;
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
