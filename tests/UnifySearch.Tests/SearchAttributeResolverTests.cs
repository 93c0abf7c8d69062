/*
 * Checks that resolving a text Subject attribute with Must occurrence gives filters on both the
 * document and the element subject field, each carrying the attribute's value.
 */
using System.Collections.Generic;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Xunit;
using SearchOccurance = Nornenia.Unify.Common.Search.SearchOccurance;

namespace UnifySearch.Tests
{
    public class SearchAttributeResolverTests
    {
        [Fact]
        public void SubjectTextFiltersDocumentAndElementSubjects()
        {
            var attribute = new SearchAttribute("Subject", "offer", SearchAttributeDisplayType.Text, Nornenia.Unify.Common.ValueType.ValueTypeString,
                SearchAttributeType.Subject, SearchAttributeOperator.NotSet, null);

            // The resolver is built with null; resolving this Subject attribute does not need it.
            List<SearchParameter> filters = new SearchManager.SearchAttributeResolver(null).ResolveSearchAttribute(attribute, SearchOccurance.Must, HierarchySiteType.Current);

            Assert.Contains(filters, f => f.DocumentField == DocumentField.Subject && "offer".Equals(f.Values));
            Assert.Contains(filters, f => f.ElementField == ElementField.Subject && "offer".Equals(f.Values));
        }
    }
}
