/*
 * Unit tests for rules in Nornenia.Unify: relative date ranges, the mapping of search enums to the
 * fulltext service's enums, loading settings defaults from prefixed keys, category filters over
 * several document fields, and the schema fallback for an archive unit without an element format.
 * No service is started. The last test gives SchemaRetriever a proxy on which every call throws,
 * so the schema has to be built without calling WCF.
 */
using System;
using System.Collections.Generic;
using Nornenia.Unify.Common;
using Xunit;
using Nornenia.Unify.WCF;
using WcfExtensions = Nornenia.Unify.WCF.Extensions;
using Ft = workplace.searchboxmodule.NorneniaFTSearchService;

namespace UnifySearch.Tests
{
    public class UnifySearchRulesTests
    {
        [Fact]
        public void RelativeDatesResolveToWholeDaysWithMondayWeeks()
        {
            // Wednesday 14 January 2026 at 15:30; the time of day must not carry into any range
            // bound.
            DateTime wednesday = new DateTime(2026, 1, 14, 15, 30, 0);

            WcfExtensions.ResolveRelativeDate(RelativeDate.LastWeek, wednesday, out DateTime from, out DateTime to);
            // Weeks start on Monday: the current week starts on 12 January, so LastWeek runs from
            // 5 January 00:00 to one tick before 12 January.
            Assert.Equal(new DateTime(2026, 1, 5), from);
            Assert.Equal(new DateTime(2026, 1, 12).AddTicks(-1), to);

            WcfExtensions.ResolveRelativeDate(RelativeDate.LastMonth, wednesday, out from, out to);
            // LastMonth is all of December 2025, ending one tick before 1 January.
            Assert.Equal(new DateTime(2025, 12, 1), from);
            Assert.Equal(new DateTime(2026, 1, 1).AddTicks(-1), to);

            WcfExtensions.ResolveRelativeDate(RelativeDate.Past7Days, wednesday, out from, out to);
            // Past7Days includes today: 8 to 14 January inclusive, ending one tick before 15
            // January.
            Assert.Equal(new DateTime(2026, 1, 8), from);
            Assert.Equal(new DateTime(2026, 1, 15).AddTicks(-1), to);

            // An undefined enum value throws instead of yielding some range.
            Assert.Throws<ArgumentOutOfRangeException>(() => WcfExtensions.ResolveRelativeDate((RelativeDate)99, wednesday, out from, out to));
        }

        [Fact]
        public void SearchEnumsMapToTheServiceByMeaningNotNumber()
        {
            Assert.Equal(Ft.SearchOccurance.Must, Nornenia.Unify.Common.Search.SearchOccurance.Must.ToFt());
            Assert.Equal(Ft.SearchOccurance.Should, Nornenia.Unify.Common.Search.SearchOccurance.Should.ToFt());
            Assert.Equal(Ft.SearchOccurance.MustNot, Nornenia.Unify.Common.Search.SearchOccurance.MustNot.ToFt());
            // Filter has no value of its own on the service side and maps to Must.
            Assert.Equal(Ft.SearchOccurance.Must, Nornenia.Unify.Common.Search.SearchOccurance.Filter.ToFt());
            // The range with both low and high values maps to Between, and the start and end
            // markers map to GroupBegin and GroupEnd.
            Assert.Equal(Ft.SearchOperator.Between, SearchOperatorType.RangeSearch_LowValuePresent_HighValuePresent.ToFt());
            Assert.Equal(Ft.SearchOperator.GroupBegin, SearchOperatorType.SearchOpStart.ToFt());
            Assert.Equal(Ft.SearchOperator.GroupEnd, SearchOperatorType.SearchOpEnd.ToFt());
            // NotSet maps to Equal.
            Assert.Equal(Ft.SearchOperator.Equal, SearchOperatorType.NotSet.ToFt());
        }

        [Fact]
        public void SettingsDefaultsTakeOnlyPrefixedKnownNames()
        {
            var entries = new Dictionary<string, string>
            {
                { "SettingsDefaults:ConstFacetMax", "25" },
                { "SettingsDefaults:NoSuchSetting", "x" },
                { "ConstFacetMax", "99" },
            };

            Dictionary<SettingsName, CascadingSetting> defaults = SettingsDefaults.Load(entries);

            // Only the prefixed key with a known SettingsName is kept; the unknown name and the
            // unprefixed key are ignored.
            Assert.Single(defaults);
            Assert.Equal("25", defaults[SettingsName.ConstFacetMax].Settings[0].Value);
            // With no usable entry, Load returns null rather than an empty dictionary.
            Assert.Null(SettingsDefaults.Load(new Dictionary<string, string> { { "Other", "1" } }));
        }

        [Fact]
        public void CategoryOnTwoDocumentFieldsFiltersBoth()
        {
            var map = new SearchManager.CategoryResolver.CategoryFieldMap(null);
            map.FieldDescriptions.Add(new SearchManager.CategoryResolver.FieldDescription(null, DocumentField.Name, HierarchySiteType.Current));
            map.FieldDescriptions.Add(new SearchManager.CategoryResolver.FieldDescription(null, DocumentField.Keyword, HierarchySiteType.Current));
            var attribute = new SearchAttribute("Subject", "offer", SearchAttributeDisplayType.Text, Nornenia.Unify.Common.ValueType.ValueTypeString,
                SearchAttributeType.Value, SearchAttributeOperator.NotSet, null);

            // One attribute mapped to two field descriptions must yield filters on both Name and
            // Keyword.
            List<SearchParameter> filters = map.CreateFilter(attribute, HierarchySiteType.Current);

            Assert.Contains(filters, f => f.DocumentField == DocumentField.Name);
            Assert.Contains(filters, f => f.DocumentField == DocumentField.Keyword);
        }

        [Fact]
        public void ArchiveUnitWithoutFormatGetsTheDefaultSchema()
        {
            // Every call through this proxy throws NotSupportedException, so success shows that
            // the default schema is built without the service.
            var wcf = (Nornenia.WCF.INorneniaWCFinternal)new NoWcf().GetTransparentProxy();
            var retriever = new Messages.SchemaRetriever(wcf, new NoFormats());

            SchemaMap schema = retriever.GetFlatAUSchemaInternal(SchemaDetails.Documents, 3, 1);

            Assert.True(schema.ContainsColumn(SchemaMap.ITEMURI));
        }

        private sealed class NoFormats : IElementFormatManager
        {
            public ElementFormat GetElementFormatForFolderId(int hierarchyId, int folderId, int tenantId) => null;
            public ElementFormat GetElementFormatForAU(int hierarchyId, int tenantId) => null;
        }

        /// <summary>
        /// RealProxy creates a transparent proxy for the interface without any implementing class,
        /// and every member call arrives at Invoke.
        /// </summary>
        private sealed class NoWcf : System.Runtime.Remoting.Proxies.RealProxy
        {
            public NoWcf() : base(typeof(Nornenia.WCF.INorneniaWCFinternal)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg) => throw new NotSupportedException();
        }
    }
}
