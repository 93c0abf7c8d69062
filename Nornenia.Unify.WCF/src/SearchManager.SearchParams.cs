/*
 * Translates caller search parameters and property descriptors into the full-text service's
 * SearchParam lists and column-name lists, and reads typed values out of full-text result
 * properties. BuildAllSearchParams and GetAllDescriptorColumns loop over their inputs and
 * concatenate the per-item output of BuildSearchParams and GetDescriptorColumns. Both per-item
 * methods resolve the target column in similar ways: site filters for document fields,
 * "level.column" names fetched from norneniaWcf for element fields and level lookups, a mail
 * column mapping, or the plain field name. When one condition fans out over several columns, the
 * columns sit between SearchOpStart and SearchOpEnd markers that carry the caller's occurrence,
 * and each inner column is SHOULD, so a match in any one satisfies the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.Serialization.Json;
using System.Web;
using Nornenia.Archive;
using Nornenia.Archive.API;
using inPoint.Fulltext;
using inPoint.Fulltext.API;
using Nornenia.Common;
using inPoint.Common;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using log4net;
using Newtonsoft.Json;
using Nornenia.API;
using workplace.searchboxmodule.NorneniaFTSearchService;
using SearchOccurance = workplace.searchboxmodule.NorneniaFTSearchService.SearchOccurance;
using SearchParam = workplace.searchboxmodule.NorneniaFTSearchService.SearchParam; using SearchOperator = workplace.searchboxmodule.NorneniaFTSearchService.SearchOperator;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        /// <summary>
        /// Turns one caller parameter into a flat SearchParam sequence, either a single condition
        /// or a bracketed group, and returns the new list.
        /// </summary>
        private List<SearchParam> BuildSearchParams(SearchParameter _Parameter)
        {
            var _SearchList = new List<SearchParam>();
            FieldType? type = null;

            if (_Parameter.DocumentField != null) type = FieldType.Document;
            // Checked after DocumentField, so when both fields are set the element branch wins.
            if (_Parameter.ElementField != null) type = FieldType.Element;

            SearchParam _SearchParam;
            switch (type)
            {
                case FieldType.Document:

                    var _List = BuildSiteFilters(_Parameter.SiteType, _Parameter.DocumentField.Value);
                    // With exactly one site column no bracket is needed, so the caller's
                    // occurrence goes straight onto the single condition.
                    if (_List.Count == 1)
                    {
                        _SearchParam = new SearchParam()
                        {
                            Name = _List.First(),
                            Occurance = _Parameter.Occurance.ToFt(),
                            SearchOp = _Parameter.SearchOp.ToFt(),
                            Values = _Parameter.Values
                        };

                        _SearchList.Add(_SearchParam);
                        return _SearchList;
                    }

                    // The group markers carry the caller's occurrence (for example MUST), while
                    // the inner columns below are SHOULD, so the group matches when any one site
                    // column matches.
                    var _SearchOpStart = new SearchParam();
                    _SearchOpStart.SearchOp = SearchOperator.SearchOpStart;
                    _SearchOpStart.Occurance = _Parameter.Occurance.ToFt();
                    _SearchList.Add(_SearchOpStart);

                    foreach (var item in _List)
                    {
                        _SearchParam = new SearchParam();
                        _SearchParam.Occurance = SearchOccurance.SHOULD;
                        _SearchParam.SearchOp = _Parameter.SearchOp.ToFt();
                        _SearchParam.Values = _Parameter.Values;
                        _SearchParam.Name = item;

                        _SearchList.Add(_SearchParam);
                    }

                    var _SearchOpEnd = new SearchParam();
                    _SearchOpEnd.SearchOp = SearchOperator.SearchOpEnd;
                    _SearchOpEnd.Occurance = _Parameter.Occurance.ToFt();
                    _SearchList.Add(_SearchOpEnd);

                    return _SearchList;

                case FieldType.Element:

                    // Element fields are always bracketed, even when only one level reference
                    // comes back.
                    var _SOPStart = new SearchParam();
                    _SOPStart.SearchOp = SearchOperator.SearchOpStart;
                    _SOPStart.Occurance = _Parameter.Occurance.ToFt();
                    _SearchList.Add(_SOPStart);

                    var _Column = HierarchyElement.ColumnName(_Parameter.ElementField.Value);
                    // Each returned level reference prefixes the column, giving names of the form
                    // level + "." + column.
                    var cols = norneniaWcf.GetColumnLevelReferences(_Column, GetFolderTableNames(_Parameter.SiteType));
                    foreach (var item in cols)
                    {
                        var StrLevel = item;
                        _SearchParam = new SearchParam();
                        _SearchParam.Occurance = SearchOccurance.SHOULD;
                        _SearchParam.SearchOp = _Parameter.SearchOp.ToFt();
                        _SearchParam.Values = _Parameter.Values;
                        _SearchParam.Name = StrLevel + "." + _Column;

                        _SearchList.Add(_SearchParam);
                    }

                    var _SOPEnd = new SearchParam();
                    _SOPEnd.SearchOp = SearchOperator.SearchOpEnd;
                    _SOPEnd.Occurance = _Parameter.Occurance.ToFt();
                    _SearchList.Add(_SOPEnd);
                    return _SearchList;
                default:

                    // Reached only when neither DocumentField nor ElementField is set; if
                    // FieldName is set, both of its branches return, so MailField is considered
                    // only when FieldName is null.
                    if (_Parameter.FieldName != null)
                    {
                        if (!_Parameter.UseLevelLookup)
                        {
                            _SearchParam = new SearchParam()
                            {
                                Occurance = _Parameter.Occurance.ToFt(),
                                SearchOp = _Parameter.SearchOp.ToFt(),
                                Values = _Parameter.Values,
                                Name = _Parameter.FieldName
                            };

                            _SearchList.Add(_SearchParam);
                            return _SearchList;
                        }

                        // With level lookup, the field is searched in every level-qualified column
                        // returned for the site's folder tables, inside one Start/End bracket.
                        if ( _Parameter.UseLevelLookup)
                        {
                            var _SOPStart2 = new SearchParam();
                            _SOPStart2.SearchOp = SearchOperator.SearchOpStart;
                            _SOPStart2.Occurance = _Parameter.Occurance.ToFt();
                            _SearchList.Add(_SOPStart2);

                            var _Columns = norneniaWcf.GetColumnLevelReferences(_Parameter.FieldName, GetFolderTableNames(_Parameter.SiteType));
                            foreach (var Str in _Columns)
                            {
                                // The level number is the reference with its first character
                                // dropped, for example "X3" gives 3; Convert.ToInt32 throws
                                // FormatException if the remainder is not numeric.
                                var strLevel = Convert.ToInt32(Str.Substring(1));
                                // Without exclusion, a hit in the field at any level counts,
                                // including matches inherited from parent levels.
                                if (!_Parameter.ExcludeParentLevelMatches)
                                {
                                    _SearchParam = new SearchParam()
                                    {
                                        Occurance = SearchOccurance.SHOULD,
                                        SearchOp = _Parameter.SearchOp.ToFt(),
                                        Values = _Parameter.Values,
                                        Name = Str + "." + _Parameter.FieldName
                                    };
                                    _SearchList.Add(_SearchParam);
                                }
                                else
                                {
                                    // With exclusion, each level becomes its own nested group
                                    // needing both the field match and a table level equal to that
                                    // level, so a document matches only via the column of its own
                                    // level.
                                    var _ListSearchLevel = new List<SearchParam>();

                                    var _SPField = new SearchParam();
                                    _SPField.Occurance = SearchOccurance.MUST;
                                    _SPField.SearchOp = _Parameter.SearchOp.ToFt();
                                    _SPField.Values = _Parameter.Values;
                                    _SPField.Name = Str + "." + _Parameter.FieldName;
                                    _ListSearchLevel.Add(_SPField);

                                    var _SPTLevel = new SearchParam();
                                    _SPTLevel.Occurance = SearchOccurance.MUST;
                                    _SPTLevel.SearchOp = SearchOperator.EQUAL;
                                    _SPTLevel.Name = FTDoc.FIELD_TABLE_LEVEL;
                                    _SPTLevel.Values = strLevel;
                                    var _GetSPTLevel = _SPTLevel;
                                    _ListSearchLevel.Add(_GetSPTLevel);

                                    // WrapWithOperators brackets the two MUST conditions as one
                                    // SHOULD alternative inside the outer group.
                                    _SearchList.AddRange(WrapWithOperators(SearchOccurance.SHOULD, _ListSearchLevel));
                                }

                            }

                            var _SOPEnd2 = new SearchParam();
                            _SOPEnd2.SearchOp = SearchOperator.SearchOpEnd;
                            _SOPEnd2.Occurance = _Parameter.Occurance.ToFt();
                            _SearchList.Add(_SOPEnd2);
                            return _SearchList;
                        }
                    }

                    if (_Parameter.MailField != null)
                    {
                        _SearchParam = new SearchParam()
                        {
                            Occurance = _Parameter.Occurance.ToFt(),
                            SearchOp = _Parameter.SearchOp.ToFt(),
                            Values = _Parameter.Values,
                            Name = GetMailFieldColumn(_Parameter.MailField.Value)
                        };
                         _SearchList.Add(_SearchParam);
                         return _SearchList;
                    }
                    else
                    {
                         // With no field source at all, the condition carries only occurrence and
                         // operator, with no Name or Values.
                         _SearchParam = new SearchParam()
                         {
                             Occurance = _Parameter.Occurance.ToFt(),
                             SearchOp = _Parameter.SearchOp.ToFt()
                         };

                         _SearchList.Add(_SearchParam);
                         return _SearchList;
                    }
            }
        }

        /// <summary>
        /// Lists the index column names a descriptor refers to, resolved in the order DocField,
        /// ElementField, MailField, then FieldName; unlike BuildSearchParams, DocField takes
        /// precedence over ElementField here.
        /// </summary>
        private List<string> GetDescriptorColumns(ContextorPropertyDescriptor _Descriptor)
        {
            var _List = new List<string>();
            if (_Descriptor.DocField != null)
            {
                _List.AddRange(BuildSiteFilters(_Descriptor.SiteType, _Descriptor.DocField.Value));
                return _List;
            }

            if (_Descriptor.ElementField != null)
            {
                var _Column = HierarchyElement.ColumnName(_Descriptor.ElementField.Value);
                // Same level lookup as the element branch of BuildSearchParams, producing one
                // "level.column" name per reference.
                var cols = norneniaWcf.GetColumnLevelReferences(_Column, GetFolderTableNames(_Descriptor.SiteType));
                foreach (var Str in cols)
                {
                    _List.Add(Str + "." + _Column);
                }
                return _List;
            }

            if (_Descriptor.MailField != null)
            {
                _List.Add(GetMailFieldColumn(_Descriptor.MailField.Value));
                return _List;
            }

            // Without level lookup the raw FieldName is returned as is, even if it is null.
            if (_Descriptor.UseLevelLookup == false)
            {
                _List.Add(_Descriptor.FieldName);
                return _List;
            }

            if (_Descriptor.UseLevelLookup)
            {
                var cols = norneniaWcf.GetColumnLevelReferences(_Descriptor.FieldName, GetFolderTableNames(_Descriptor.SiteType));
                foreach (var Str in cols)
                {
                    var StrLevel = Str + "." + _Descriptor.FieldName;
                    _List.Add(StrLevel);
                }
                return _List;
            }

            return _List;
        }

        /// <summary>
        /// Concatenates the per-parameter lists in input order, so bracket markers from different
        /// parameters never interleave; a null or empty input yields an empty list.
        /// </summary>
        private List<SearchParam> BuildAllSearchParams(List<SearchParameter> _ListParameter)
        {
            var _List = new List<SearchParam>();

            if (_ListParameter == null || _ListParameter.Count < 1)
                return _List;

            foreach (var Parameter in _ListParameter)
            {
                _List.AddRange(BuildSearchParams(Parameter));
            }
            return _List;
        }

        /// <summary>
        /// Concatenates each descriptor's columns in order; duplicates across descriptors are kept,
        /// and a null or empty input yields an empty list.
        /// </summary>
        private List<string> GetAllDescriptorColumns(List<ContextorPropertyDescriptor> _ListDescriptor)
        {
            var _List = new List<string>();

            if (_ListDescriptor == null || _ListDescriptor.Count < 1)
                return _List;

            foreach (var Descriptor in _ListDescriptor)
            {
                _List.AddRange(GetDescriptorColumns(Descriptor));
            }
            return _List;
        }

        /// <summary>
        /// Copies count, score and text from the searcher's suggestion into the service's
        /// suggestion type.
        /// </summary>
        private SearchSuggestion ToSearchSuggestion(SearcherSearchSuggestion http)
        {
            return new SearchSuggestion() { Count = http.Count, Score = http.Score, Text = http.Text };
        }

        /// <summary>
        /// Returns the value of the first property whose Name equals _PropType, or default(T) when
        /// there is no such property or its value is null.
        /// </summary>
        private T FindPropertyValue<T>(List<FTProperty> _FTProperty, string _PropType, bool _Highlight = false)
        {
            string _HiigTxt = "";
            if (_Highlight)
            {
                // When highlighting is requested, the highlight property's value is read into a
                // string here; the returned value comes only from the lookup below.
                FTProperty _Highlights = _FTProperty.FirstOrDefault(a => a.Name == FTProperty.CONST_HIGHLIGHT);
                if (_Highlights != null)
                {
                    _HiigTxt = _Highlights.Value.ToString();
                }
            }

            FTProperty _Property = _FTProperty.FirstOrDefault(a => a.Name == _PropType);
            if (_Property == null) return default(T);
            if (_Property.Value == null) return default(T);

            // A plain unboxing cast, so the stored type must match T exactly; a boxed int read as
            // long throws InvalidCastException.
            return (T)_Property.Value;
        }

        /// <summary>
        /// Same lookup as FindPropertyValue, but the value is converted to T instead of cast, so
        /// differing stored types are accepted.
        /// </summary>
        private T FindPropertyValueConverted<T>(List<FTProperty> _FTProperty, string _PropType, bool _Highlight = false)
        {
            string _HiigTxt = "";
            if (_Highlight)
            {
                FTProperty _Highlights = _FTProperty.FirstOrDefault(a => a.Name == FTProperty.CONST_HIGHLIGHT);
                if (_Highlights != null)
                {
                    _HiigTxt = _Highlights.Value.ToString();
                }
            }

            FTProperty _Property = _FTProperty.FirstOrDefault(a => a.Name == _PropType);
            if (_Property == null) return default(T);
            if (_Property.Value == null) return default(T);

            // Convert.ChangeType handles IConvertible values, for example a boxed int 5 becomes
            // long 5 and the string "5" becomes int 5; values that cannot convert throw, and a
            // Nullable<T> target type throws InvalidCastException.
            return (T)Convert.ChangeType(_Property.Value, typeof(T));
        }
    }
}
