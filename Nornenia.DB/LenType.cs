namespace Nornenia.DB
{
    /// <summary>
    /// How many size values a column type takes (see <see cref="DBAccess.ColumnInfo"/>): none (int, datetime), one
    /// (varchar(n)) or two (numeric(p,s)). The code names each kind under several spellings; they share a value.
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
        Precision = Len2,
        PRECISION = Len2,
        PrecisionScale = Len2,
        PRECISION_SCALE = Len2,
    }
}
