using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// The columns of a document or folder list (SchemaRetriever): an ordered map from database
    /// column name to the name the client sees (CommonName). Column names compare without case.
    /// Adding an existing column replaces its common name in place, so the order stays the order
    /// of first addition.
    /// </summary>
    public partial class SchemaMap : IEnumerable<SchemaMapValue>
    {
        public static readonly SchemaMapValue ITEMURI = new SchemaMapValue("itemuri", "ItemUri");
        public static readonly SchemaMapValue EXTENSIONICON = new SchemaMapValue("extensionicon", "ExtensionIcon");
        public static readonly SchemaMapValue ITEM_STATUS = new SchemaMapValue("itemstatus", "ItemStatus");
        public static readonly SchemaMapValue TITLE = new SchemaMapValue("title", "Title");
        public static readonly SchemaMapValue ITEMTITLE = new SchemaMapValue("itemtitle", "ItemTitle");

        private readonly List<SchemaMapValue> values = new List<SchemaMapValue>();

        public SchemaMap(int formatId)
        {
            FormatId = formatId;
        }

        /// <summary>The element format the columns come from.</summary>
        public int FormatId { get; private set; }

        /// <summary>The common name of a column (null when the map lacks it); setting adds or renames the column.</summary>
        public string this[string columnName]
        {
            get { return Find(columnName)?.CommonName; }
            set
            {
                if (string.IsNullOrEmpty(columnName)) throw new ArgumentException("A column name is needed.", nameof(columnName));
                int i = IndexOf(columnName);
                var v = new SchemaMapValue(columnName, value);
                if (i >= 0) values[i] = v; else values.Add(v);
            }
        }

        /// <summary>A field column: the field's name in lower case is the column name.</summary>
        public string this[Enum field]
        {
            get { return this[ColumnOf(field)]; }
            set { this[ColumnOf(field)] = value; }
        }

        /// <summary>The common name this map gives a well-known column.</summary>
        public string this[SchemaMapValue column]
        {
            get { return column == null ? null : this[column.ColumnName]; }
        }

        /// <summary>Adds a well-known column with its default common name (keeps a name already set).</summary>
        public SchemaMap Add(SchemaMapValue column)
        {
            if (column == null) throw new ArgumentNullException(nameof(column));
            if (IndexOf(column.ColumnName) < 0) values.Add(column);
            return this;
        }

        public SchemaMap Remove(SchemaMapValue column)
        {
            if (column != null)
            {
                int i = IndexOf(column.ColumnName);
                if (i >= 0) values.RemoveAt(i);
            }
            return this;
        }

        public bool ContainsColumn(SchemaMapValue column)
        {
            return column != null && IndexOf(column.ColumnName) >= 0;
        }

        /// <summary>The column names shown under the given common name (case-insensitive).</summary>
        public IEnumerable<string> FindColumnNames(string commonName)
        {
            return values.Where(v => string.Equals(v.CommonName, commonName, StringComparison.OrdinalIgnoreCase)).Select(v => v.ColumnName).ToList();
        }

        public IEnumerator<SchemaMapValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private SchemaMapValue Find(string columnName)
        {
            int i = IndexOf(columnName);
            return i < 0 ? null : values[i];
        }

        private int IndexOf(string columnName)
        {
            return values.FindIndex(v => string.Equals(v.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        }

        private static string ColumnOf(Enum field)
        {
            if (field == null) throw new ArgumentNullException(nameof(field));
            return field.ToString().ToLowerInvariant();
        }
    }

    /// <summary>One column of a SchemaMap.</summary>
    public partial class SchemaMapValue
    {
        public SchemaMapValue(string columnName, string commonName)
        {
            ColumnName = columnName;
            CommonName = commonName;
        }

        public string ColumnName { get; private set; }

        public string CommonName { get; private set; }

        /// <summary>True when both name the same column (case-insensitive).</summary>
        public bool EqualsColumn(SchemaMapValue other)
        {
            return other != null && string.Equals(ColumnName, other.ColumnName, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return ColumnName + "=" + CommonName;
        }
    }
}
