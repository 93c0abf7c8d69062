/*
 * Extends the name/value pair with a column description, which is a DbType plus length, scale and
 * precision, so a value can carry what a database parameter needs. DBNull is a known type, so a
 * DBNull value can pass through data-contract serialization. IsString groups the string-typed
 * DbTypes, and ToString appends only the size fields that are set.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// [Serializable] name and value representation plus a field-description
    /// (DbType, length, scale, precision).
    /// </summary>    
    [Serializable]
    [DataContract]
    [KnownType(typeof(DBNull))]
    public class NameValueEx : NameValue
    {
        public NameValueEx() { }

        /// <summary>
        /// Scale and precision are passed on as 0, so ToString will describe such a value by
        /// DataLength or by DbType alone.
        /// </summary>
        public NameValueEx(string name, object value, DbType dbType, int dataLength) :
            this(name, value, dbType, dataLength, 0, 0)
        {
        }

        public NameValueEx(string name, object value, DbType dbType, int dataLength, int dataScale, int dataPrecision) :
            base(name, value)
        {
            this.DbType = dbType;
            this.DataLength = dataLength;
            this.DataScale = dataScale;
            this.DataPrecision = dataPrecision;
        }

        /// <summary>
        /// DbType for database object usage
        /// </summary>
        [DataMember]
        public DbType DbType { set; get; }

        [DataMember]
        public int DataLength { get; set; }
        [DataMember]
        public int DataScale { get; set; }
        [DataMember]
        public int DataPrecision { get; set; }

        /// <summary>
        /// True only for the four ANSI and Unicode string DbTypes, fixed or variable length;
        /// DbType.Int32 or DbType.Binary give false.
        /// </summary>
        public bool IsString
        {
            get
            {
                return DbType == DbType.AnsiString
                    || DbType == DbType.AnsiStringFixedLength
                    || DbType == DbType.String
                    || DbType == DbType.StringFixedLength;
            }
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            // DataLength wins when positive; otherwise DataPrecision decides, and a zero scale
            // prints the precision under the DataLength label. Example with DataLength 0 and
            // DbType Decimal: precision 10 and scale 2 appends "; DbType: Decimal; DataPrecision:
            // 10; DataScale: 2", while precision 10 and scale 0 appends "; DbType: Decimal;
            // DataLength: 10".
            if (DataLength > 0)
                sb.AppendFormat("; DbType: {0}; DataLength: {1}", DbType, DataLength);
            else if (DataPrecision > 0)
            {
                if (DataScale == 0)
                    sb.AppendFormat("; DbType: {0}; DataLength: {1}", DbType, DataPrecision);
                else
                    sb.AppendFormat("; DbType: {0}; DataPrecision: {1}; DataScale: {2}", DbType, DataPrecision, DataScale);
            }
            else
                sb.AppendFormat("; DbType: {0}", DbType);
            return sb.ToString();
        }
    }
}
