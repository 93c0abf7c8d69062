/*
 * Defines the request body for creating a folder, helpers that read a folder's format id and item
 * URI from a flattened field dictionary, and a JSON Patch object adapter that edits a folder's
 * fields. Each adapter operation first calls GetWriteParameters, which turns the patch path into
 * field view settings through the field parser and the primary format and casts the target to a
 * field dictionary. The operation then parses the incoming value with the field parser, and
 * CheckAccess rejects changes to read-only fields. Values are stored under the field's CommonName.
 */
using inPoint.Core.API.Shared;
using inPoint.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System;
using inPoint.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.JsonPatch.Adapters;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Nornenia.Unify.Common;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.JsonPatch;
using inPoint.Common.HierarchyItemUtils;

namespace inPoint.Core.API.Folders
{
    /// <summary>
    /// Type starts as Entries when the client omits it, while FormatId falls back to zero.
    /// </summary>
    [DebuggerDisplay("Name: {Name}, Type: {Type}, FormatId: {FormatId}, ItemUri: {ItemUri}")]
    public class CreateFolderRequestDTO
    {
        public CreateFolderRequestDTO()
        { }

        [Required]
        public string Name { get; set; }

        [Required]
        public ElementType Type { get; set; } = ElementType.Entries;

        [DefaultValue(0)]
        public int FormatId { get; set; }

        [ItemUriRequired]
        [Required]
        public string ItemUri { get; set; }

        public Dictionary<string, object> Fields { get; set; }

        public override string ToString()
        {
            return
                  $"{nameof(Name)}:{Name.ToStringEx()}, " +
                  $"{nameof(Type)}:{Type.ToStringEx()}, " +
                  $"{nameof(FormatId)}:{FormatId}, " +
                  $"{nameof(ItemUri)}:{ItemUri.ToStringEx()}, " +
                  $"{nameof(Fields)}:{Fields.ToStringEx()}" +
                  "";
        }
    }

    public static class FolderDTOExtensions
    {
        /// <summary>
        /// Lets a caller return a fallback value instead of an exception, and receives a null error
        /// when the key is missing.
        /// </summary>
        public delegate T ErrorHandler<T>(string message, Exception error);

        public static int GetFolderFormatId(this IDictionary<string, object> folderDto, ErrorHandler<int> errorHandler = null)
        {
            // The key is the flattened form Fields["..."], so the dictionary must already hold the
            // field entries at top level under that exact text rather than in a nested Fields map.
            var fieldName = $@"Fields[""{ElementField.Folder_FormatID}""]";
            if (folderDto == null || !folderDto.TryGetValue(fieldName, out var formatId))
            {
                var message = "Folder has no format id: " + fieldName + ".";

                return errorHandler != null
                    ? errorHandler(message, null)
                    : throw new KeyNotFoundException(message);
            }

            // A boxed int is returned directly, and other numeric or string values go through
            // Convert, so a long 42 or the string "42" both give 42.
            if (formatId is int result)
            {
                return result;
            }

            try
            {
                // A stored null converts to 0 rather than failing, while a string such as "abc"
                // throws a FormatException that is wrapped below.
                return Convert.ToInt32(formatId);
            }
            catch (Exception ex)
            {
                var message = $"Folder format id ({fieldName}: {formatId}) is not a number.";

                return errorHandler != null
                    ? errorHandler(message, ex)
                    : throw new Exception(message, ex);
            }
        }

        public static string GetFolderItemUri(this IDictionary<string, object> folderDto, ErrorHandler<string> errorHandler = null)
        {
            var fieldName = $@"Fields[""{ElementField.Folder_ItemID}""]";
            if (folderDto == null || !folderDto.TryGetValue(fieldName, out var itemUri))
            {
                var message = "Folder has no format id: " + fieldName + ".";

                return errorHandler != null
                    ? errorHandler(message, null)
                    : throw new KeyNotFoundException(message);
            }

            // Non-string values are formatted with interpolation, so a number becomes its text and
            // a stored null becomes an empty string.
            switch (itemUri)
            {
                case string result:
                    return result;

                default:
                    return $"{itemUri}";
            }
        }
    }

    public partial class FoldersAdapter : IObjectAdapterEx
    {
        private readonly ElementFormat _primaryFormat;
        private readonly IElementFieldParser _fieldParser;

        public FoldersAdapter(HierarchyElement element, ElementFormat format, IElementFieldParser fieldParser)
        {
            _primaryFormat = format ?? throw new ArgumentNullException(nameof(format));
            _fieldParser = fieldParser ?? throw new ArgumentNullException(nameof(fieldParser));
        }

        /// <summary>
        /// Compares the parsed patch value with the stored one and throws if they differ. It does
        /// not call CheckAccess, so read-only fields can still be tested.
        /// </summary>
        public void Test(Operation operation, object objectToApplyTo)
        {
            var (viewSettings, fields) = GetWriteParameters(operation, objectToApplyTo);

            // The raw patch value is parsed first so that the comparison uses the field's typed
            // value rather than the JSON form.
            var fieldResult = _fieldParser.Parse(viewSettings.Field, viewSettings.CommonName, operation.value);
            var oldValue = GetValue(fields, viewSettings);
            if (oldValue.IsEqual(fieldResult.Value))
                return; // Test succeed

            throw new CheckFailedException(operation.path, operation.value, oldValue);
        }

        private string FormatValue(object value, object secondValue)
        {
            if (value == null) return value.FormatValue();
            if (Equals(value?.GetType(), secondValue?.GetType())) return value.FormatValue();

            return $"{value.FormatValue()} ({value.GetType()})";
        }

        public void Add(Operation operation, object objectToApplyTo)
        {
            var (viewSettings, fields) = GetWriteParameters(operation, objectToApplyTo);

            var fieldResult = _fieldParser.Parse(viewSettings.Field, viewSettings.CommonName, operation.value);
            // The access check compares the current stored value with the parsed new value before
            // anything is written, so a rejected operation leaves the dictionary unchanged.
            CheckAccess(operation, viewSettings, GetValue(fields, viewSettings), fieldResult);
            // Set a new property value
            fields[viewSettings.CommonName] = fieldResult.Value;
        }

        /// <summary>
        /// Copies the source field's current value to the target path. The source path comes from
        /// operation.from and is resolved against the same primary format.
        /// </summary>
        public void Copy(Operation operation, object objectToApplyTo)
        {
            var (viewSettings, fields) = GetWriteParameters(operation, objectToApplyTo);

            var fromViewSettings = GetFieldFormat(operation, operation.from, _primaryFormat);
            var fieldResult = _fieldParser.Parse(viewSettings.Field, viewSettings.ColumnName, GetValue(fields, fromViewSettings));
            CheckAccess(operation, viewSettings, GetValue(fields, viewSettings), fieldResult);
            // Copy field value
            fields[viewSettings.CommonName] = GetValue(fields, fromViewSettings);
        }

        /// <summary>
        /// Both fields must be writable: the destination is checked against the source value it
        /// will receive, and the source is checked against being cleared to null.
        /// </summary>
        public void Move(Operation operation, object objectToApplyTo)
        {
            var (viewSettings, fields) = GetWriteParameters(operation, objectToApplyTo);

            var fromViewSettings = GetFieldFormat(operation, operation.from, _primaryFormat);
            var oldValue = GetValue(fields, viewSettings);
            var newValue = GetValue(fields, fromViewSettings);

            var fieldResult = _fieldParser.Parse(viewSettings.Field, viewSettings.CommonName, newValue);
            CheckAccess(operation, viewSettings, oldValue, fieldResult);

            var fromFieldResult = _fieldParser.Parse(fromViewSettings.Field, fromViewSettings.CommonName, null);
            CheckAccess(operation, fromViewSettings, newValue, fromFieldResult);

            // Set a new property value
            fields[viewSettings.CommonName] = newValue;
            // Reset old value
            fields[fromViewSettings.CommonName] = null;
        }

        /// <summary>
        /// Removing does not delete the key; it stores null so the field stays present in the
        /// dictionary.
        /// </summary>
        public void Remove(Operation operation, object objectToApplyTo)
        {
            var (viewSettings, fields) = GetWriteParameters(operation, objectToApplyTo);

            var fieldResult = _fieldParser.Parse(viewSettings.Field, viewSettings.CommonName, null);
            CheckAccess(operation, viewSettings, GetValue(fields, viewSettings), fieldResult);
            // Reset property value
            fields[viewSettings.CommonName] = null;
        }

        public void Replace(Operation operation, object objectToApplyTo)
        {
            var (viewSettings, fields) = GetWriteParameters(operation, objectToApplyTo);

            var fieldResult = _fieldParser.Parse(viewSettings.Field, viewSettings.CommonName, operation.value);
            CheckAccess(operation, viewSettings, GetValue(fields, viewSettings), fieldResult);
            // Set a new property value
            fields[viewSettings.CommonName] = fieldResult.Value;
        }

        private static object GetValue(IDictionary<string, object> fields, ElementFieldViewSettings viewSettings)
        {
            return fields.GetOrDefault(viewSettings.CommonName);
        }

        /// <summary>
        /// A read-only field still accepts an operation that leaves its value the same. For
        /// example, if the field holds 5, a replace with 5 passes and a replace with 6 throws.
        /// </summary>
        private static void CheckAccess(Operation operation, ElementFieldViewSettings viewSettings, object existedValue, FieldResult fieldResult)
        {
            if (fieldResult.CanWrite)
                return;

            if (Equals(existedValue, fieldResult.Value))
                return;

            throw new AccessFailedException(operation.path, $@"You can't change ""{viewSettings.CommonName}"" field value because it is read only.");
        }

        /// <summary>
        /// Resolves the target field from operation.path and casts the target object to the field
        /// dictionary that every operation reads and writes.
        /// </summary>
        private (ElementFieldViewSettings ViewSettings, IDictionary<string, object> Fields) GetWriteParameters(Operation operation, object objectToApplyTo)
        {
            var viewSettings = GetFieldFormat(operation, operation.path, _primaryFormat);

            try
            {
                // A target that is not a string-to-object dictionary fails this cast, and the
                // exception is rethrown below with the object's type in the message.
                return (viewSettings, (IDictionary<string, object>)objectToApplyTo);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Object is invalid: " + $"{objectToApplyTo?.GetType()}", ex);
            }
        }

        /// <summary>
        /// Accepts only a path with exactly one slash-separated segment after the root. "/Name"
        /// splits into ["", "Name"] and yields "Name", while "/a/b", "Name" or a null path produce
        /// a different part count and are rejected.
        /// </summary>
        private ElementFieldViewSettings GetFieldFormat(Operation operation, string fullFieldName, ElementFormat format)
        {
            var nameParts = (fullFieldName ?? "").Split('/');
            var fieldName = nameParts.Length == 2
                ? nameParts[1]
                : null;

            if (fieldName == null)
                throw ObjectAdapterException.CreatePathIsInvalid(operation, "A field name is expected after slash due to " + $"{fullFieldName.FormatValue()} path is invalid.");

            // Looks the name up in the given format. If no settings are found, the same
            // invalid-path error is thrown as for a malformed path.
            var result = _fieldParser.GetSettingsFromName(format, fieldName);
            if (result != null)
                return result;

            throw ObjectAdapterException.CreatePathIsInvalid(operation, "A field name is expected after slash due to " + $"{fullFieldName.FormatValue()} path is invalid.");
        }
    }
}
