/*
 * Registers the SearchQuery binder provider at position 0, so MVC consults it before its built-in
 * providers.
 */
using Microsoft.AspNetCore.Mvc;

namespace inPoint.Core.API.Services.SearchQueryBinder
{
    public static class SearchQueryModelBinderExtensions
    {
        public static void UseSearchQueryModelBinding(this MvcOptions options)
        {
            options.ModelBinderProviders.Insert(0,
                                                new SearchQueryModelBinderProvider());
        }
    }
}
