using System.Collections.Generic;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class ElementFormatManager
    {
        /// <summary>
        /// <see cref="GetElementFormat(int, int, bool)"/> that may skip the cache: with
        /// <paramref name="includeFromCache"/> false the cached format is dropped first, so it is read
        /// from the database again (and cached anew).
        /// </summary>
        public ElementFormat GetElementFormat(int formatId, int tenantId, bool includeFromCache, bool localize = true)
        {
            if (!includeFromCache)
            {
                workplace.ServerCache.Remove(GetCacheKey(formatId));
            }
            return GetElementFormat(formatId, tenantId, localize);
        }

        /// <summary>The mail fields with captions in the current user's language (IUnifyWcf.GetMailFieldViewSettings).</summary>
        public List<MailFieldViewSettings> GetMailFieldViewSettings()
        {
            return GetLocalizedMailFieldSettings();
        }
    }
}
