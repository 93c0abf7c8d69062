using System.Data;
using System.Globalization;

namespace Nornenia.DB
{
    /// <summary>
    /// One column of a table (see <see cref="NorneniaDBTableInfo"/>): its name, DbType, the engine's type name and sizes.
    /// <see cref="Len1"/> is the length (Len1 types) or precision (Len2 types), <see cref="Len2"/> the scale.
    /// </summary>
    public partial class ColumnInfo
    {
        public ColumnInfo()
        {
            DataType = DbType.Object;
        }

        public ColumnInfo(string name)
            : this()
        {
            Name = name;
        }

        public ColumnInfo(string name, DbType dataType, string typeName, LenType lenType, int len1, int len2, bool nullable)
        {
            Name = name;
            DataType = dataType;
            TypeName = typeName;
            LenType = lenType;
            Len1 = len1;
            Len2 = len2;
            Nullable = nullable;
        }

        /// <summary>The table that holds the column, when it was declared in a <see cref="NorneniaDBTableInfo"/>.</summary>
        public NorneniaDBTableInfo Table { get; internal set; }

        /// <summary>The column name.</summary>
        public string Name { get; set; }

        /// <summary>The DbType of the column (Object while unknown: the provider then types each value itself).</summary>
        public DbType DataType { get; set; }

        /// <summary>Same as <see cref="DataType"/>.</summary>
        public DbType DbType
        {
            get { return DataType; }
            set { DataType = value; }
        }

        /// <summary>The engine's type name, e.g. <c>varchar</c>.</summary>
        public string TypeName { get; set; }

        /// <summary>Same as <see cref="TypeName"/>.</summary>
        public string Type
        {
            get { return TypeName; }
            set { TypeName = value; }
        }

        /// <summary>Same as <see cref="TypeName"/>.</summary>
        public string SqlDataType
        {
            get { return TypeName; }
            set { TypeName = value; }
        }

        public LenType LenType { get; set; }

        /// <summary>Length (Len1 types) or precision (Len2 types).</summary>
        public int Len1 { get; set; }

        /// <summary>Scale (Len2 types).</summary>
        public int Len2 { get; set; }

        public bool Nullable { get; set; }

        /// <summary>The default value of the column (for ADD COLUMN), or null.</summary>
        public object DefaultValue { get; set; }

        /// <summary>The maximum length of a Len1 column, else 0.</summary>
        public int DataLength => LenType == LenType.Len1 ? Len1 : 0;

        /// <summary>The precision of a Len2 or Precision column, else 0.</summary>
        public int DataPrecision => LenType == LenType.Len2 || LenType == LenType.Precision ? Len1 : 0;

        /// <summary>The scale of a Len2 column, else 0.</summary>
        public int DataScale => LenType == LenType.Len2 ? Len2 : 0;

        /// <summary>The column's type as in a CREATE TABLE, e.g. <c>varchar(50)</c>, <c>numeric(10,0)</c>, <c>int</c>.</summary>
        public string TypeDefinition
        {
            get
            {
                switch (LenType)
                {
                    case LenType.Len1:
                        return string.Format(CultureInfo.InvariantCulture, "{0}({1})", TypeName, Len1 < 0 ? "max" : Len1.ToString(CultureInfo.InvariantCulture));
                    case LenType.Len2:
                        return string.Format(CultureInfo.InvariantCulture, "{0}({1},{2})", TypeName, Len1, Len2);
                    default:
                        return TypeName;
                }
            }
        }

        public override string ToString() => Name;
    }
}
