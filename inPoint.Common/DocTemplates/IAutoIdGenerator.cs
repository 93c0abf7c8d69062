using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// The automatic number of a document being created: the element and number field named by an
    /// <see cref="AutoIdSource"/>, looked up by <see cref="Initialize(AutoIdSource)"/>.
    /// </summary>
    public interface IAutoIdGenerator
    {
        HierarchyElement HierarchyElement { get; }

        NumberExtraField NumberExtraField { get; }

        /// <summary>True when the element and its number field were found.</summary>
        bool HasValue { get; }

        /// <summary>The source this generator was initialized with.</summary>
        AutoIdSource Source { get; }

        Task Initialize(AutoIdSource source);

        /// <summary>Takes over the state of another generator.</summary>
        Task Initialize(IAutoIdGenerator source);
    }
}
