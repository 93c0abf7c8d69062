using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    // UnifyWcf logs doc.ToJSON(true).
    public abstract partial class DocTemplateInfoBase
    {
        /// <summary>The result as JSON (the runtime type's members), as SerializationHelper.ToJSON writes it.</summary>
        public string ToJSON(bool skipNullValues = false)
        {
            return SerializationHelper.ToJSON<object>(this, skipNullValues);
        }
    }
}
