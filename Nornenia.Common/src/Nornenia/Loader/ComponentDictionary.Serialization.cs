using System.Runtime.Serialization;

namespace Nornenia.Loader
{
    public abstract partial class ComponentDictionary<T>
    {
        /// <summary>Deserialization constructor of the dictionary, for serializable subclasses (HierarchyModule's Hierarchies).</summary>
        protected ComponentDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
