namespace Nornenia.DB
{
    /// <summary>
    /// How many size values a column type takes (see <see cref="DBAccess.ColumnInfo"/>): none (int, datetime), one
    /// (varchar(n)) or two (numeric(p,s)); a precision alone (Precision) belongs to types whose size is fixed
    /// (int, bigint) and is not written in a type definition. The code names each kind under several spellings; they share a value.
    /// </summary>
    public enum LenType
    {
        Len0 = 0,
        Integer = Len0,
        Date = Len0,
        DateTime = Len0,

        Len1 = 1,
        LEN1 = Len1,
        Len = Len1,
        Name = Len1,
        AnsiString = Len1,
        Variable = Len1,
        Fixed = Len1,

        Len2 = 2,
        PrecisionScale = Len2,
        PRECISION_SCALE = Len2,

        // A precision without a scale (int = 10, bigint = 19 on SQL Server): NorneniaWCF and the user module switch over
        // Precision and PrecisionScale as two kinds, so it has a value of its own. The size lies in Len1.
        Precision = 3,
        PRECISION = Precision,
    }
}
