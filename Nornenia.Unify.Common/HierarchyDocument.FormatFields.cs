using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Unify.Common
{
    // UnifyWcf reads a document's columns by the names of its format.
    public partial class HierarchyDocument
    {
        /// <summary>
        /// A field named the way the element format names it: the common name, column name or name of one of the
        /// format's document field settings, or else a <see cref="DocumentField"/> name (case ignored). An unknown
        /// name throws KeyNotFoundException.
        /// </summary>
        public object this[string fieldName, ElementFormat format]
        {
            get { return this[ResolveDocumentField(fieldName, format)]; }
            set { this[ResolveDocumentField(fieldName, format)] = value; }
        }

        private static DocumentField ResolveDocumentField(string fieldName, ElementFormat format)
        {
            if (string.IsNullOrEmpty(fieldName))
                throw new ArgumentNullException(nameof(fieldName));
            DocumentFieldViewSettings setting = format?.DocumentFieldViewSettings?.FirstOrDefault(s =>
                string.Equals(s.CommonName, fieldName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.ColumnName, fieldName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.Name, fieldName, StringComparison.OrdinalIgnoreCase));
            if (setting != null)
                return setting.Field;
            DocumentField field;
            if (!int.TryParse(fieldName, out _) && Enum.TryParse(fieldName, true, out field))
                return field;
            throw new KeyNotFoundException(string.Format("Field '{0}' is not part of the document fields of format {1}.", fieldName, format == null ? "(none)" : format.Id.ToString()));
        }
    }
}
