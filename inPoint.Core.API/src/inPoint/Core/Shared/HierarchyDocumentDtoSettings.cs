/*
 * Keeps a fixed table of create, read, additional-read and update flags for each member of the
 * element and document field enums, and converts between those enum members and the string keys
 * used in hierarchy documents. An enum member becomes a key by putting "$" in front of its name,
 * and TryParseByTypeKey reverses this; it returns false for a bare "$", for keys without the
 * prefix and for a small reserved set of "$" keys. Each flag table is built once, on first use.
 * The ...ForGet, ...ForGetAdditional and ...ForUpdate properties filter a table every time they
 * are enumerated. The Get...ForGetAdditional iterators read the matching values from an element or
 * document by reflection, using keys built the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nornenia.Unify.Common;

namespace inPoint.Core.Shared
{
    public static class HierarchyDocumentDtoSettings
    {
        public const string MarkKey = "@MARK";
        /// <summary>
        /// These are the possible values stored under MarkKey. This class declares them but never
        /// reads them.
        /// </summary>
        public const string MarkValueAdded = "added";
        public const string MarkValueUpdated = "updated";
        public const string MarkValueUnchanged = "unchanged";

        /// <summary>
        /// Holds one field together with four independent flags, and cannot be changed after
        /// construction. The filter properties below select fields by Read, ReadAdditional or
        /// Update. Create is stored, but nothing in this class filters on it.
        /// </summary>
        public class FieldSetting<T>
        {
            private readonly T _field;
            private readonly bool _create;
            private readonly bool _read;
            private readonly bool _readAdditional;
            private readonly bool _update;

            public FieldSetting(T field, bool create, bool read, bool readAdditional, bool update)
            {
                this._field = field;
                this._create = create;
                this._read = read;
                this._readAdditional = readAdditional;
                this._update = update;
            }

            public T Field
            {
                get { return _field; }
            }

            public bool Create
            {
                get { return _create; }
            }

            public bool Read
            {
                get { return _read; }
            }

            public bool ReadAdditional
            {
                get { return _readAdditional; }
            }

            public bool Update
            {
                get { return _update; }
            }
        }

        /// <summary>
        /// Shorthand used by the tables. Any flag not passed defaults to false, although every
        /// table entry here passes all four flags explicitly.
        /// </summary>
        private static FieldSetting<TField> Setting<TField>(TField field, bool create = false, bool read = false, bool readAdditional = false, bool update = false)
        {
            return new FieldSetting<TField>(field, create, read, readAdditional, update);
        }

        /// <summary>
        /// Keys built from view settings are the CommonName unchanged, with no "$" prefix added.
        /// TryParseByTypeKey therefore returns false for such a key unless the name itself starts
        /// with "$".
        /// </summary>
        public static string ToHierarchyDocumentKey(this ElementFieldViewSettings setting)
        {
            return setting.CommonName;
        }

        public static string ToHierarchyDocumentKey(this DocumentFieldViewSettings setting)
        {
            return setting.CommonName;
        }

        /// <summary>
        /// The enum value is formatted after the prefix, so ElementField.Name becomes "$Name". The
        /// ElementField overload of TryParseByTypeKey turns such a key back into the enum value.
        /// </summary>
        public static string ToHierarchyDocumentKey(this ElementField field)
        {
            return string.Format("{0}{1}", ElementTypeKey, field);
        }

        /// <summary>
        /// Document fields use the same scheme, so DocumentField.Version gives "$Version". No parse
        /// overload for DocumentField exists in this class.
        /// </summary>
        public static string ToHierarchyDocumentKey(this DocumentField field)
        {
            return string.Format("{0}{1}", ElementTypeKey, field);
        }

        /// <summary>
        /// Returns true with a parsed field only for a "$" key that names an ElementField member.
        /// It returns false with the default field for a bare "$", a reserved key, a key without
        /// the prefix, or null. It throws for any other "$" key, so callers must be ready for an
        /// exception as well as a false result.
        /// </summary>
        public static bool TryParseByTypeKey(this string hierarchyDocumentKey, out ElementField field)
        {
            // This check must come before the prefix branch. Otherwise "$" would reach
            // Enum.TryParse as an empty string, fail to parse, and throw instead of returning
            // false.
            if (ElementTypeKey.Equals(hierarchyDocumentKey))
            {
                field = default(ElementField);
                return false;
            }

            // A null key makes the null-conditional call yield null, and comparing null with true
            // is false. A null key therefore skips this branch and returns false below instead of
            // throwing.
            if (true == hierarchyDocumentKey?.StartsWith(ElementTypeKey))
            {
                // Reserved keys are compared without regard to case. For example, "$pid" returns
                // false even though PID is an ElementField member, and "$@mark" returns false as
                // well.
                if (AdditionalKeys.Value.Any(cf => string.Equals(hierarchyDocumentKey, cf, StringComparison.InvariantCultureIgnoreCase)))
                {
                    field = default(ElementField);
                    return false;
                }

                // The prefix is removed and the rest is parsed ignoring case, so "$status" yields
                // ElementField.Status. Enum.TryParse also accepts numeric text, so a key such as
                // "$3" parses to the underlying value 3.
                if (Enum.TryParse(hierarchyDocumentKey.Substring(ElementTypeKey.Length), true, out field))
                {
                    return true;
                }

                // Builds the list of every valid key for the error message, for example
                // "$Category,$CheckIn,..." in enum order, using the same formatting as
                // ToHierarchyDocumentKey.
                var elementFields = string.Join(",", Enum.GetValues(typeof(ElementField)).Cast<ElementField>().Select(cf => ToHierarchyDocumentKey(cf)));
                // A "$" key that is neither reserved nor an enum member is treated as an error,
                // not as an unknown key, unlike the plain false results elsewhere in this method.
                throw new ArgumentException($"Value of {hierarchyDocumentKey} is not valid for enum {nameof(ElementField)}. Enum values: {elementFields}");
            }

            // This point is reached for keys without the "$" prefix, such as "Name" or "@MARK",
            // and for null.
            field = default(ElementField);
            return false;
        }

        /// <summary>
        /// This is a constant, so methods and initializers declared before it can use it without
        /// depending on the order of static initialization.
        /// </summary>
        private const string ElementTypeKey = "$";

        /// <summary>
        /// The extra keys are built only on first use and then kept. Each entry gets the "$" prefix
        /// added once.
        /// </summary>
        private static readonly Lazy<string[]> AdditionalKeys = new Lazy<string[]>(() => new[] { nameof(ElementField.PID), nameof(ElementField.SS), MarkKey }.Select(cf => $"{ElementTypeKey}{cf}").ToArray());

        /// <summary>
        /// The flag table for element fields, built by the Lazy factory on the first read of Value
        /// and reused after that; the default Lazy mode runs the factory only once even under
        /// concurrent access. As the table stands, only Archive has read set; Craftsmen, Labels and
        /// Workers have readAdditional set; and no entry sets create or update. Editing a flag here
        /// changes what the filter properties below return.
        /// </summary>
        public static Lazy<FieldSetting<ElementField>[]> Elements = new Lazy<FieldSetting<ElementField>[]>(() => new[]
        {
            Setting(ElementField.Category, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.CheckIn, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.ExpectedReceiptTime, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Craftsmen, create: false, read: false, readAdditional: true, update: false),
            Setting(ElementField.IsAttached, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Labels, create: false, read: false, readAdditional: true, update: false),
            Setting(ElementField.IsEdit, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Manager, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.ManagerPhone, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Mark, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.MarkName, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Name, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Number, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Workers, create: false, read: false, readAdditional: true, update: false),
            Setting(ElementField.OutConnect, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Priority, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Remark, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Responsible, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.ResponsiblePhone, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.SerialNumber, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Status, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.WorkType, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.ID, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.PlanEnd, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.PlanStart, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.FactEnd, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Project, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.SubmissionTime, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.TestDate, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.TestTime, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.DateStart, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Type, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Unit, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UnitCell, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UnitFloor, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UnitRoom, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus1, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus2, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus3, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus4, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus5, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus6, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus7, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus8, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.UserStatus9, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Subs, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.PID, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.SS, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Parent, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Description, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Created, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Modified, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Author, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Archive, create: false, read: true, readAdditional: false, update: false),
            Setting(ElementField.Client, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Text, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.State, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Version, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Editor, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Owner, create: false, read: false, readAdditional: false, update: false),
            Setting(ElementField.Deleted, create: false, read: false, readAdditional: false, update: false),
        });

        /// <summary>
        /// This is a deferred query over the cached table, re-run on each enumeration. With the
        /// current flags it yields only ElementField.Archive.
        /// </summary>
        public static IEnumerable<ElementField> ElementFieldsForGet
        {
            get { return Elements.Value.Where(cf => cf.Read).Select(cf => cf.Field); }
        }

        /// <summary>
        /// With the current flags this yields Craftsmen, Labels and Workers, in table order.
        /// </summary>
        public static IEnumerable<ElementField> ElementFieldsForGetAdditional
        {
            get { return Elements.Value.Where(cf => cf.ReadAdditional).Select(cf => cf.Field); }
        }

        /// <summary>
        /// Produces key and value pairs for additional element data, with the key built by
        /// prefixing "$" to the property name, for example "$Craftsmen". The method is an iterator,
        /// so nothing is read until the caller enumerates it. Each block runs only when the
        /// enumeration reaches it.
        /// </summary>
        public static IEnumerable<(string key, object value)> GetHierarchyElementFieldsForGetAdditional(HierarchyElement ele)
        {
            { // Craftsmen
                // Each block looks the property up by its compile-time name. Renaming the property
                // on HierarchyElement therefore changes both the lookup and the produced key
                // together.
                var typeField = typeof(HierarchyElement);
                var memberPropertyNameField = nameof(HierarchyElement.Craftsmen);
                var prop = typeField.GetProperty(memberPropertyNameField);
                // The value is returned as object, without conversion. A null ele fails here, at
                // enumeration time, because an instance property needs a target.
                yield return ($"{ElementTypeKey}{memberPropertyNameField}", prop.GetValue(ele));
            }
            { // Labels
                var typeField = typeof(HierarchyElement);
                var memberPropertyNameField = nameof(HierarchyElement.Labels);
                var prop = typeField.GetProperty(memberPropertyNameField);
                // Only Craftsmen and Labels are produced here. This method yields exactly these
                // two pairs, in this order.
                yield return ($"{ElementTypeKey}{memberPropertyNameField}", prop.GetValue(ele));
            }
        }

        /// <summary>
        /// As the table stands, no element entry has update set, so this sequence is empty until a
        /// flag is changed.
        /// </summary>
        public static IEnumerable<ElementField> ElementFieldsForUpdate
        {
            get { return Elements.Value.Where(cf => cf.Update).Select(cf => cf.Field); }
        }

        /// <summary>
        /// The flag table for document fields, built lazily in the same way as Elements. Only
        /// Version has read set, only Content has readAdditional set, and no entry sets create or
        /// update.
        /// </summary>
        public static Lazy<FieldSetting<DocumentField>[]> Documents = new Lazy<FieldSetting<DocumentField>[]>(() => new[]
        {
            Setting(DocumentField.Author, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Category, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Content, create: false, read: false, readAdditional: true, update: false),
            Setting(DocumentField.Created, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Description, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.DocumentDate, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.DocumentNumber, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.DocumentOwner, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.DocumentStatus, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.DocumentType, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.EndValid, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Family, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Id, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.InputDate, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.InputNumber, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.InputSource, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.IsBasicConvert, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.IsManual, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.IsPrinted, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.IsSigned, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Language, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.LastUpdate, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.LegalStatus, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Life, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Mode, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Name, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Number, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Patron, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.PID, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Place, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Project, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Protection, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.ProtectionType, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Purpose, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Revisor, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.RevisorFio, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Rights, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.ServiceFormData, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.SourceKind, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.SS, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.StartValid, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.State, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.StructureFormatVersion, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Summary, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.TemplateName, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Type, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User1, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User2, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User3, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User4, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User5, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User6, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User7, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User8, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User9, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User10, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User11, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User12, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User13, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User14, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User15, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.User16, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Version, create: false, read: true, readAdditional: false, update: false),
            Setting(DocumentField.CreationType, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Owner, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Editor, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Modified, create: false, read: false, readAdditional: false, update: false),
            Setting(DocumentField.Deleted, create: false, read: false, readAdditional: false, update: false),
        });

        /// <summary>
        /// Re-evaluated on each enumeration. With the current flags it yields only
        /// DocumentField.Version.
        /// </summary>
        public static IEnumerable<DocumentField> DocumentFieldsForGet
        {
            get { return Documents.Value.Where(cf => cf.Read).Select(cf => cf.Field); }
        }

        /// <summary>
        /// With the current flags this yields only DocumentField.Content.
        /// </summary>
        public static IEnumerable<DocumentField> DocumentFieldsForGetAdditional
        {
            get { return Documents.Value.Where(cf => cf.ReadAdditional).Select(cf => cf.Field); }
        }

        /// <summary>
        /// The document counterpart of the element iterator. It yields a single pair keyed
        /// "$Content" holding the document's Content value, and reads nothing until enumerated.
        /// </summary>
        public static IEnumerable<(string key, object value)> GetHierarchyDocumentFieldsForGetAdditional(HierarchyDocument doc)
        {
            { // Content
                var typeField = typeof(HierarchyDocument);
                var memberPropertyNameField = nameof(HierarchyDocument.Content);
                var prop = typeField.GetProperty(memberPropertyNameField);
                // The value is read by reflection at enumeration time. A null doc fails at this
                // point, not when the method is called.
                yield return ($"{ElementTypeKey}{memberPropertyNameField}", prop.GetValue(doc));
            }
        }

        /// <summary>
        /// A property counts as a model member only if it has no ObsoleteAttribute declared on it
        /// directly.
        /// </summary>
        private static bool GetIsModel(PropertyInfo propertyInfo) => !PropertyIsObsolete(propertyInfo);

        /// <summary>
        /// The same test applied to an enum value, done through the field that declares that
        /// member.
        /// </summary>
        private static bool GetIsModel(Enum value) => !FieldIsObsolete(value);

        private static bool FieldIsObsolete(Enum value)
        {
            // Enum members are public static fields of the enum type, so looking up the field by
            // the value's name finds the declaration that carries any attributes.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            return PropertyIsObsolete(fi);
        }

        private static bool PropertyIsObsolete(MemberInfo item)
        {
            // Inherited attributes are ignored because the inherit flag is false. The member
            // counts as obsolete when at least one ObsoleteAttribute is declared on it directly.
            var attributes = item.GetCustomAttributes(typeof(ObsoleteAttribute), false) as ObsoleteAttribute[];
            return attributes != null && attributes.Length > 0;
        }
    }
}
