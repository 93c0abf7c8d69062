using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using static Nornenia.DB.DBAccess;

namespace Nornenia.DB
{
    /// <summary>
    /// Describes one table. A derived class declares one public <see cref="ColumnInfo"/> field per column. Fields left
    /// null get a column named like the field; with a connection, the columns' types and sizes are read from the
    /// database's INFORMATION_SCHEMA (a table that is not there leaves the declared or untyped columns).
    /// </summary>
    public abstract partial class NorneniaDBTableInfo
    {
        private List<ColumnInfo> _columns;

        /// <summary>Columns that the table holds beyond the declared ones (e.g. configured custom columns).</summary>
        public List<ColumnInfo> additionalColumns = new List<ColumnInfo>();

        protected NorneniaDBTableInfo()
        {
        }

        protected NorneniaDBTableInfo(string fullName)
        {
            TableName = fullName;
        }

        protected NorneniaDBTableInfo(string fullName, NorneniaDBConnection dbConn)
        {
            TableName = fullName;
            if (dbConn != null)
                ReadTableDefinition(dbConn, dbConn.Transaction);
        }

        /// <summary>The table name as used in SQL, with schema (e.g. <c>nornenia.NORNENIA_ACLREF</c>).</summary>
        public string TableName { get; protected set; }

        /// <summary>Same as <see cref="TableName"/>.</summary>
        public string FullName => TableName;

        /// <summary>The schema part of the name, or empty.</summary>
        public string Schema
        {
            get
            {
                SplitObjectName(TableName, out string schema, out string name);
                return schema;
            }
        }

        /// <summary>The table name without schema.</summary>
        public string Name
        {
            get
            {
                SplitObjectName(TableName, out string schema, out string name);
                return name;
            }
        }

        /// <summary>The declared columns (public ColumnInfo fields), in declaration order.</summary>
        public IReadOnlyList<ColumnInfo> Columns
        {
            get
            {
                if (_columns == null)
                    _columns = CollectColumns();
                return _columns;
            }
        }

        public ColumnInfo this[string columnName] =>
            Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));

        private List<ColumnInfo> CollectColumns()
        {
            List<ColumnInfo> columns = new List<ColumnInfo>();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.FieldType != typeof(ColumnInfo))
                    continue;
                ColumnInfo col = (ColumnInfo)field.GetValue(this);
                if (col == null)
                {
                    col = new ColumnInfo(field.Name);
                    field.SetValue(this, col);
                }
                col.Table = this;
                columns.Add(col);
            }
            return columns;
        }

        /// <summary>
        /// Reads the types and sizes of the declared columns from INFORMATION_SCHEMA.COLUMNS, and the table's other
        /// columns into <see cref="additionalColumns"/>; returns false when the table is not there.
        /// </summary>
        public bool ReadTableDefinition(NorneniaDBConnection dbConn, IDbTransaction trans)
        {
            bool found = false;
            using (NorneniaDBCommand cmd = dbConn.CreateCommand(trans))
            {
                string table = cmd.AddParameterIn("table_name", DbType.String, Name.Trim('[', ']', '"'));
                string sql = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE UPPER(TABLE_NAME) = UPPER(" + table + ")";
                if (!string.IsNullOrEmpty(Schema))
                    sql += " AND UPPER(TABLE_SCHEMA) = UPPER(" + cmd.AddParameterIn("table_schema", DbType.String, Schema.Trim('[', ']', '"')) + ")";
                cmd.CommandText = sql;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        found = true;
                        string name = reader.ConvertValue<string>(0);
                        ColumnInfo col = this[name] ?? additionalColumns.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (col == null)
                            additionalColumns.Add(col = new ColumnInfo(name) { Table = this });
                        col.TypeName = reader.ConvertValue<string>(1);
                        int charLength = reader.ConvertValue<int>(2, 0);
                        int precision = reader.ConvertValue<int>(3, 0);
                        if (charLength != 0)
                        {
                            col.LenType = LenType.Len1;
                            col.Len1 = charLength;
                        }
                        else if (GetColumnDataType(dbConn.TypeOfDb, col.TypeName) == FieldType.Numeric || GetColumnDataType(dbConn.TypeOfDb, col.TypeName) == FieldType.Decimal)
                        {
                            col.LenType = LenType.Len2;
                            col.Len1 = precision;
                            col.Len2 = reader.ConvertValue<int>(4, 0);
                        }
                        col.Nullable = string.Equals(reader.ConvertValue<string>(5), "YES", StringComparison.OrdinalIgnoreCase);
                        col.DataType = GetColumnDbType(dbConn.TypeOfDb, col.TypeName);
                    }
                }
            }
            return found;
        }

        public override string ToString() => TableName;
    }
}
