/*
 * Applies JSON Patch operations to a document's field values, which are held as a string-keyed
 * dictionary. Each operation resolves its path, such as "/Title", to field settings from the
 * element format, then casts the target object to that dictionary. It has the field parser turn
 * the incoming value into the field's value and lets AccessGuard decide whether the write may
 * proceed. Only then does it store the value under the field's common name. Move and Copy resolve
 * operation.from the same way, as a second field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inPoint.Common.HierarchyItemUtils;
using inPoint.Core.API.Shared;
using inPoint.Utils;
using Microsoft.AspNetCore.JsonPatch.Adapters;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Docs {
    public class DocsAdapter : IObjectAdapterEx {
        /// <summary>
        /// Format against which every path segment is looked up as a field name.
        /// </summary>
        private readonly ElementFormat mElementFormat;
        /// <summary>
        /// Used both to find field settings by name and to parse raw patch values into field
        /// values, including the write permission.
        /// </summary>
        private readonly IDocumentFieldParser mElementFieldParser;

        public DocsAdapter(HierarchyDocument element, ElementFormat format, IDocumentFieldParser elementFieldParser) {
            this.mElementFormat = format ?? throw new ArgumentNullException(nameof(format));
            this.mElementFieldParser = elementFieldParser ?? throw new ArgumentNullException(nameof(elementFieldParser));
        }

        /// <summary>
        /// Parses operation.value with the field's rules and compares it with the stored value
        /// through IsEqual. A mismatch throws CheckFailedException carrying the path, the supplied
        /// raw value and the stored value. No AccessGuard runs here because nothing is written.
        /// </summary>
        public void Test(Operation operation, object objectToApplyTo) {
            var (fieldSettings, values) = this.TestSetup(operation, objectToApplyTo);

            var result = this.mElementFieldParser.Parse(fieldSettings.Field, fieldSettings.CommonName, operation.value);
            
            var value = GetValue(values, (fieldSettings));
            if (value.IsEqual(result.Value))
                return;
            
            throw new CheckFailedException(operation.path, operation.value, value);
        }

        private string ValueToString(object value, object expectedValue) {
            if (value == null)
                return value.FormatValue();
            if (Equals(value?.GetType(), expectedValue?.GetType()))
                return value.FormatValue();
            return $"{value.FormatValue()} (Type {value.GetType()})";
        }

        public void Add(Operation operation, object objectToApplyTo) {
            var (fieldSettings, values) = this.TestSetup(operation, objectToApplyTo);

            var result = this.mElementFieldParser.Parse(fieldSettings.Field, fieldSettings.CommonName, operation.value);

            AccessGuard(operation, fieldSettings, GetValue(values, fieldSettings), result);

            // Writes whether or not the key already exists, so Add behaves the same as Replace
            // here.
            values[fieldSettings.CommonName] = result.Value;
        }

        public void Copy(Operation operation, object objectToApplyTo) {
            var (fieldSettings, values) = this.TestSetup(operation, objectToApplyTo);

            var fromFieldSettings = this.GetFieldSettingsFromFormat(operation, operation.from, this.mElementFormat);

            // The source value is parsed with the destination field's settings, so the guard
            // judges writability against the destination field.
            var result = this.mElementFieldParser.Parse( fieldSettings.Field, fieldSettings.CommonName, GetValue(values, fromFieldSettings));

            AccessGuard(operation, fieldSettings, GetValue(values, fieldSettings), result);

            values[fieldSettings.CommonName] = GetValue(values, fromFieldSettings);
        }

        public void Move(Operation operation, object objectToApplyTo) {
            var (fieldSettings, values) = this.TestSetup(operation, objectToApplyTo);

            var fromFieldSettings = this.GetFieldSettingsFromFormat(operation, operation.from, this.mElementFormat);

            var fieldValue = GetValue(values, fieldSettings);
            var fromFieldValue = GetValue(values, fromFieldSettings);

            var result = this.mElementFieldParser.Parse(fieldSettings.Field, fieldSettings.CommonName, fromFieldValue);
            AccessGuard(operation, fieldSettings, fieldValue, result);
            
            // Parsing null for the source field lets the guard check whether clearing the source
            // is permitted. Both guards run before either write, so a rejected move leaves the
            // dictionary unchanged.
            var resultFrom = this.mElementFieldParser.Parse(fromFieldSettings.Field, fromFieldSettings.CommonName, null);
            AccessGuard(operation, fromFieldSettings, fromFieldValue, resultFrom);
            
            values[fieldSettings.CommonName] = fromFieldValue;
            values[fromFieldSettings.CommonName] = null;
        }

        public void Remove(Operation operation, object objectToApplyTo) {
            var (fieldSettings, values) = this.TestSetup(operation, objectToApplyTo);
            
            var result = this.mElementFieldParser.Parse(fieldSettings.Field, fieldSettings.CommonName, null);
            
            AccessGuard(operation, fieldSettings, GetValue(values, fieldSettings), result);
            
            values[fieldSettings.CommonName] = null;
        }

        public void Replace(Operation operation, object objectToApplyTo) {
            var (fieldSettings, values) = this.TestSetup(operation, objectToApplyTo);
            
            var result = this.mElementFieldParser.Parse(fieldSettings.Field, fieldSettings.CommonName, operation.value);
            
            AccessGuard(operation, fieldSettings, GetValue(values, fieldSettings), result);
            
            values[fieldSettings.CommonName] = result.Value;
        }

        private static object GetValue(IDictionary<string, object> values, DocumentFieldViewSettings fieldSettings) {
            return values.GetOrDefault(fieldSettings.CommonName);
        }

        /// <summary>
        /// A writable result always passes. A non-writable result passes only when its value equals
        /// the current one. For example, a read-only field holding 5 accepts a parsed 5 and rejects
        /// a parsed 7. Equals compares boxed values by value, so 5 against 5 passes.
        /// </summary>
        private static void AccessGuard(Operation operation, DocumentFieldViewSettings fieldSettings, object oldValue, FieldResult result) {
            if (result.CanWrite)
                return;

            if (!Equals(oldValue, result.Value))
                throw new AccessFailedException(operation.path,
                    "You cannot set the value to another non-default value. Field: " + fieldSettings.CommonName + ".");
        }

        /// <summary>
        /// The field is resolved before the cast, so a bad path is reported ahead of a wrong target
        /// type. An InvalidCastException is rewrapped to name the actual object type.
        /// </summary>
        private (DocumentFieldViewSettings, IDictionary<string, object>) TestSetup(Operation operation, object objectToApplyTo) {
            var fieldSettings = this.GetFieldSettingsFromFormat(operation, operation.path, this.mElementFormat);
            try {
                return (fieldSettings, (IDictionary<string, object>)objectToApplyTo);
            } catch (Exception e) {
                throw new InvalidOperationException(
                    "The operation can only be run within a HierarchyDocument context. " +
                    string.Format("The current object is: {0}.", objectToApplyTo?.GetType()),
                    e);
            }
        }
        /// <summary>
        /// Only a single-segment path is accepted. "/Title" splits into ["", "Title"] and yields
        /// "Title". "Title" or "/a/b" give one or three parts and are rejected. A null path becomes
        /// empty, splits into [""] and is rejected as well.
        /// </summary>
        private DocumentFieldViewSettings GetFieldSettingsFromFormat(Operation operation, string path, ElementFormat format) {
            var address = (path ?? string.Empty).Split('/');
            var fieldName = address.Length == 2 ? address[1] : null;

            if (fieldName == null)
                throw ObjectAdapterException.CreatePathIsInvalid(operation, "Invalid field path: " + path.FormatValue() + ". Field name is null.");

            // A name not defined in the format returns null here and is reported below as an
            // invalid path.
            var fieldSettings = this.mElementFieldParser.GetSettingsFromName(format, fieldName);

            if (fieldSettings != null)
                return fieldSettings;

            throw ObjectAdapterException.CreatePathIsInvalid(operation,
                "Invalid field path: " + path.FormatValue() +
                ". Field name is not defined within the page format.");
        }
    }
}
