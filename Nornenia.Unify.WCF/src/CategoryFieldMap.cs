/*
 * Turns a search attribute into search parameters for a category's fields, and describes each of
 * those fields. CreateFilter first asks CreateSingleFieldFilters for a compact result. That helper
 * returns a list only when the descriptions share one listed text-like document field, optionally
 * paired with one element field, or share one listed element field; otherwise it returns null. On
 * null, CreateFilter asks each relevant FieldDescription for its own filters, narrowing by value
 * type and hierarchy site. A FieldDescription carries a format, a field kind, a document or
 * element field matching that kind, and the site it applies to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;
using SearchOccurance = Nornenia.Unify.Common.Search.SearchOccurance;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        public partial class CategoryResolver
        {
                public partial class CategoryFieldMap
                {
                    /// <summary>
                    /// A non-null list from CreateSingleFieldFilters is returned outright, even
                    /// when empty. Otherwise filters from the descriptions are concatenated in list
                    /// order. With site All, every candidate description contributes; with any
                    /// other site, only descriptions whose own site equals it or is All contribute.
                    /// </summary>
                    public List<SearchParameter> CreateFilter(SearchAttribute attribute, HierarchySiteType hierarchySite)
                    {
                        List<SearchParameter> rtrResult = CreateSingleFieldFilters(attribute, hierarchySite);
                        if (rtrResult != null) return rtrResult;
                        rtrResult = new List<SearchParameter>();
                        // Fully qualified because System is imported, so a bare ValueType would
                        // clash with System.ValueType. Binary values and non-value attributes skip
                        // type matching and fall to the untyped loops further down.
                        if(attribute.Type == SearchAttributeType.Value &&  attribute.ValueType!= Nornenia.Unify.Common.ValueType.BinaryData )
                        {

                            // The map yields the field types that can hold this attribute's value
                            // type; only descriptions whose field has one of those types are kept.
                            List<TypeEnum> types = ValueTypeToFieldTypeMap[attribute.ValueType];
                            // Element descriptions are gathered first, so their filters precede
                            // document filters in the result. The null check has to run before the
                            // cast, since casting a null nullable enum throws.
                            List<FieldDescription> allFields = FieldDescriptions
                                .Where( fDesc =>  fDesc.ElementField != null && types.Contains(HierarchyElement.Type((ElementField)fDesc.ElementField))).ToList();
                            // Document descriptions are appended after element ones, using the
                            // same null check before the cast.
                            allFields.AddRange(FieldDescriptions
                                .Where(fDesc => fDesc.DocumentField != null && types.Contains(HierarchyDocument.Type((DocumentField)fDesc.DocumentField))).ToList());
                            // Site All takes every type-matching description whatever its own
                            // site.
                            if (hierarchySite == HierarchySiteType.All)
                            {
                                foreach (var fieldDesc in allFields)
                                {
                                    rtrResult.AddRange(fieldDesc.CreateFilter(attribute));
                                }
                                return rtrResult;
                            }
                            // Example: for site News, a description for News or All is kept, and
                            // one for Current is dropped.
                            foreach (var fieldDesc in allFields.FindAll(fDesc=> fDesc.SiteType == hierarchySite || fDesc.SiteType == HierarchySiteType.All))
                            {
                                rtrResult.AddRange(fieldDesc.CreateFilter(attribute));
                            }
                            return rtrResult;

                        }
                        // Same site rule as above, but applied to every description with no type
                        // check.
                        if (hierarchySite == HierarchySiteType.All)
                        {
                            foreach (var fieldDesc in FieldDescriptions)
                            {
                                rtrResult.AddRange(fieldDesc.CreateFilter(attribute));
                            }
                            return rtrResult;
                        }
                        foreach (var fieldDesc in FieldDescriptions.FindAll(fDesc => fDesc.SiteType == hierarchySite || fDesc.SiteType == HierarchySiteType.All))
                        {
                            rtrResult.AddRange(fieldDesc.CreateFilter(attribute));
                        }
                        return rtrResult;
                    }

                    /// <summary>
                    /// Null tells CreateFilter to fall back to per-description filters; any
                    /// non-null list, even an empty one, is final.
                    /// </summary>
                    private List<SearchParameter> CreateSingleFieldFilters(SearchAttribute attribute, HierarchySiteType hierarchySite)
                    {
                        // Only the first description of each kind is inspected here; the All
                        // checks below then require the others to agree with it.
                        FieldDescription docDesc = FieldDescriptions.FirstOrDefault(fDesc => fDesc.FieldType == FieldType.Document);
                        FieldDescription elementDesc = FieldDescriptions.FirstOrDefault(fDesc => fDesc.FieldType == FieldType.Element);

                       // Takes this path only if the first document description names one of these
                       // text-like fields. The All check then requires every description to share
                       // that document field or the first element field. When there is no element
                       // description, every description must share that document field.
                       if (docDesc != null && 
                           (docDesc.DocumentField == DocumentField.Name||
                            docDesc.DocumentField == DocumentField.Keyword ||
                            docDesc.DocumentField == DocumentField.FileExtention ||
                            docDesc.DocumentField == DocumentField.SourcePath ||
                            docDesc.DocumentField == DocumentField.CustomKeywordA ||
                            docDesc.DocumentField == DocumentField.CustomKeywordB ||
                            docDesc.DocumentField == DocumentField.CustomKeywordC ||
                            docDesc.DocumentField == DocumentField.CustomCommentA ||
                            docDesc.DocumentField == DocumentField.CustomCommentB ||
                            docDesc.DocumentField == DocumentField.CustomCommentC ||
                            docDesc.DocumentField == DocumentField.Title ||
                            docDesc.DocumentField == DocumentField.Subject ||
                            docDesc.DocumentField == DocumentField.Author ||
                            docDesc.DocumentField == DocumentField.Comment ||
                            docDesc.DocumentField == DocumentField.Version ||
                            docDesc.DocumentField == DocumentField.TextSolidBoundary ||
                            docDesc.DocumentField == DocumentField.TextTableStartPosition ||
                            docDesc.DocumentField == DocumentField.TextTableEndPosition ||
                            docDesc.DocumentField == DocumentField.TextLibraryStandardNumber  ||
                            docDesc.DocumentField == DocumentField.TextKitNumbersFilter ||
                            docDesc.DocumentField == DocumentField.TextGuidGroup ||
                            docDesc.DocumentField == DocumentField.LibraryId ||
                            docDesc.DocumentField == DocumentField.LibraryName ||
                            docDesc.DocumentField == DocumentField.LibraryFileName) &&
                            FieldDescriptions.All(fDesc=>fDesc.DocumentField == docDesc.DocumentField || (elementDesc != null && fDesc.ElementField == elementDesc.ElementField) )
                           )
                        {
                            DocumentField documentField = (DocumentField)docDesc.DocumentField;
                            // One parameter per requested site, each marked Should. Example: site
                            // All yields NoRevision, News and Current document parameters, plus an
                            // element parameter if an element description exists. Site News yields
                            // the News one plus that element parameter. Any other site yields at
                            // most the element parameter, possibly an empty list, which
                            // CreateFilter still returns as is.
                            List<SearchParameter> rtrSearchParameters = new List<SearchParameter>();

                            if(hierarchySite == HierarchySiteType.All || hierarchySite == HierarchySiteType.NoRevision)
                            {
                                SearchParameter paramNoRevision = SearchParameter.CreateFilterDocumentFieldValue(documentField, HierarchySiteType.NoRevision, attribute);
                                paramNoRevision.Occurance = SearchOccurance.Should;
                                rtrSearchParameters.Add(paramNoRevision);
                            }

                            if (hierarchySite == HierarchySiteType.All || hierarchySite == HierarchySiteType.News)
                            {
                                SearchParameter paramNews = SearchParameter.CreateFilterDocumentFieldValue(documentField, HierarchySiteType.News, attribute);
                                paramNews.Occurance = SearchOccurance.Should;
                                rtrSearchParameters.Add(paramNews);
                            }

                            if (hierarchySite == HierarchySiteType.All || hierarchySite == HierarchySiteType.Current)
                            {
                                SearchParameter paramCurrent = SearchParameter.CreateFilterDocumentFieldValue(documentField, HierarchySiteType.Current, attribute);
                                paramCurrent.Occurance = SearchOccurance.Should;
                                rtrSearchParameters.Add(paramCurrent);
                            }

                            // The element parameter ignores the requested site and addresses the
                            // element column by name, built from the prefix and the column name of
                            // the first element field.
                            if (elementDesc != null)
                            {
                                SearchParameter paramElement = SearchParameter.CreateFilterFieldValue(ARConst.FieldPrefix + HierarchyElement.ColumnName(elementDesc.ElementField.Value), attribute);
                                paramElement.Occurance = SearchOccurance.Should;
                                rtrSearchParameters.Add(paramElement);
                            }

                             
                            return rtrSearchParameters;
                        } 
                         // Reached when the document path did not apply, for example with no
                         // document description or an unlisted document field.
                         if(elementDesc != null)
                        {

                            // GetValueOrDefault avoids a throw on null; the default enum value is
                            // then what gets compared below.
                            ElementField elemField = elementDesc.ElementField.GetValueOrDefault();
                            // Every description must carry this same element field. Any document
                            // description has a null element field, so it blocks this path and the
                            // method returns null.
                            if ((elemField == ElementField.Name ||
                                elemField == ElementField.Description ||
                                elemField == ElementField.CustomKeyword ||
                                elemField == ElementField.CustomKeywordA ||
                                elemField == ElementField.CustomKeywordB ||
                                elemField == ElementField.CustomKeywordC ||
                                elemField == ElementField.CustomComment ||
                                elemField == ElementField.CustomCommentA ||
                                elemField == ElementField.CustomCommentB ||
                                elemField == ElementField.CustomCommentC ||
                                elemField == ElementField.CustomerName ||
                                elemField == ElementField.ProjectName ||
                                elemField == ElementField.ElementNumber ||
                                elemField == ElementField.ArchiveRecordIds ||
                                elemField == ElementField.SoftwareVersion ||
                                elemField == ElementField.FileNameBlackList ||
                                elemField == ElementField.ValueBeginning ||
                                elemField == ElementField.ValueLending ||
                                elemField == ElementField.ValueLendingMultiGroup ||
                                elemField == ElementField.ValueKnowledgeElement 
                                ) && FieldDescriptions.All(fDesc => fDesc.ElementField == elementDesc.ElementField))
                            {
                                ElementField elementField = (ElementField)elementDesc.ElementField;
                                List<SearchParameter> rtrSearchParameters = new List<SearchParameter>();
                                // Same element parameter as in the document path, alone in the
                                // list; the site is not consulted.
                                SearchParameter paramElement = SearchParameter.CreateFilterFieldValue(ARConst.FieldPrefix + HierarchyElement.ColumnName(elementDesc.ElementField.Value), attribute);
                                paramElement.Occurance = SearchOccurance.Should;
                                rtrSearchParameters.Add(paramElement);
                                return rtrSearchParameters;
                            } 
                        }
                        // Null covers mixed field sets and fields outside both lists.
                        return null;
                    }

                    /// <summary>
                    /// Keeps descriptions whose element format id appears in elementFormatIds, in
                    /// FieldDescriptions order. Because this is a join, a repeated id yields the
                    /// matching description once per repetition, and an empty id list gives an
                    /// empty result.
                    /// </summary>
                    public List<FieldDescription> GetFilteredFieldDescriptions(List<int> elementFormatIds)
                    {
                        return (from fDesc in FieldDescriptions
                                join i in elementFormatIds on fDesc.ElementFormat.Id equals i
                                select fDesc ).ToList();    
                    }


                    /// <summary>
                    /// CreateFilter and its helpers read this list on every call, so replacing it
                    /// changes later results directly.
                    /// </summary>
                    public List<FieldDescription> FieldDescriptions { get => fieldDescriptions; set => fieldDescriptions = value; }
                }
        }
        public partial class CategoryResolver
        {
            public partial class FieldDescription
            {
                private SearchManager owner;
                private ElementFormat elementFormat;
                private FieldType fieldType;
                /// <summary>
                /// The public constructors set the field that matches fieldType and leave the other
                /// one null.
                /// </summary>
                private DocumentField? documentField;
                private ElementField? elementField;
                private HierarchySiteType siteType;

                /// <summary>
                /// Shared by both public constructors: it sets format, kind and site, and the
                /// chaining constructor then fills the matching field.
                /// </summary>
                private FieldDescription(ElementFormat elementFormat, FieldType fieldType, HierarchySiteType type)
                {
                    ElementFormat = elementFormat;
                    FieldType = fieldType;
                    SiteType = type;
                }

                public FieldDescription(ElementFormat elementFormat, ElementField elementField, HierarchySiteType type) : this(elementFormat, FieldType.Element, type)
                {
                    ElementField = elementField;
                    // Leaving the other field null is what lets CreateFilter's null checks tell
                    // element descriptions from document ones.
                    DocumentField = null;
                }

                public FieldDescription(ElementFormat elementFormat, DocumentField documentField, HierarchySiteType type) : this(elementFormat, FieldType.Document, type)
                {
                    this.DocumentField = documentField;
                    ElementField = null;
                }

                /// <summary>
                /// Builds a debugging text. Example: an element description for a format captioned
                /// Parts with id 7, field Name and site All gives ElementFormat{ Parts (7),Field{
                /// Element:Name},Site {All.
                /// </summary>
                public override string ToString()
                {
                    string rtrResult = "";
                    rtrResult += "ElementFormat{ " +
                    ElementFormat.Caption +
                    " (" + ElementFormat.Id.ToString()
                    + "),";
                    rtrResult += "Field{ " + Enum.GetName(typeof(FieldType), FieldType);
                    // Value is read only for the kind named by FieldType, which is the field the
                    // constructors set; any other kind adds no field name.
                    if (FieldType == FieldType.Document)
                        rtrResult += ":" + Enum.GetName( typeof(DocumentField), DocumentField.Value);
                    else if (FieldType == FieldType.Element)
                        rtrResult += ":" + Enum.GetName(typeof(ElementField), ElementField.Value);
                    rtrResult += "},"
                     + "Site {" + Enum.GetName(typeof(HierarchySiteType), SiteType);
                    return rtrResult;
                }

                public ElementFormat ElementFormat { get => elementFormat; set => elementFormat = value; }
                public FieldType FieldType { get => fieldType; set => fieldType = value; }
            }

        }
    }

}
