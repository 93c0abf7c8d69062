/*
 * Marks a model property as required for binding when it carries ItemUriRequiredAttribute, so that
 * MVC model binding reports a missing value for it; the interface method delegates to the public
 * check.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace inPoint.Core.API.Shared
{
    
    /// <summary>
    /// Required binding metadata provider for <see cref="ItemUriRequiredAttribute"/> 
    /// </summary>
    public class RequiredBindingMetadataProvider : IBindingMetadataProvider
    {
        public void CreateBindingMetadata(
            BindingMetadataProviderContext context)
        {
            GetBindingMetadata(context);
        }

        public void GetBindingMetadata(BindingMetadataProviderContext context)
        {
            // Properties without the attribute keep their existing setting.
            if (context.PropertyAttributes?.OfType<ItemUriRequiredAttribute>().Any() == true)
            {
                context.BindingMetadata.IsBindingRequired = true;
            }
        }
    }
}
