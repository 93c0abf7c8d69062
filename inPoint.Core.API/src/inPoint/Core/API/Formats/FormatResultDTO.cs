using Nornenia.Unify.Common;

namespace inPoint.Core.API.Formats
{
    /// <summary>
    /// Formatdefinitions
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("CommonName: {CommonName}, ColumnName: {ColumnName}, Caption: {Caption}")]
    public class FormatResultDTO
    {
        /// <summary>
        /// Each property only reads and writes its backing field, with no checks; null strings and
        /// any int, including negative values, are stored as given.
        /// </summary>
        private string _CommonName;
        private string _ColumnName;
        private string _Caption;
        /// <summary>
        /// CustomFormats is a value type, so an unset Format holds the enum's default value and
        /// never null.
        /// </summary>
        private CustomFormats _Format;
        private bool _ReadOnly;
        private bool _IsRequired;
        private bool _SystemField;
        private int _Order;
        /// <summary>
        /// Value types default to zero and false, so a DTO that is never filled in reports width,
        /// length and order of zero, not an absent value.
        /// </summary>
        private int _ColumnWidth;
        private int _MaxLength;
        /// <summary>
        /// Plain int, so an unset lookup reads as zero, not null; clients cannot tell "no lookup"
        /// from id zero unless the repository never uses zero.
        /// </summary>
        private int _LookupRepositoryId;
        /// <summary>
        /// Holds XML for special formats such as a list or remote lookup; it is only passed through
        /// here, never parsed, so the format is not checked.
        /// </summary>
        private string _ExtendedData;

        /// <summary>
        /// CommonName der Ressource
        /// </summary>
        public string CommonName
        {
            get { return _CommonName; }
            set { _CommonName = value; }
        }

        /// <summary>
        /// ColumnName der Ressource
        /// </summary>
        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }

        /// <summary>
        /// Ressource caption, the display-name
        /// </summary>
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; }
        }

        /// <summary>
        /// Gets or sets the custome format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        public CustomFormats Format
        {
            get { return _Format; }
            set { _Format = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this element is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [read only]; otherwise, <c>false</c>.
        /// </value>
        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set { _ReadOnly = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this element is mandatory.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is required; otherwise, <c>false</c>.
        /// </value>
        public bool IsRequired
        {
            get { return _IsRequired; }
            set { _IsRequired = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this element is a system element.
        /// </summary>
        /// <value>
        /// <c>true</c> if [system field]; otherwise, <c>false</c>.
        /// </value>
        public bool SystemField
        {
            get { return _SystemField; }
            set { _SystemField = value; }
        }

        /// <summary>
        /// displayorder
        /// </summary>
        public int Order
        {
            get { return _Order; }
            set { _Order = value; }
        }

        /// <summary>
        /// Default width of the column in pixel
        /// </summary>
        public int ColumnWidth
        {
            get { return _ColumnWidth; }
            set { _ColumnWidth = value; }
        }

        /// <summary>
        /// Maximum length of a text formated field
        /// </summary>
        public int MaxLength
        {
            get { return _MaxLength; }
            set { _MaxLength = value; }
        }

        /// <summary>
        /// Lookup Id defined in repository
        /// </summary>
        public int LookupRepositoryId
        {
            get { return _LookupRepositoryId; }
            set { _LookupRepositoryId = value; }
        }

        /// <summary>
        /// a XML configured format for special format, e.g. list or remote lookup
        /// </summary>
        public string ExtendedData
        {
            get { return _ExtendedData; }
            set { _ExtendedData = value; }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // CommonName, ColumnName, Caption and ExtendedData go through ToStringEx, while Format
            // and the remaining fields are concatenated directly, so Format is rendered by its own
            // ToString.
            return 
                "CommonName: " + CommonName.ToStringEx() +
                ", ColumnName: " + ColumnName.ToStringEx() +
                ", Caption: " + Caption.ToStringEx() +
                ", Format: " + Format.ToString() +
                ", ReadOnly: " + ReadOnly +
                ", IsRequired: " + IsRequired +
                ", SystemField: " + SystemField +
                ", Order: " + Order +
                ", ColumnWidth: " + ColumnWidth +
                ", MaxLength: " + MaxLength +
                ", LookupRepositoryId: " + LookupRepositoryId +
                ", ExtendedData: " + ExtendedData.ToStringEx()
                ;
        }
    }
}
