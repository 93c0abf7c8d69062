#region

using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

#endregion

namespace Nornenia.Common.Admin
{
    /// <summary>
    ///     Specifies different table/view types for reuse with different databases as a way to speed up identification of what
    ///     tables and views to inspect.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum TableType
    {
        /// <summary>
        /// Starts at 1, so a default zero value matches neither table nor view.
        /// </summary>
        Table = 1,
        View = 2,
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum DocumentRepositoryType
    {
        /// <summary>
        /// Unknown is zero and therefore the default for an unassigned value.
        /// </summary>
        Unknown,

        /// <summary>The document repository is our Generic Storage Repository</summary>
        GSR
    }
}
