/*
 * Turns full-text search hits into lists of SearchResultItemExtraField for documents, elements and
 * mail. Each field description holds a field, its expected CLR type and a column name derived from
 * the field. It also records whether the value is read from the hit's property list (List) or
 * computed by a delegate over the whole SearcherDocument (Hit). The Build*HitFields methods first
 * read every List-sourced field of their description table through GetFromList, which picks a
 * typed lookup from the description's type. They then append one field per Hit-sourced entry by
 * calling its Get delegate. Failed lookups are logged at debug level and give a null value instead
 * of throwing.
 */
using log4net;
using Nornenia.Language;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using static Nornenia.Unify.WCF.SearchManager.HitConverter;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        public static partial class HitConverter
        {
            /// <summary>
            /// Describes one document field: the column name is taken from
            /// HierarchyDocument.ColumnName, and Source says which constructor built the entry.
            /// </summary>
            public class DocumentFieldDescription
            {
                /// <summary>
                /// List-sourced entry; Get stays null, so callers must read the value by column
                /// name from the property list, never through Get.
                /// </summary>
                public DocumentFieldDescription(DocumentField field, Type typ)
                {
                    this.Field = field;
                    this.Typ = typ;
                    this.FieldName = HierarchyDocument.ColumnName(field);
                    this.Source = DocumentFieldSource.List;
                }
                /// <summary>
                /// Hit-sourced entry; func must be non-null, because the Build methods call Get on
                /// every Hit entry without a check.
                /// </summary>
                public DocumentFieldDescription(DocumentField field, Type typ, Func<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument, object> func)
                {
                    this.Field = field;
                    this.Typ = typ;
                    this.FieldName = HierarchyDocument.ColumnName(field);
                    this.Source = DocumentFieldSource.Hit;
                    this.Get = func;
                }
                public Func<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument, object> Get { get; set; }
                public DocumentFieldSource Source { get; set; }
                public DocumentField Field { get; set; }
                public Type Typ { get; set; }
                public string FieldName { get; set; }

            }
            /// <summary>
            /// Element counterpart of DocumentFieldDescription, with column names from
            /// HierarchyElement.ColumnName.
            /// </summary>
            public class ElementFieldDescription
            {
                /// <summary>
                /// List-sourced: Get is left null.
                /// </summary>
                public ElementFieldDescription(ElementField field, Type typ)
                {
                    this.Field = field;
                    this.Typ = typ;
                    this.FieldName = HierarchyElement.ColumnName(field);
                    this.Source = DocumentFieldSource.List;
                }
                /// <summary>
                /// Hit-sourced: func is invoked on the SearcherDocument when element hit fields are
                /// built.
                /// </summary>
                public ElementFieldDescription(ElementField field, Type typ, Func<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument, object> func)
                {
                    this.Field = field;
                    this.Typ = typ;
                    this.FieldName = HierarchyElement.ColumnName(field);
                    this.Source = DocumentFieldSource.Hit;
                    this.Get = func;
                }
                public Func<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument, object> Get { get; set; }
                public DocumentFieldSource Source { get; set; }
                public ElementField Field { get; set; }
                public Type Typ { get; set; }
                public string FieldName { get; set; }
            }
            public partial class MailFieldDescription
            {
                /// <summary>
                /// Mail counterpart, with column names from MailBoxDocument.ColumnName; Get stays
                /// null for this List-sourced form.
                /// </summary>
                public MailFieldDescription(MailField field, Type typ)
                {
                    this.Field = field;
                    this.Typ = typ;
                    this.FieldName = MailBoxDocument.ColumnName(field);
                    this.Source = DocumentFieldSource.List;
                }
                /// <summary>
                /// Hit-sourced mail entry; func is called for each mail hit.
                /// </summary>
                public MailFieldDescription(MailField field, Type typ, Func<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument, object> func)
                {
                    this.Field = field;
                    this.Typ = typ;
                    this.FieldName = MailBoxDocument.ColumnName(field);
                    this.Source = DocumentFieldSource.Hit;
                    this.Get = func;
                }
                public Func<workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument, object> Get { get; set; }
                public DocumentFieldSource Source { get; set; }

            }

            /// <summary>
            /// Checks a property that has already been looked up and passed in as ftprop; ftprop_li
            /// is not read. A missing property or a null value gives false, default(T) and a reason
            /// in s naming option_col_name.
            /// </summary>
            private static bool TryGetProperty<T>(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> ftprop_li, workplace.searchboxmodule.NorneniaFTSearchService.FTProperty ftprop, string option_col_name, out object T_Val, out string s)
            {
                if (ftprop == null)
                {
                    T_Val = default(T);
                    s = option_col_name + " - Not found in list";
                    return false;
                }

                if (ftprop.Value == null)
                {
                    T_Val = default(T);

                    s = "Value for " + option_col_name + " was null, list said value was not null";
                    return false;
                }

                if (typeof(T) != ftprop.Value.GetType())
                {
                    s = "The value found in list has a different type";

                    T_Val = null;
                    return true;
                }

                // Reached only when the value's runtime type is exactly T, so the cast unboxes or
                // converts the reference directly.
                try
                {
                    T_Val = (T)ftprop.Value;
                    s = "Found " + option_col_name + " validated";
                    return true;

                }
                catch (Exception)
                {
                    T_Val = default(T);
                    s = "Type of " + option_col_name + " in list was " + ftprop.Value.ToString() + ", requested typ, T: " + ((T_Val == null) ? "null" : T_Val.GetType().ToString());
                    return false;
                }
            }

            /// <summary>
            /// Produces one entry per List-sourced document description, even when the lookup
            /// fails, in which case Value is null. Entries follow the enumeration order of the
            /// description table.
            /// </summary>
            public static List<SearchResultItemExtraField> GetExtraFieldsDocument(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list)
            {

                List<SearchResultItemExtraField> fields = new List<SearchResultItemExtraField>();
                foreach (var item in documentFieldDescriptions.Where(p => p.Value.Source == DocumentFieldSource.List))
                {
                    SearchResultItemExtraField field = new SearchResultItemExtraField();
                    field.DocumentField = item.Key;
                    FieldType fieldType = FieldType.Document;
                    object value;
                    // The lookup key is the column name stored in the description, not the enum
                    // value.
                    GetFromList(item.Value.Typ, list, item.Value.FieldName, fieldType, out value);
                    field.Value = value;
                    fields.Add(field);
                }
                return fields;
            }

            /// <summary>
            /// Same as the document version but fills ElementField and passes FieldType.Element to
            /// the lookup.
            /// </summary>
            public static List<SearchResultItemExtraField> GetExtraFieldsElement(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list)
            {

                List<SearchResultItemExtraField> fields = new List<SearchResultItemExtraField>();
                foreach (var item in elementFieldDescriptions.Where(p => p.Value.Source == DocumentFieldSource.List))
                {
                    SearchResultItemExtraField field = new SearchResultItemExtraField();
                    field.ElementField = item.Key;
                    FieldType fieldType = FieldType.Element;
                    object value;
                    GetFromList(item.Value.Typ, list, item.Value.FieldName, fieldType, out value);
                    field.Value = value;
                    fields.Add(field);
                }
                return fields;
            }


            /// <summary>
            /// Mail version: fills MailField from the mail description table and reads by the mail
            /// column name.
            /// </summary>
            public static List<SearchResultItemExtraField> GetExtraFieldsMailDocument(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list)
            {

                List<SearchResultItemExtraField> fields = new List<SearchResultItemExtraField>();
                foreach (var item in mailFieldDescriptions.Where(p => p.Value.Source == DocumentFieldSource.List))
                {
                    SearchResultItemExtraField field = new SearchResultItemExtraField();
                    field.MailField = item.Key;
                    // Passes FieldType.Document as the field type, the same value the document
                    // path uses.
                    FieldType fieldType = FieldType.Document;
                    object value;
                    GetFromList(item.Value.Typ, list, item.Value.FieldName, fieldType, out value);
                    field.Value = value;
                    fields.Add(field);
                }
                return fields;
            }

            /// <summary>
            /// Supports exactly DateTime, string, double and Int64. For example, typ ==
            /// typeof(double) calls TryGetFieldValue&lt;double&gt;; on success valueOut is the
            /// boxed double, and on failure the reason is logged and valueOut stays null. Any other
            /// type is logged and also yields null.
            /// </summary>
            public static void GetFromList(Type typ, List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list, string columnName, FieldType fieldType, out object valueOut)
            {
                // Set first so that every return path, including the failure branches that do not
                // assign it, leaves a defined value.
                valueOut = null;
                if (typ == typeof(DateTime))
                {
                    object val;
                    string s;

                    if (TryGetFieldValue<DateTime>(list, columnName, fieldType, out val, out s))
                    {
                        valueOut = val;
                        return;
                    }
                    else
                    {
                        // Failure is only logged at debug level, so a missing column shows up to
                        // callers as a null value, not an error.
                        log.Debug(s);
                    }
                    return;
                }

                if (typ == typeof(string))
                {
                    object val;
                    string s;

                    if (TryGetFieldValue<string>(list, columnName, fieldType, out val, out s))
                    {
                        valueOut = val;
                        return;
                    }
                    else
                    {
                        log.Debug(s);
                    }
                    return;
                }

                if (typ == typeof(double))
                {
                    object val;
                    string s;

                    if (TryGetFieldValue<double>(list, columnName, fieldType, out val, out s))
                    {
                        valueOut = val;
                        return;
                    }
                    else
                    {
                        log.Debug(s);
                    }
                    return;
                }

                // Int64 and long are the same type, so the generic lookup below matches this
                // check.
                if (typ == typeof(Int64))
                {
                    object val;
                    string s;

                    if (TryGetFieldValue<long>(list, columnName, fieldType, out val, out s))
                    {
                        valueOut = val;
                        return;
                    }
                    else
                    {
                        log.Debug(s);
                    }
                    return;
                }


                // Types such as int, bool or decimal in a description land here; they must be
                // added as a branch above to be read.
                log.Debug("GetFromList: Cannot handle type;" + typ.ToString() + "; in mapping for field: " + columnName);
                valueOut = null;
                return;
            }

            /// <summary>
            /// Builds all extra fields for a document hit: List-sourced values from DocProps come
            /// first, then Hit-sourced values computed from the whole SearcherDocument.
            /// </summary>
            internal static List<SearchResultItemExtraField> BuildDocumentHitFields(workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument searcherDocument)
            {
                List<SearchResultItemExtraField> fields = new List<SearchResultItemExtraField>();

                fields.AddRange(GetExtraFieldsDocument(searcherDocument.DocProps));

                foreach (var item in documentFieldDescriptions.Where(p => p.Value.Source == DocumentFieldSource.Hit))
                {
                    // Get is called for every Hit entry; an exception thrown inside a delegate is
                    // not caught here and ends the whole build.
                    fields.Add(new SearchResultItemExtraField() { DocumentField = item.Value.Field, Value = item.Value.Get(searcherDocument) });
                }
                return fields;
            }
            /// <summary>
            /// Element hits read their List-sourced values from searcherDocument.Fields, whereas
            /// documents and mail read from DocProps.
            /// </summary>
            internal static List<SearchResultItemExtraField> BuildElementHitFields(workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument searcherDocument)
            {
                List<SearchResultItemExtraField> fields = new List<SearchResultItemExtraField>();

                fields.AddRange(GetExtraFieldsElement(searcherDocument.Fields));

                foreach (var item in elementFieldDescriptions.Where(p => p.Value.Source == DocumentFieldSource.Hit))
                {
                    // Uses item.Value.Field, which for a table keyed by the same field matches the
                    // key used by the List-sourced path.
                    fields.Add(new SearchResultItemExtraField() { ElementField = item.Value.Field, Value = item.Value.Get(searcherDocument) });
                }
                return fields;
            }
            /// <summary>
            /// Mail hits combine List-sourced values from DocProps with Hit-sourced values from the
            /// delegates, in that order.
            /// </summary>
            internal static List<SearchResultItemExtraField> BuildMailHitFields(workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument searcherDocument)
            {
                List<SearchResultItemExtraField> fields = new List<SearchResultItemExtraField>();

                fields.AddRange(GetExtraFieldsMailDocument(searcherDocument.DocProps));

                foreach (var item in mailFieldDescriptions.Where(p => p.Value.Source == DocumentFieldSource.Hit))
                {
                    fields.Add(new SearchResultItemExtraField() { MailField = item.Value.Field, Value = item.Value.Get(searcherDocument) });
                }
                return fields;
            }

            /// <summary>
            /// Returns a new list of the description keys, including both List and Hit entries;
            /// changing the list does not touch the table.
            /// </summary>
            public static List<DocumentField> GetDocumentFields()
            {
                return documentFieldDescriptions.Keys.ToList();
            }

            /// <summary>
            /// Returns a copy of the element description keys, covering both sources.
            /// </summary>
            public static List<ElementField> GetElementFields()
            {
                return elementFieldDescriptions.Keys.ToList();
            }
        }
    }
}
