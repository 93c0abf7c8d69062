/*
 * Describes how values in full-text search hits are typed and read before they go back to the
 * client. Three static tables map document, element and mail field identifiers to descriptions
 * that hold the target CLR type and, for flag fields, ReadFlagValue as a reader over the whole
 * hit. The tables are built once when the class is first used and shared by every call. Each value
 * lookup follows one path: find the first FTProperty in the hit's property list whose name
 * matches, then pass the list, that property and the name to TryGetProperty, which yields the
 * value and a message. TryGetFieldValue picks the name or alternate-name route by FieldType.
 */
using log4net;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Usr = Nornenia.Unify.WCF.UserConstants;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        public static partial class HitConverter
        {
            /// <summary>
            /// Document field table, in which each key is paired with a description built from the
            /// same key, so a lookup always returns a description for the field it was looked up
            /// by. Keys cast from bare integers are used as they stand, but they must differ from
            /// every named member's value. The collection initializer calls Add, which throws
            /// ArgumentException on a duplicate key, and the failure then surfaces as a
            /// TypeInitializationException on first use of HitConverter. DocumentKind is declared
            /// bool and carries ReadFlagValue, so its value is computed from the hit by that
            /// method.
            /// </summary>
            private static Dictionary<DocumentField, DocumentFieldDescription> documentFieldDescriptions =
                new Dictionary<DocumentField, DocumentFieldDescription>
                {
                    // DocumentField enum containing all Properties of Nornenia Document that are returned to client
                    { DocumentField.DocId, new DocumentFieldDescription(DocumentField.DocId, typeof(long)) },
                    { DocumentField.Name, new DocumentFieldDescription(DocumentField.Name, typeof(string)) },
                    { DocumentField.Created, new DocumentFieldDescription(DocumentField.Created, typeof(DateTime)) },
                    { DocumentField.CreatedBy, new DocumentFieldDescription(DocumentField.CreatedBy, typeof(string)) },
                    { DocumentField.IdoDeadLine, new DocumentFieldDescription(DocumentField.IdoDeadLine, typeof(string)) },
                    { DocumentField.OrigDocNr, new DocumentFieldDescription(DocumentField.OrigDocNr, typeof(string)) },
                    { DocumentField.OriginalDocId, new DocumentFieldDescription(DocumentField.OriginalDocId, typeof(long)) },
                    { DocumentField.Modified, new DocumentFieldDescription(DocumentField.Modified, typeof(DateTime)) },
                    { DocumentField.Summary, new DocumentFieldDescription(DocumentField.Summary, typeof(string)) },
                    { DocumentField.PhysicalReference, new DocumentFieldDescription(DocumentField.PhysicalReference, typeof(string)) },
                    { DocumentField.DocumentKind, new DocumentFieldDescription(DocumentField.DocumentKind, typeof(bool), ReadFlagValue) },
                    { DocumentField.ProcessningTime, new DocumentFieldDescription(DocumentField.ProcessningTime, typeof(string)) },
                    { DocumentField.Folder, new DocumentFieldDescription(DocumentField.Folder, typeof(string)) },
                    { DocumentField.OriginalPrintingCopy, new DocumentFieldDescription(DocumentField.OriginalPrintingCopy, typeof(string)) },
                    { (DocumentField)17, new DocumentFieldDescription((DocumentField)17, typeof(string)) },
                    { (DocumentField)19, new DocumentFieldDescription((DocumentField)19, typeof(long)) },
                    { (DocumentField)22, new DocumentFieldDescription((DocumentField)22, typeof(string)) },
                    { (DocumentField)23, new DocumentFieldDescription((DocumentField)23, typeof(long)) },
                    { (DocumentField)24, new DocumentFieldDescription((DocumentField)24, typeof(string)) },
                    { (DocumentField)25, new DocumentFieldDescription((DocumentField)25, typeof(string)) },
                    { (DocumentField)26, new DocumentFieldDescription((DocumentField)26, typeof(string)) },
                    { (DocumentField)27, new DocumentFieldDescription((DocumentField)27, typeof(string)) },
                    { (DocumentField)28, new DocumentFieldDescription((DocumentField)28, typeof(string)) },
                    { (DocumentField)29, new DocumentFieldDescription((DocumentField)29, typeof(string)) },
                    { (DocumentField)30, new DocumentFieldDescription((DocumentField)30, typeof(string)) },
                    { (DocumentField)31, new DocumentFieldDescription((DocumentField)31, typeof(string)) },
                    { (DocumentField)32, new DocumentFieldDescription((DocumentField)32, typeof(string)) },
                    { (DocumentField)33, new DocumentFieldDescription((DocumentField)33, typeof(string)) },
                    { (DocumentField)34, new DocumentFieldDescription((DocumentField)34, typeof(string)) },
                    { (DocumentField)35, new DocumentFieldDescription((DocumentField)35, typeof(string)) },
                    { (DocumentField)36, new DocumentFieldDescription((DocumentField)36, typeof(string)) },
                    { (DocumentField)37, new DocumentFieldDescription((DocumentField)37, typeof(string)) },
                    { (DocumentField)38, new DocumentFieldDescription((DocumentField)38, typeof(string)) },
                    { (DocumentField)39, new DocumentFieldDescription((DocumentField)39, typeof(double)) },
                    { (DocumentField)40, new DocumentFieldDescription((DocumentField)40, typeof(double)) },
                    { (DocumentField)41, new DocumentFieldDescription((DocumentField)41, typeof(double)) },
                    { (DocumentField)42, new DocumentFieldDescription((DocumentField)42, typeof(double)) },
                    { (DocumentField)43, new DocumentFieldDescription((DocumentField)43, typeof(double)) },
                    { (DocumentField)44, new DocumentFieldDescription((DocumentField)44, typeof(double)) },
                    { (DocumentField)45, new DocumentFieldDescription((DocumentField)45, typeof(double)) },
                    { (DocumentField)46, new DocumentFieldDescription((DocumentField)46, typeof(double)) },
                    { (DocumentField)47, new DocumentFieldDescription((DocumentField)47, typeof(double)) },
                    { (DocumentField)48, new DocumentFieldDescription((DocumentField)48, typeof(double)) },
                    { (DocumentField)49, new DocumentFieldDescription((DocumentField)49, typeof(double)) },
                    { (DocumentField)50, new DocumentFieldDescription((DocumentField)50, typeof(double)) },
                    { (DocumentField)51, new DocumentFieldDescription((DocumentField)51, typeof(double)) },
                    { (DocumentField)52, new DocumentFieldDescription((DocumentField)52, typeof(double)) },
                    { (DocumentField)53, new DocumentFieldDescription((DocumentField)53, typeof(double)) },
                    { DocumentField.ToDate, new DocumentFieldDescription(DocumentField.ToDate, typeof(DateTime)) },
                    { DocumentField.FromDate, new DocumentFieldDescription(DocumentField.FromDate, typeof(DateTime)) },
                    { DocumentField.RegDate, new DocumentFieldDescription(DocumentField.RegDate, typeof(DateTime)) },
                    { DocumentField.YearEnd, new DocumentFieldDescription(DocumentField.YearEnd, typeof(DateTime)) },
                    { DocumentField.DocumentDate, new DocumentFieldDescription(DocumentField.DocumentDate, typeof(DateTime)) },
                    { DocumentField.CompleteDate, new DocumentFieldDescription(DocumentField.CompleteDate, typeof(DateTime)) },
                    { DocumentField.AssociatedDocDate, new DocumentFieldDescription(DocumentField.AssociatedDocDate, typeof(DateTime)) },
                    { DocumentField.DeadLineDate, new DocumentFieldDescription(DocumentField.DeadLineDate, typeof(DateTime)) },
                    { DocumentField.DestructApprovalDate, new DocumentFieldDescription(DocumentField.DestructApprovalDate, typeof(DateTime)) },
                    { DocumentField.DestructTransferDate, new DocumentFieldDescription(DocumentField.DestructTransferDate, typeof(DateTime)) },
                    { DocumentField.AssociatedDocNr, new DocumentFieldDescription(DocumentField.AssociatedDocNr, typeof(string)) },
                    { DocumentField.AssociatedDocName, new DocumentFieldDescription(DocumentField.AssociatedDocName, typeof(string)) },
                    { DocumentField.ReferenceSubject, new DocumentFieldDescription(DocumentField.ReferenceSubject, typeof(string)) }
                };

            /// <summary>
            /// Element field table, built like the document table, with the same key in entry and
            /// description and distinct keys required or type initialization throws. Entry order
            /// has no effect on lookups, so the entry for 61 following 62 and 63 changes nothing.
            /// IsDocument reuses ReadFlagValue, so an element hit is flagged true under the same
            /// DOCUMENTTYPEKIND test as a document's DocumentKind. The PAMID and FAMID fields and
            /// ParentId are typed double here, while DocId, BlobId and PartId are long.
            /// </summary>
            private static Dictionary<ElementField, ElementFieldDescription> elementFieldDescriptions =
                new Dictionary<ElementField, ElementFieldDescription>
                {
                    // ElementField enum containing all Properties of Nornenia Element that are returned to client
                    { ElementField.DocId, new ElementFieldDescription(ElementField.DocId, typeof(long)) },
                    { (ElementField)2, new ElementFieldDescription((ElementField)2, typeof(long)) },
                    { ElementField.Name, new ElementFieldDescription(ElementField.Name, typeof(string)) },
                    { ElementField.IsDocument, new ElementFieldDescription(ElementField.IsDocument, typeof(bool), ReadFlagValue) },
                    { (ElementField)5, new ElementFieldDescription((ElementField)5, typeof(string)) },
                    { ElementField.DocDocId, new ElementFieldDescription(ElementField.DocDocId, typeof(long)) },
                    { ElementField.PubDocId, new ElementFieldDescription(ElementField.PubDocId, typeof(long)) },
                    { ElementField.Created, new ElementFieldDescription(ElementField.Created, typeof(DateTime)) },
                    { ElementField.DocModified, new ElementFieldDescription(ElementField.DocModified, typeof(DateTime)) },
                    { ElementField.OriginFileName, new ElementFieldDescription(ElementField.OriginFileName, typeof(string)) },
                    { ElementField.BlobId, new ElementFieldDescription(ElementField.BlobId, typeof(long)) },
                    { ElementField.PartId, new ElementFieldDescription(ElementField.PartId, typeof(long)) },
                    { ElementField.MIMEType, new ElementFieldDescription(ElementField.MIMEType, typeof(string)) },
                    { ElementField.BlobDomain, new ElementFieldDescription(ElementField.BlobDomain, typeof(long)) },
                    { (ElementField)17, new ElementFieldDescription((ElementField)17, typeof(string)) },
                    { (ElementField)18, new ElementFieldDescription((ElementField)18, typeof(string)) },
                    { (ElementField)19, new ElementFieldDescription((ElementField)19, typeof(string)) },
                    { (ElementField)20, new ElementFieldDescription((ElementField)20, typeof(string)) },
                    { (ElementField)21, new ElementFieldDescription((ElementField)21, typeof(string)) },
                    { (ElementField)22, new ElementFieldDescription((ElementField)22, typeof(string)) },
                    { (ElementField)23, new ElementFieldDescription((ElementField)23, typeof(string)) },
                    { (ElementField)24, new ElementFieldDescription((ElementField)24, typeof(string)) },
                    { (ElementField)25, new ElementFieldDescription((ElementField)25, typeof(string)) },
                    { (ElementField)26, new ElementFieldDescription((ElementField)26, typeof(string)) },
                    { (ElementField)27, new ElementFieldDescription((ElementField)27, typeof(string)) },
                    { (ElementField)28, new ElementFieldDescription((ElementField)28, typeof(string)) },
                    { (ElementField)29, new ElementFieldDescription((ElementField)29, typeof(string)) },
                    { (ElementField)30, new ElementFieldDescription((ElementField)30, typeof(string)) },
                    { (ElementField)31, new ElementFieldDescription((ElementField)31, typeof(string)) },
                    { ElementField.PAMID, new ElementFieldDescription(ElementField.PAMID, typeof(double)) },
                    { ElementField.FAMID, new ElementFieldDescription(ElementField.FAMID, typeof(double)) },
                    { ElementField.DocFAMID, new ElementFieldDescription(ElementField.DocFAMID, typeof(double)) },
                    { ElementField.DocPAMID, new ElementFieldDescription(ElementField.DocPAMID, typeof(double)) },
                    { ElementField.PubPAMID, new ElementFieldDescription(ElementField.PubPAMID, typeof(double)) },
                    { ElementField.PubFAMID, new ElementFieldDescription(ElementField.PubFAMID, typeof(double)) },
                    { ElementField.PartFAMID, new ElementFieldDescription(ElementField.PartFAMID, typeof(double)) },
                    { ElementField.PartPAMID, new ElementFieldDescription(ElementField.PartPAMID, typeof(double)) },
                    { ElementField.DocPartFAMID, new ElementFieldDescription(ElementField.DocPartFAMID, typeof(double)) },
                    { ElementField.DocPartPAMID, new ElementFieldDescription(ElementField.DocPartPAMID, typeof(double)) },
                    { ElementField.OrigDocFAMID, new ElementFieldDescription(ElementField.OrigDocFAMID, typeof(double)) },
                    { ElementField.OrigDocPAMID, new ElementFieldDescription(ElementField.OrigDocPAMID, typeof(double)) },
                    { ElementField.OrigPartFAMID, new ElementFieldDescription(ElementField.OrigPartFAMID, typeof(double)) },
                    { ElementField.OrigPartPAMID, new ElementFieldDescription(ElementField.OrigPartPAMID, typeof(double)) },
                    { ElementField.ParentId, new ElementFieldDescription(ElementField.ParentId, typeof(double)) },
                    { (ElementField)47, new ElementFieldDescription((ElementField)47, typeof(DateTime)) },
                    { (ElementField)48, new ElementFieldDescription((ElementField)48, typeof(DateTime)) },
                    { (ElementField)49, new ElementFieldDescription((ElementField)49, typeof(DateTime)) },
                    { (ElementField)50, new ElementFieldDescription((ElementField)50, typeof(DateTime)) },
                    { (ElementField)51, new ElementFieldDescription((ElementField)51, typeof(DateTime)) },
                    { (ElementField)52, new ElementFieldDescription((ElementField)52, typeof(DateTime)) },
                    { (ElementField)53, new ElementFieldDescription((ElementField)53, typeof(DateTime)) },
                    { (ElementField)54, new ElementFieldDescription((ElementField)54, typeof(DateTime)) },
                    { (ElementField)55, new ElementFieldDescription((ElementField)55, typeof(DateTime)) },
                    { (ElementField)56, new ElementFieldDescription((ElementField)56, typeof(DateTime)) },
                    { (ElementField)57, new ElementFieldDescription((ElementField)57, typeof(string)) },
                    { (ElementField)62, new ElementFieldDescription((ElementField)62, typeof(long)) },
                    { (ElementField)63, new ElementFieldDescription((ElementField)63, typeof(string)) },
                    { (ElementField)61, new ElementFieldDescription((ElementField)61, typeof(string)) }
                };

            /// <summary>
            /// Mail field table, with the same duplicate-key rule as the other two tables. The
            /// time-zone correction bounds are typed long and the check-in and creation dates are
            /// typed DateTime. No mail entry supplies a reader delegate.
            /// </summary>
            private static Dictionary<MailField, MailFieldDescription> mailFieldDescriptions = new Dictionary<MailField, MailFieldDescription>
            {
                // MailField enum containing all Properties of Mails that are returned to client
                {MailField.MailCheckInDate, new MailFieldDescription(MailField.MailCheckInDate, typeof(DateTime)) },
                {MailField.MailDocCreateDate, new MailFieldDescription(MailField.MailDocCreateDate, typeof(DateTime)) },
                {(MailField)3, new MailFieldDescription((MailField)3, typeof(string)) },
                {(MailField)4, new MailFieldDescription((MailField)4, typeof(string)) },
                {(MailField)5, new MailFieldDescription((MailField)5, typeof(string)) },
                {(MailField)6, new MailFieldDescription((MailField)6, typeof(string)) },
                {(MailField)7, new MailFieldDescription((MailField)7, typeof(string)) },
                {MailField.TimeZoneCorrHourMin, new MailFieldDescription(MailField.TimeZoneCorrHourMin, typeof(long)) },
                {MailField.TimeZoneCorrHourMax, new MailFieldDescription(MailField.TimeZoneCorrHourMax, typeof(long)) },
                {MailField.CheckInDate, new MailFieldDescription(MailField.CheckInDate, typeof(DateTime)) }
            };

            /// <summary>
            /// Reader for flag fields. It returns a boxed bool that is true only when the hit's
            /// DOCUMENTTYPEKIND property is found and equals "vStore". The comparison goes through
            /// object.Equals, which for a string value is ordinal and case-sensitive, so "vStore"
            /// gives true, while "vstore", " vStore" or any other text gives false. A hit that
            /// lacks the property also gives false after its message is logged, so the result alone
            /// does not tell a missing kind from a different kind.
            /// </summary>
            private static object ReadFlagValue(workplace.searchboxmodule.NorneniaFTSearchService.SearcherDocument f)
            {
                // The lookup runs with T = string over f.Fields, and the out value is inspected
                // only when the lookup reports success.
                if (GetValueFromPropertiesNORNENIA<string>(f.Fields, Usr.DocArchive.DOCUMENTTYPEKIND, out object value, out string msg))
                {
                    // Equals dispatches on the runtime type of value, so a value that is not a
                    // string never matches the literal.
                    if (value.Equals("vStore"))
                    {
                        return true; //means that this doc is datasource doc
                    }
                }
                else
                {
                    // A failed lookup is logged at debug level only and then falls through to
                    // false, so a missing kind property does not stop hit conversion.
                    log.Debug(msg);
                }
                // Reached both when the lookup failed and when it succeeded with any value other
                // than "vStore".
                return false;
            }

            /// <summary>
            /// Chooses the lookup route from fieldType: DocumentField goes by name, and every other
            /// FieldType value goes by alternate name. Both routes return TryGetProperty's result,
            /// and value and msg are passed straight through to the caller.
            /// </summary>
            private static bool TryGetFieldValue<T>(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list, string name, FieldType fieldType, out object value, out string msg)
            {
                // Only the DocumentField member selects the by-name route.
                if (fieldType == FieldType.DocumentField) 
                {
                    return TryGetValueByName<T>(list, name, out value, out msg);
                }
                else
                {
                    // Covers every FieldType value other than DocumentField.
                    return TryGetValueByAlternateName<T>(list, name, out value, out msg);
                }
            }

            /// <summary>
            /// Finds the first property whose name equals name exactly and delegates to
            /// TryGetProperty. String == is ordinal and case-sensitive, and when names repeat in
            /// the list only the earliest entry counts. A null list makes FirstOrDefault throw
            /// ArgumentNullException before TryGetProperty is reached.
            /// </summary>
            private static bool TryGetValueByName<T>(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list, string name, out object value, out string msg)
            {
                // With no match, FirstOrDefault yields the default for FTProperty, and that
                // default is what TryGetProperty receives.
                var prop = list.FirstOrDefault(i => i.name == name);
                // T plays no part in the search and is forwarded only to TryGetProperty.
                return TryGetProperty<T>(list, prop, name, out value, out msg);
            }

            /// <summary>
            /// Alternate-name route: it compares each property's name with the given name, the
            /// first match wins, and the outcome comes from TryGetProperty in the same way as in
            /// the by-name route.
            /// </summary>
            private static bool TryGetValueByAlternateName<T>(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list, string name, out object value, out string msg)
            {
                // As in the by-name route, a null list throws here, and duplicate names resolve to
                // the earliest entry.
                var prop = list.FirstOrDefault(i => i.name == name);
                return TryGetProperty<T>(list, prop, name, out value, out msg);
            }

            /// <summary>
            /// Public entry point that uses the same lookup as the private helpers: it finds the
            /// first property with an exactly equal name, and TryGetProperty then decides success,
            /// value and msg. ReadFlagValue calls it with T = string and name DOCUMENTTYPEKIND over
            /// a hit's Fields.
            /// </summary>
            public static bool GetValueFromPropertiesNORNENIA<T>(List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> list, string name, out object value, out string msg)
            {
                // Matching is by exact name, so a property named differently only in letter case
                // is not found.
                var prop = list.FirstOrDefault(i => i.name == name);
                // Returns TryGetProperty's bool unchanged. ReadFlagValue treats false as a cue to
                // log msg and fall back to false.
                return TryGetProperty<T>(list, prop, name, out value, out msg);
            }
        }
    }
}
