using System.Data;

namespace HierarchyCommon
{
    /// <summary>
    /// The lower-case names under which the
    /// search box reads a repository field, and the lookup roles of a field.
    /// </summary>
    public partial class RepositoryField
    {
        /// <summary>The column name (as ColumnName).</summary>
        public string columnName
        {
            get { return ColumnName; }
        }

        /// <summary>The field name, which is the column name.</summary>
        public string fieldName
        {
            get { return ColumnName; }
        }

        /// <summary>Whether the field is a key column of its repository (as IsPrimaryKey).</summary>
        public bool isMasterKey
        {
            get { return IsPrimaryKey; }
        }

        /// <summary>Whether the field links the rows of a link table to its master table.</summary>
        public bool isLink { get; set; }

        /// <summary>The role of the column in a lookup table (Filter columns are searched).</summary>
        public ColumnFunctionPurpose columnFunctionPurpose { get; set; }

        /// <summary>
        /// The column name as the SQL of a lookup query writes it: quoted with double quotes
        /// (embedded quotes doubled), the quoting that SQL Server, Oracle and PostgreSQL share.
        /// </summary>
        public string TableAndColumnName(IDbCommand cmd)
        {
            return "\"" + (ColumnName ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
