/*
 * Turns a set of search attributes into one flat list of search parameters, handling each distinct
 * attribute type in the order it first appears. Within a type, non-Query attributes sharing a name
 * become one Must group of Should parameters, and a lone name is resolved as Must. Query
 * attributes are then each resolved as Must. The CategoryFieldMapType enum is also declared here
 * for CategoryResolver.
 */
using Nornenia.Unify.Common;
using SearchOccurance = Nornenia.Unify.Common.Search.SearchOccurance;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        public partial class CategoryResolver
        {
            /// <summary>
            /// NotSet is 0, so an unassigned field of this type reads as NotSet.
            /// </summary>
            public enum CategoryFieldMapType
            {
                NotSet = 0,
                ServerSetting = 1,
                FormField = 2
            }
        }

        public partial class SearchAttributeResolver
        {
            private SearchManager searchManager;

            //constructor
            public SearchAttributeResolver(Nornenia.Unify.WCF.SearchManager searchManager)
            {
                this.searchManager = searchManager;
            }

            /// <summary>
            /// The attributes sequence is enumerated again for every distinct type, so a lazy
            /// sequence is re-run each pass.
            /// </summary>
            public List<SearchParameter> ResolveSearchAttributes(IEnumerable<SearchAttribute> attributes, HierarchySiteType hierarchySite = default(HierarchySiteType))
            {

                List<SearchParameter> parameters = new List<SearchParameter>();

                foreach (SearchAttributeType searchAttribute in attributes.Select(s => s.AttributeType).Distinct())
                {
                    List<SearchAttribute> attList = attributes.Where(a => a.AttributeType == searchAttribute).ToList();//only the current attribute

                    //groups ( grouped by attName )
                    foreach (IGrouping<string, SearchAttribute> group in attList.Where(n => n.AttributeType != SearchAttributeType.Query).GroupBy(n => n.Name))
                    {
                        //multisearch
                        if (group.Count() > 1)
                        {
                            // For example, two attributes both named "Color" give two Should
                            // parameters wrapped in one Must group, so either value can satisfy
                            // it.
                            List<SearchParameter> param = new List<SearchParameter>();

                            foreach (SearchAttribute att in group)
                                param.AddRange(ResolveSearchAttribute(att, SearchOccurance.Should, hierarchySite));

                            parameters.AddRange(SearchParameter.CreateGroup(SearchOccurance.Must, param));
                        }
                        else if (group.Count() == 1)
                        {
                            SearchAttribute att = group.First();
                            parameters.AddRange(ResolveSearchAttribute(att, SearchOccurance.Must, hierarchySite));
                        }
                    }//end group

                    //all queries
                    foreach (SearchAttribute att in attList.Where(n => n.AttributeType == SearchAttributeType.Query))
                    {
                        // Query attributes skip name grouping, so even ones with repeated names
                        // each add their own Must parameters.
                        parameters.AddRange(ResolveSearchAttribute(att, SearchOccurance.Must, hierarchySite));
                    }

                }

                // Empty input yields an empty list.
                return parameters;
            }
        }//class SearchAttributeResolver


    }
}
