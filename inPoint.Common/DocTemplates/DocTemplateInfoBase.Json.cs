using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    // Added for part 014 (Nornenia.Unify.WCF.2.cs logs doc.ToJSON(true); helper s3tmpl).
    public abstract partial class DocTemplateInfoBase
    {
        /// <summary>The result as JSON (the runtime type's members), as SerializationHelper.ToJSON writes it.</summary>
        public string ToJSON(bool skipNullValues = false)
        {
            return SerializationHelper.ToJSON<object>(this, skipNullValues);
        }
    }
}
