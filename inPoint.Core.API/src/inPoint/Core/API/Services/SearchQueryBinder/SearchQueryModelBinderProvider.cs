/*
 * Supplies the SearchQuery binder only when MVC asks for a binder of exactly the SearchQuery type.
 * For anything else it returns null, so MVC moves on to the next provider.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nornenia.Unify.Common.Search;

namespace inPoint.Core.API.Services.SearchQueryBinder
{
    public class SearchQueryModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.Metadata.IsComplexType)
            {
                if (context.Metadata.ModelType == typeof(SearchQuery))
                {
                    return new SearchQueryModelBinder();
                }
            }
            return null;
        }
    }
}
