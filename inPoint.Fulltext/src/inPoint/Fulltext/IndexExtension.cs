/*
 * Extension methods on the NEST descriptors that build an Elasticsearch index for a German/English
 * full-text analyzer. Filter_inPoint_DE_EN registers named token filters, and
 * Analyzer_inPoint_DE_EN builds a custom analyzer that refers to those filters by name, so both
 * should be applied to the same index settings. CreateDynamicTemplates maps fields of
 * IndexerWorker.ItemToIndex by their path prefix, and each prefix picks its field type, storage
 * and indexing. The analyzer name passed in is applied to every text template.
 */
using Nest;

namespace inPoint.Fulltext
{
    static class IndexExtension
    {
        /// <summary>
        /// Registers the six filters under the names the inPoint_DE_EN analyzer lists. When add is
        /// false, the descriptor is returned unchanged, so callers can chain the call
        /// conditionally.
        /// </summary>
        public static AnalysisDescriptor Filter_inPoint_DE_EN(this AnalysisDescriptor ad, bool add)
        {
            if (add)
                return ad.TokenFilters(tf => tf
                    .Stemmer("english_possessive_stemmer", s => s.Language("possessive_english"))
                    .Stop("english_stop", s => s.StopWords("_english_"))
                    .Stop("german_stop", s => s.StopWords("_german_"))
                    .KeywordMarker("multilang_keywords", m => m.Keywords(new[] { "EXAMPLE" }))
                    .Stemmer("english_stemmer", s => s.Language("english"))
                    .Stemmer("german_stemmer", s => s.Language("light_german"))
                );
            else
                return ad;
        }

        /// <summary>
        /// Defines the inPoint_DE_EN analyzer from the standard tokenizer and the filters
        /// registered by Filter_inPoint_DE_EN. When add is false, nothing is added.
        /// </summary>
        public static AnalyzersDescriptor Analyzer_inPoint_DE_EN(this AnalyzersDescriptor ad, bool add)
        {
            if (add)
                return ad.Custom("inPoint_DE_EN", a => a
                    .Tokenizer("standard")
                    .Filters("english_possessive_stemmer",
                            "lowercase",
                            "english_stop",
                            "german_stop",
                            "multilang_keywords",
                            "english_stemmer",
                            "german_stemmer")
                );
            else
                return ad;
        }

        /// <summary>
        /// Adds dynamic templates so that new fields are typed by their path prefix. The
        /// strings/datesOrg/decimals/geo families store values for retrieval, while the matching
        /// all* families are indexed for search but not stored. The template names are only labels;
        /// the path pattern decides which fields match.
        /// </summary>
        public static PutMappingDescriptor<IndexerWorker.ItemToIndex> CreateDynamicTemplates(this PutMappingDescriptor<IndexerWorker.ItemToIndex> mappingDescriptor, string analyzer)
        {
            return mappingDescriptor
                .DynamicTemplates(dts => dts
                    .DynamicTemplate("template_strings", dtd => dtd
                        .PathMatch("strings.*")
                        .Mapping(ms => ms.Text(t => t
                            .Store(true)
                            .Index(true)
                            .Analyzer(analyzer)
                            .Fields(ff => ff.Keyword(k => k
                                        .Name("keyword")
                                        .IgnoreAbove(256))
                                .Keyword(k => k
                                    .Name("keywordLower")
                                    .IgnoreAbove(256)
                                    .Normalizer("normalizer_lowercase")))
                            .CopyTo(c => c.Field("ipAll")))
                        )
                    )
                    .DynamicTemplate("template_datesOrg", dtd => dtd
                         .PathMatch("datesOrg.*")
                         .Mapping(ms => ms.Date(d => d.Store(true).Index(false)))
                    )
                    .DynamicTemplate("template_datesSearch", dtd => dtd
                        .PathMatch("datesSearch.*")
                        .Mapping(ms => ms.Date(d => d.Store(false).Index(true)))
                    )
                    .DynamicTemplate("template_Decimals", dtd => dtd
                        .PathMatch("decimals.*")
                        .Mapping(ms => ms.Number(n => n
                            .Store(true)
                            .Index(true)
                            .Type(NumberType.Double)
                            .CopyTo(c => c.Field("ipAll"))))
                    )
                    .DynamicTemplate("template_allStrings", dtd => dtd
                        .PathMatch("allStrings.*")
                        .Mapping(ms => ms.Text(t => t
                            .Store(false)
                            .Index(true)
                            .Analyzer(analyzer)
                            .Fields(ff => ff.Keyword(k => k
                                        .Name("keyword")
                                        .IgnoreAbove(256))
                                .Keyword(k => k
                                    .Name("keywordLower")
                                    .IgnoreAbove(256)
                                    .Normalizer("normalizer_lowercase")))
                            .CopyTo(c => c.Field("ipAll")))
                        )
                    )
                    .DynamicTemplate("template_allDatesSearch", dtd => dtd
                        .PathMatch("allDatesSearch.*")
                        .Mapping(ms => ms.Date(d => d.Store(false).Index(true)))
                    )
                    .DynamicTemplate("template_allDecimals", dtd => dtd
                        .PathMatch("allDecimals.*")
                        .Mapping(ms => ms.Number(n => n
                            .Store(false)
                            .Index(true)
                            .Type(NumberType.Double)
                            .CopyTo(c => c.Field("ipAll"))))
                    )
                    .DynamicTemplate("template_allGeoPoint", dtd => dtd
                        .PathMatch("allGeoPoint.*")
                        .Mapping(ms => ms.GeoPoint(n => n
                            .Store(false)))
                    )
                    .DynamicTemplate("template_geoPoint", dtd => dtd
                        .PathMatch("geoPoint.*")
                        .Mapping(ms => ms.GeoPoint(n => n
                            .Store(false)))
                    )
                    .DynamicTemplate("template_allGeoArea", dtd => dtd
                        .PathMatch("allGeoArea.*")
                        .Mapping(ms => ms.GeoShape(n => n
                            .Store(false)
                            .Orientation(GeoOrientation.ClockWise)))
                    )
                    .DynamicTemplate("template_geoArea", dtd => dtd
                        .PathMatch("geoArea.*")
                        .Mapping(ms => ms.GeoShape(n => n
                            .Store(false)
                            .Orientation(GeoOrientation.ClockWise)))
                    )
                    .DynamicTemplate("template_allGeoRaster", dtd => dtd
                        .PathMatch("allGeoRaster.*")
                        .Mapping(ms => ms.Keyword(t => t
                            .Name(e => e.AllGeoRaster)
                            .Store(false)
                            .Index(true)
                            .Fields(ff => ff)))
                    ) 
                    .DynamicTemplate("template_geoRaster", dtd => dtd
                        .PathMatch("geoRaster.*")
                        .Mapping(ms => ms.Keyword(t => t
                            .Name(e => e.GeoRaster)
                            .Store(true)
                            .Index(true)
                            .Fields(ff => ff)))
                    )                   
                );
        }
    }
}
