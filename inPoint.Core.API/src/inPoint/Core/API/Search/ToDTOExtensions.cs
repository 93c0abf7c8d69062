using Microsoft.AspNetCore.Mvc;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;

namespace inPoint.Core.API.Search
{
    /// <summary>
    /// ItemsContainer type extension method helper class
    /// used to convert different types to different DTO format types
    /// </summary>
    public static class ToDTOExtensions
    {
        /// <summary>
        /// SearchResult type to GeoJSON feature collection conversion method
        /// </summary>
        /// <param name="searchResult">Search result as a SearchResult type</param>
        /// <param name="url">Url helper type item to help generate URL</param>
        /// <param name="includeLinks">Should the output include HATEOAS links</param>
        /// <param name="hateoasBuilder">HATEOAS link building helper</param>
        /// <returns>Search result as a GeoJSON feature collection in an IDictionary type item</returns>
        public static IDictionary<string, object> ToGeoJsonDTO(
            this SearchResult searchResult,
            IUrlHelper url,
            bool includeLinks,
            IHateoasBuilder hateoasBuilder)
        {
            var features = new List<Dictionary<string, object>>();
            foreach (var item in searchResult.Items)
            {
                // The geometry slot holds the item's ordinary DTO rather than a geometry, and the
                // coordinates go under bbox.
                var featureItem = new Dictionary<string, object>
                {
                    ["type"] = "Feature",
                    ["geometry"] = item.ToDTO(url, includeLinks, hateoasBuilder)
                };

                // Only Coords and CoordsHk fields carry position data. The query is lazy, so each
                // Count() and First() below runs the filter again.
                var geoExtraFields = item.ExtraFields.Where(f => f.Format.IsAny(CustomFormats.Coords, CustomFormats.CoordsHk));
                // One coordinate field becomes a single bbox geometry, and several become a
                // GeometryCollection. With none, the feature gets no bbox key at all.
                if (geoExtraFields.Count() == 1)
                {
                    var singleGeo = geoExtraFields.First();
                    featureItem["bbox"] = ConvertToGeo(singleGeo.Format, singleGeo.Value?.ToString());
                } 
                else if (geoExtraFields.Count() > 1)
                {
                    var geoCollection = new List<Dictionary<string, object>>();
                    foreach (var geoEf in geoExtraFields)
                    {
                        // ConvertToGeo can return null, for example for any Coords field, so the
                        // collection may hold null entries.
                        geoCollection.Add(ConvertToGeo(geoEf.Format, geoEf.Value?.ToString()));
                    }
                    featureItem["bbox"] = new
                    {
                        type = "GeometryCollection",
                        coordinates = geoCollection
                    };
                }

                features.Add(featureItem);
            }


            var geoJsonBase = new Dictionary<string, object>
            {
                ["type"] = "FeatureCollection",
                ["features"] = features
            };

            return geoJsonBase;
        }

        /// <summary>
        /// Only CoordsHk values are parsed; every other format yields null. The value must be "x,y"
        /// with an invariant-culture decimal point, so "16.37,48.21" gives [16.37, 48.21]. Any
        /// parts after the second are ignored.
        /// </summary>
        private static Dictionary<string, object> ConvertToGeo(CustomFormats extraFieldType, string extraFieldValue)
        {
            if (extraFieldType == CustomFormats.CoordsHk)
            {
                var coords = extraFieldValue?.Split(',');                
                // A null value or one with no comma gives null instead of throwing. A non-numeric
                // part still throws FormatException from Convert.ToDecimal.
                if (coords == null || coords.Length < 2)
                {
                    return null;
                }
                var result = new Dictionary<string, object>();
                result["type"] = "Point";
                result["coordinates"] = new decimal[] { Convert.ToDecimal(coords[0], CultureInfo.InvariantCulture), Convert.ToDecimal(coords[1], CultureInfo.InvariantCulture) };                
                return result;
            }
            return null;
        }

        /// <summary>
        /// Search item to IDictionary conversion method
        /// </summary>
        /// <param name="searchItem">Search item as a SearchResultItem type</param>
        /// <param name="url">Url helper type item to help generate URL</param>
        /// <param name="includeLinks">Should the output include HATEOAS links</param>
        /// <param name="hateoasBuilder">HATEOAS link building helper</param>
        /// <returns>Search result item as an IDictionary type item</returns>
        public static IDictionary<string, object> ToDTO(
            this SearchResultItem searchItem,
            IUrlHelper url,
            bool includeLinks,
            IHateoasBuilder hateoasBuilder)
        {
            // The result type is inferred only from the URI path: anything without "/documents/"
            // is treated as a folder, and that choice also picks the field enum and the link set.
            var isItemDocument = searchItem.ItemUri.Contains("/documents/");
            var searchResult = new Dictionary<string, object>
            {
                ["itemUri"] = searchItem.ItemUri,
                ["breadcrumb"] = searchItem.Breadcrumb,
                ["resultType"] = isItemDocument ? "document" : "folder",
                ["highlight"] = searchItem.Highlight,
                ["formatId"] = searchItem.FormatId
            };
            foreach (var extraField in searchItem.ExtraFields)
            {
                // Mail items name their extra fields from the mail field enum, regardless of
                // whether the item is a document.
                if(searchItem.FormatId == MailFieldViewSettings.MailFormatId)
                {
                    // Add throws ArgumentException if two extra fields map to the same camel-cased
                    // key, or if one collides with a fixed key such as "itemUri".
                    searchResult.Add(extraField.MailField.ToString().ToCamelCase(), extraField.Value);
                }
                else if (isItemDocument)
                {
                    searchResult.Add(extraField.DocumentField.ToString().ToCamelCase(), extraField.Value);
                }
                else
                {
                    searchResult.Add(extraField.ElementField.ToString().ToCamelCase(), extraField.Value);
                }
            }

            // hateoasBuilder is only used when links are requested, so it may be null when
            // includeLinks is false.
            if (includeLinks)
            {
                if (isItemDocument)
                {
                    searchResult["links"] = hateoasBuilder.GetDocumentLinks(url, searchItem.ItemUri);
                }
                else
                {
                    searchResult["links"] = hateoasBuilder.GetFolderLinks(url, searchItem.ItemUri);
                }
            }
            return searchResult;
        }

        /// <summary>
        /// SearchFormInfo type to SearchFormDTO type conversion method
        /// </summary>
        /// <param name="searchFormInfo">SearchFormInfo type item</param>
        /// <returns>SearchFormDTO type item</returns>
        public static SearchFormDTO ToDTO(this SearchFormInfo searchFormInfo)
        {
            SearchFormDTO outputSearch = new SearchFormDTO
            {
                Id = searchFormInfo.FormID,
                Name = searchFormInfo.Header,
                Fields = ToDTO(searchFormInfo?.Form?.Attributes)
            };

            return outputSearch;
        }

        /// <summary>
        /// List&lt;SearchFormAttribute&gt; type to List&lt;SearchFormFieldDTO&gt; type conversion method
        /// </summary>
        /// <param name="searchFormAttributes">SearchFormAttribute items as a List&lt;SearchFormAttribute&gt; type</param>
        /// <returns>List&lt;SearchFormFieldDTO&gt; type items</returns>
        public static List<SearchFormFieldDTO> ToDTO(List<SearchFormAttribute> searchFormAttributes)
        {
            // An empty or null attribute list yields null rather than an empty list, so callers
            // must handle null Fields.
            if (searchFormAttributes == null || searchFormAttributes.Count == 0)
            {
                return null;
            }

            // Attributes are kept only if they are of a searchable type (date, string, table or
            // value). Entries of type Field are always kept, whatever their field type.
            IEnumerable<SearchFormFieldDTO> searchFormFields = searchFormAttributes.Where(sfa =>
                //Filter attributes by sugested by #56804808
                sfa.SearchFormAttributeType == SearchFormAttributeType.Attribute &&
                (sfa.FieldType == SearchFormFieldTypeEnum.Date ||
                 sfa.FieldType == SearchFormFieldTypeEnum.String ||
                 sfa.FieldType == SearchFormFieldTypeEnum.Table ||
                 sfa.FieldType == SearchFormFieldTypeEnum.Value)

                 ||

                sfa.SearchFormAttributeType == SearchFormAttributeType.Field
            ).Select(sfa =>
        //Transform attribute to simple dto model
        {
            if (sfa.SearchFormAttributeType != SearchFormAttributeType.Field)
            {
                return new SearchFormFieldDTO
                {
                    FieldType = sfa.FieldType,
                    CommonName = sfa.FieldCommonName,
                    Operator = UnifyWcf.ConvertSearchOperator(sfa.DefaultDisplayType)
                };
            }
            else
            {
                // Every Field entry is reported as the same string field named after the enum,
                // with an equality operator, so several of them produce identical DTOs.
                return new SearchFormFieldDTO()
                {
                    FieldType = SearchFormFieldTypeEnum.String,
                    CommonName = SearchFormAttributeType.Field.ToString(),
                    Operator = Nornenia.Unify.Common.Search.SearchOperator.Equal
                };
            }
        });

            return searchFormFields.ToList();
        }
    }
}
