using System.Collections.Generic;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Formats
{
    /// <summary>
    /// Formatdefinitions
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Field: {Field}, CommonName: {CommonName}, ColumnName: {ColumnName}, Caption: {Caption}")]
    public class DocumentFormatResultDTO : FormatResultDTO
    {
        private Nornenia.Unify.Common.DocumentField _Field;

        /// <summary>
        /// Kept only for the obsolete Visibility property, which is a compile error for any caller,
        /// so nothing outside this class can set or read it.
        /// </summary>
        private Nornenia.Unify.Common.DocumentVisibility _Visibility;
        /// <summary>
        /// VisibleIn carries the document visibility as a list of values for clients and starts as
        /// null until a caller assigns it.
        /// </summary>
        private List<Nornenia.Unify.Common.DocumentVisibility> _VisibleIn;

        /// <summary>
        /// Gets or sets the field.
        /// </summary>
        /// <value>
        /// The field.
        /// </value>
        public Nornenia.Unify.Common.DocumentField Field
        {
            get { return _Field; }
            set { _Field = value; }
        }

        /// <summary>
        /// Gets or sets the visibility.
        /// </summary>
        /// <value>
        /// The visibility.
        /// </value>
        [System.Obsolete("Was replaced by VisibleIn, because the openapi-generator does not support Flags Enum! Will be removed after 2021.2!", error: true)]
        public Nornenia.Unify.Common.DocumentVisibility Visibility
        {
            get { return _Visibility; }
            set { _Visibility = value; }
        }

        /// <summary>
        /// Gets or sets the visibility. Client should use this instead of the visibility flag enum
        /// </summary>
        /// <value>
        /// The visibility.
        /// </value>
        public List<Nornenia.Unify.Common.DocumentVisibility> VisibleIn
        {
            get { return _VisibleIn; }
            set { _VisibleIn = value; }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // VisibleIn goes through ToStringEx, while Field is printed with its own ToString; the
            // obsolete Visibility value is left out.
            return base.ToString() + ", Field: " + Field.ToString() + ", Visibility: " + VisibleIn.ToStringEx();
        }
    }
}
