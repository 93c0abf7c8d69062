namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// The type of a column or of a repository/search field. It holds the engines' column types (as
        /// <see cref="GetColumnDataType"/> gives them) and the field kinds that the code switches on.
        /// Spellings of one type that the code compares with == share a value (e.g. VARCHAR/varchar,
        /// Integer/Int/intType/INEGER, Long/BigInt/bigint); names that one switch lists side by side have values of their own.
        /// </summary>
        public enum FieldType
        {
            Unknown = 0,

            // character types
            String = 1,
            STRING = String,
            VARCHAR = 2,
            varchar = VARCHAR,
            NVARCHAR = 3,
            nvarchar = NVARCHAR,
            NVarChar = NVARCHAR,
            CHAR = 4,
            NCHAR = 5,
            nchar = NCHAR,
            TEXT = 6,
            NTEXT = 7,
            NCLOB = 8,
            AnsiStringFixedLength = 9,
            UNIQUEIDENTIFIER = 10,

            // numbers
            Integer = 20,
            Int = Integer,
            intType = Integer,
            INEGER = Integer,
            Long = 21,
            BigInt = Long,
            bigint = Long,
            Short = 22,
            SmallInt = Short,
            smallint = Short,
            TinyInt = 23,
            tinyint = TinyInt,
            Byte = TinyInt,
            Decimal = 24,
            decimalType = Decimal,
            Numeric = 25,
            numeric = Numeric,
            Currency = 26,
            Money = Currency,
            Float = 27,
            Real = 28,
            Double = 29,
            Bit = 30,
            YesNo = Bit,

            // dates and times
            Date = 40,
            DateTime = 41,
            Datetime = DateTime,
            DATETIME = DateTime,
            SMALLDATETIME = 42,
            Time = 43,
            TimeSpan = 44,
            WpDate = 45,

            // field kinds
            Text = 60,
            Note = 61,
            Memo = Note,
            File = 62,
            Multilist = 63,
            ID = 64,
            DocID = 65,
            Original = 66,
            Url = 67,
            Hyperlink = 68,
            Attachment = 69,
            CascadingList = 70,
            MultipleValues = 71,
            RadioOption = 72,
            RadioList = 73,
            CheckBox = 74,
            CheckBoxList = 75,
            DropDown = 76,
            NumericInt = 77,
            NumericFloat = 78,
            frReplSession = 79,
        }
    }
}
