/*
 * Turns one SearchAttribute into a list of SearchParameter clauses for the search query.
 * ResolveSearchAttribute dispatches on the attribute's type. Category and search-form attributes
 * go to the manager's cached category resolver, while file size, result type, date and subject
 * attributes are built here from field templates. Each helper reads attribute.Value according to
 * attribute.ValueType and returns an empty list for a value type it does not handle. The hierarchy
 * site is passed along so that mail clauses are only added for no site or ArchiveMailUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;
using SearchOccurance = Nornenia.Unify.Common.Search.SearchOccurance;
using ValueType = Nornenia.Unify.Common.ValueType;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        public partial class SearchAttributeResolver
        {
            /// <summary>
            /// Each case appends its clauses to one results list. For an Unspecified or unknown
            /// attribute type an error is logged and the list comes back empty.
            /// </summary>
            public List<SearchParameter> ResolveSearchAttribute(SearchAttribute attribute, SearchOccurance occurance, HierarchySiteType hierarchySite = HierarchySiteType.Unspecified)
            {
                var results = new List<SearchParameter>();
                switch (attribute.Type)
                {
                    case SearchAttributeType.Category:
                        // Category clauses come from the cached resolver and are wrapped in one
                        // group that carries the caller's occurance.
                        results.AddRange(SearchParameter.CreateGroup(occurance, searchManager.CachedCategoryResolver.ResolveCategorySearchAttribute(attribute, hierarchySite)));
                        break;
                    case SearchAttributeType.FileSize:
                        results.AddRange(SearchParameter.CreateGroup(occurance, CreateFileSizeFilters(attribute)));
                        break;
                    case SearchAttributeType.ReceivedSentDate:
                        // Document branch: the document's DateReceived plus, for mail sites, the
                        // mail's DateSent. Every one is a Should range, so any one of them in
                        // range satisfies the branch.
                        var rdFirst = CreateDateFilters(attribute, DocumentField.DateReceived, ElementField.Unspecified, hierarchySite);
                        // CreateMailDateFilters adds nothing for other sites or for a FromDate
                        // value, which leaves only DateReceived in this branch.
                        rdFirst.AddRange(CreateMailDateFilters(attribute, MailField.DateSent, hierarchySite));
                        // Element branch: only the element's DateReceived. Passing
                        // DocumentField.Unspecified makes CreateDateFilters skip the document
                        // templates.
                        var rdSecond = CreateDateFilters(attribute, DocumentField.Unspecified, ElementField.DateReceived, hierarchySite);

                        var rdFirstGroup = SearchParameter.CreateGroup(SearchOccurance.Must, rdFirst);
                        var rdSecondGroup = SearchParameter.CreateGroup(SearchOccurance.Must, rdSecond);

                        // Each branch starts with a Must document or element filter, so each set
                        // of dates is tied to items of its own kind.
                        var rdFirst2 = new List<SearchParameter>() { SearchParameter.CreateDocumentFilter(occurance: SearchOccurance.Must) };
                        var rdSecond2 = new List<SearchParameter>() { SearchParameter.CreateElementFilter(occurance: SearchOccurance.Must) };

                        rdFirst2.AddRange(rdFirstGroup);
                        rdSecond2.AddRange(rdSecondGroup);

                        // Both branches become Should groups, so an item matches when either the
                        // document branch or the element branch holds.
                        var rdFirstGroup2 = SearchParameter.CreateGroup(SearchOccurance.Should, rdFirst2);
                        var rdSecondGroup2 = SearchParameter.CreateGroup(SearchOccurance.Should, rdSecond2);

                        // x is the same list as rdFirstGroup2, so AddRange appends the element
                        // branch to it in place. The final shape is Must[Should[DocumentFilter,
                        // Must[dates]], Should[ElementFilter, Must[dates]]].
                        var x = rdFirstGroup2;
                        x.AddRange(rdSecondGroup2);

                        results.AddRange(SearchParameter.CreateGroup(SearchOccurance.Must, x));
                        break;
                    case SearchAttributeType.Subject:
                        // The subject value is matched as it is. A document's Subject, a mail's
                        // Subject and its ConversationSubject (mails only for no site or
                        // ArchiveMailUser, as with the mail dates) are all Should clauses under the
                        // document branch. The element Subject sits under the element branch.
                        var rdSubjectFirst = SearchParameter.CreateDocumentFieldTemplate(DocumentField.Subject, hierarchySite);
                        if (hierarchySite == HierarchySiteType.Unspecified || hierarchySite == HierarchySiteType.ArchiveMailUser)
                        {
                            rdSubjectFirst.Add(SearchParameter.CreateFilterMailFieldValue(MailField.Subject, attribute, hierarchySite));
                            rdSubjectFirst.Add(SearchParameter.CreateFilterMailFieldValue(MailField.ConversationSubject, attribute, hierarchySite));
                        }
                        // The element subject gets its own template list so that it can be grouped
                        // under the element branch below.
                        var rdSubjectSecond = SearchParameter.CreateElementFieldTemplate(ElementField.Subject, hierarchySite);
                        // Every subject template, including the two mail clauses, is given Should
                        // and the raw attribute value. This overwrites whatever values the
                        // templates were created with.
                        foreach (var subject in rdSubjectFirst.Concat(rdSubjectSecond))
                        {
                            subject.Occurance = SearchOccurance.Should;
                            subject.Values = attribute.Value;
                        }

                        var rdSubjectFirstGroup = SearchParameter.CreateGroup(SearchOccurance.Must, rdSubjectFirst);
                        var rdSubjectSecondGroup = SearchParameter.CreateGroup(SearchOccurance.Must, rdSubjectSecond);

                        // This is the same two-branch shape as the date case: a Must kind filter
                        // plus its subject group in each branch, each branch Should, and the pair
                        // wrapped in Must.
                        var rdSubjectFirst2 = new List<SearchParameter>() { SearchParameter.CreateDocumentFilter(occurance: SearchOccurance.Must) };
                        var rdSubjectSecond2 = new List<SearchParameter>() { SearchParameter.CreateElementFilter(occurance: SearchOccurance.Must) };

                        rdSubjectFirst2.AddRange(rdSubjectFirstGroup);
                        rdSubjectSecond2.AddRange(rdSubjectSecondGroup);

                        var rdSubjectFirstGroup2 = SearchParameter.CreateGroup(SearchOccurance.Should, rdSubjectFirst2);
                        var rdSubjectSecondGroup2 = SearchParameter.CreateGroup(SearchOccurance.Should, rdSubjectSecond2);

                        // z aliases rdSubjectFirstGroup2, so the element branch is appended to
                        // that list in place.
                        var z = rdSubjectFirstGroup2;
                        z.AddRange(rdSubjectSecondGroup2);

                        results.AddRange(SearchParameter.CreateGroup(SearchOccurance.Must, z));
                        break;
                    case SearchAttributeType.Result:
                        // The result type yields at most one kind filter, which is grouped with
                        // the caller's occurance.
                        results.AddRange(SearchParameter.CreateGroup(occurance, CreateResultTypeFilters(attribute)));
                        break;
                    case SearchAttributeType.SearchForm:
                        results.AddRange(SearchParameter.CreateGroup(occurance, searchManager.CachedCategoryResolver.ResolveSearchFormAttribute(attribute, hierarchySite)));
                        break;
                    case SearchAttributeType.Unspecified:
                        // The message is built lazily through the delegate. No clause is added in
                        // this case.
                        Extensions.Error(log, () => String.Format(Strings.UnspecifiedSearchAttributeType, nameof(SearchAttribute), attribute.DisplayForm));
                        break;
                    default:
                        Extensions.Error(log, () => String.Format(Strings.SearchAttributeTypeNotImplemented, nameof(SearchAttribute), attribute.DisplayForm));
                        break;
                }
                return results;
            }

            /// <summary>
            /// Maps a Radio ResultType to a Should filter on the item kind: Records selects
            /// documents and Messages selects elements. Any other value type or ResultType value
            /// returns an empty list.
            /// </summary>
            private List<SearchParameter> CreateResultTypeFilters(SearchAttribute attribute)
            {
                var results = new List<SearchParameter>();

                if (attribute.ValueType == ValueType.Radio)
                {
                    switch ((ResultType)attribute.Value)
                    {
                        case ResultType.Records:
                            results.Add(SearchParameter.CreateDocumentFilter(occurance: SearchOccurance.Should));
                            break;
                        case ResultType.Messages:
                            results.Add(SearchParameter.CreateElementFilter(occurance: SearchOccurance.Should));
                            break;
                    }
                }

                return results;
            }

            /// <summary>
            /// Builds Should range clauses on document Size and mail Size for one FileSize bucket,
            /// so a match on either size satisfies the group. A value type other than FileSize
            /// returns an empty list.
            /// </summary>
            private List<SearchParameter> CreateFileSizeFilters(SearchAttribute attribute)
            {
                var results = new List<SearchParameter>();

                if (attribute.ValueType == ValueType.FileSize)
                {
                    var fileSize = (FileSize)attribute.Value;

                    // -1 marks a bound that the switch did not set. If max is still -1, the
                    // open-ended branch below is used.
                    var min = -1;
                    var max = -1;

                    // Binary units: kilo is 1024 and mega is 1,048,576. For example, Small_10_100k
                    // gives 10,240 to 102,400, and Huge_16Mb_128Mb gives 16,777,216 to
                    // 134,217,728, which still fits an int.
                    var kilo = 1024;
                    var mega = kilo * kilo;

                    switch (fileSize)
                    {
                        case FileSize.Empty:
                            // Empty is the closed range 0 to 0, so only zero-length sizes match.
                            min = 0;
                            max = 0;
                            break;
                        case FileSize.Tiny_less_10k:
                            min = 0;
                            max = kilo * 10;
                            break;
                        case FileSize.Small_10_100k:
                            min = kilo * 10;
                            max = kilo * 100;
                            break;
                        case FileSize.Medium_100k_1Mb:
                            min = kilo * 100;
                            max = mega * 1;
                            break;
                        case FileSize.Large_1Mb_16Mb:
                            min = mega * 1;
                            max = mega * 16;
                            break;
                        case FileSize.Huge_16Mb_128Mb:
                            min = mega * 16;
                            max = mega * 128;
                            break;
                        case FileSize.Gigantic_greater_128k:
                            // Only the lower bound is set, so max stays -1 and the range runs from
                            // 134,217,728 to long.MaxValue.
                            min = mega * 128;
                            break;
                    }

                    // The document template is built for HierarchySiteType.Unspecified, because
                    // this helper takes no site parameter.
                    var values = SearchParameter.CreateDocumentFieldTemplate(DocumentField.Size, HierarchySiteType.Unspecified);
                    values.AddRange(SearchParameter.CreateMailFieldTemplate(MailField.Size));

                    foreach (var value in values)
                    {
                        // Bounded buckets store an int pair. The open-ended one needs a long upper
                        // bound, so it stores a long pair. A FileSize value that the switch does
                        // not list leaves both bounds at -1 and also lands in the else branch,
                        // giving -1 to long.MaxValue.
                        if (max != -1)
                        {
                            value.Occurance = SearchOccurance.Should;
                            value.SearchOp = SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent;
                            value.Values = new List<int> { min, max };
                        }
                        else
                        {
                            value.Occurance = SearchOccurance.Should;
                            value.SearchOp = SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent;
                            value.Values = new List<long> { min, long.MaxValue };
                        }
                    }
                    results.AddRange(values);
                }

                return results;
            }

            /// <summary>
            /// Builds Should date range clauses on the given document and element fields. Passing
            /// Unspecified for either field skips its templates. RelativeDate and FromDate values
            /// are handled, and any other value type returns an empty list.
            /// </summary>
            private List<SearchParameter> CreateDateFilters(SearchAttribute attribute, DocumentField docField, ElementField elField, HierarchySiteType hierarchySite = HierarchySiteType.Unspecified)
            {
                var results = new List<SearchParameter>();

                if (attribute.ValueType == ValueType.RelativeDate)
                {
                    var relativeDate = (RelativeDate)attribute.Value;
                    var dateFrom = DateTime.MinValue;
                    var dateTo = DateTime.MinValue;
                    // ResolveRelativeDate supplies both bounds through its out parameters. The
                    // MinValue starting values are overwritten.
                    Extensions.ResolveRelativeDate(relativeDate, out dateFrom, out dateTo);

                    var dates = new List<SearchParameter>();

                    if (docField != DocumentField.Unspecified)
                    {
                        dates.AddRange(SearchParameter.CreateDocumentFieldTemplate(docField, hierarchySite));
                    }

                    if (elField != ElementField.Unspecified)
                    {
                        dates.AddRange(SearchParameter.CreateElementFieldTemplate(elField, hierarchySite));
                    }

                    foreach (var date in dates)
                    {
                        date.Occurance = SearchOccurance.Should;
                        date.SearchOp = SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent;
                        date.Values = new List<DateTime> { dateFrom, dateTo };
                    }

                    results.AddRange(dates);
                }
                else if (attribute.ValueType == ValueType.FromDate)
                {
                    // A FromDate is open-ended: the range runs from the given date to
                    // DateTime.MaxValue.
                    var fromDate = (DateTime)attribute.Value;
                    var dates = new List<SearchParameter>();

                    if (docField != DocumentField.Unspecified)
                    {
                        dates.AddRange(SearchParameter.CreateDocumentFieldTemplate(docField, hierarchySite));
                    }

                    if (elField != ElementField.Unspecified)
                    {
                        dates.AddRange(SearchParameter.CreateElementFieldTemplate(elField, hierarchySite));
                    }
                    foreach (var date in dates)
                    {
                        // A FromDate becomes a range unless the operator is Missing. In that case
                        // the templates are returned with whatever values they were created with.
                        if (attribute.Operator != SearchAttributeOperator.Missing)
                        {
                            date.Occurance = SearchOccurance.Should;
                            date.SearchOp = SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent;
                            date.Values = new List<DateTime> { fromDate, DateTime.MaxValue };
                        }
                    }

                    results.AddRange(dates);
                }
                return results;
            }

            /// <summary>
            /// Adds a single Should range clause on a mail field. This happens only for no site or
            /// ArchiveMailUser and only for a RelativeDate value; otherwise the list is empty.
            /// </summary>
            private List<SearchParameter> CreateMailDateFilters(SearchAttribute attribute, MailField mailField, HierarchySiteType hierarchySite = HierarchySiteType.Unspecified)
            {
                var results = new List<SearchParameter>();

                if (hierarchySite == HierarchySiteType.Unspecified ||
                    hierarchySite == HierarchySiteType.ArchiveMailUser)

                {
                    if (attribute.ValueType == ValueType.RelativeDate)
                    {
                        var relativeDate = (RelativeDate)attribute.Value;
                        var dateFrom = DateTime.MinValue;
                        var dateTo = DateTime.MinValue;
                        Extensions.ResolveRelativeDate(relativeDate, out dateFrom, out dateTo);

                        var dates = new List<SearchParameter>();
                        // The parameter is built directly rather than from a template, with only
                        // the mail field and the site set on it.
                        dates.Add(
                            new SearchParameter()
                            {
                                MailField = mailField,
                                SiteType = hierarchySite
                            });

                        // The range is set exactly as in CreateDateFilters: Should and the
                        // resolved [from, to] pair.
                        foreach (var date in dates)
                        {
                            date.Occurance = SearchOccurance.Should;
                            date.SearchOp = SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent;
                            date.Values = new List<DateTime> { dateFrom, dateTo };
                        }

                        results.AddRange(dates);
                    }
                }
                return results;
            }
        }
    }
}
