using System.Collections.Generic;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Formats
{
    /// <summary>
    /// Formatdefinitions
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Field: {Field}, CommonName: {CommonName}, ColumnName: {ColumnName}, Caption: {Caption}")]
    public class FolderFormatResultDTO : FormatResultDTO
    {
        private ElementField _Field;

        /// <summary>
        /// The backing field stays because the obsolete Visibility property still reads and writes
        /// it; the property is marked as a compile error, so new code cannot use it.
        /// </summary>
        private ElementVisibility _Visibility;
        /// <summary>
        /// VisibleIn is the visibility as a list of values, the form clients are told to use; it
        /// starts as null until a caller assigns it.
        /// </summary>
        private List<ElementVisibility> _VisibleIn;

        /// <summary>
        /// Gets or sets the field.
        /// </summary>
        /// <value>
        /// The field.
        /// </value>
        public ElementField Field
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
        public ElementVisibility Visibility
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
        public List<ElementVisibility> VisibleIn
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
