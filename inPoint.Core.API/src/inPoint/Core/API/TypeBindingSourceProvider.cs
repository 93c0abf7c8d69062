using System.Linq;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace inPoint.Core.API
{
    /// <summary>
    /// Gives an action parameter without a binding attribute the binding source of its type's metadata
    /// (e.g. DataQueryOptions' [ModelBinder], CancellationToken), as ASP.NET Core 2.2 does, before the
    /// [ApiController] inference of this 2.1-based MVC would read every complex parameter from the body.
    /// </summary>
    internal class TypeBindingSourceProvider : IApplicationModelProvider
    {
        private readonly IModelMetadataProvider _metadataProvider;

        public TypeBindingSourceProvider(IModelMetadataProvider metadataProvider)
        {
            _metadataProvider = metadataProvider;
        }

        // After DefaultApplicationModelProvider (-1000), before ApiBehaviorApplicationModelProvider (-900).
        public int Order => -950;

        public void OnProvidersExecuting(ApplicationModelProviderContext context)
        {
            foreach (ParameterModel parameter in context.Result.Controllers.SelectMany(c => c.Actions).SelectMany(a => a.Parameters))
            {
                if (parameter.BindingInfo?.BindingSource != null)
                {
                    continue;
                }
                BindingSource typeSource = _metadataProvider.GetMetadataForType(parameter.ParameterInfo.ParameterType).BindingSource;
                if (typeSource != null)
                {
                    parameter.BindingInfo = parameter.BindingInfo ?? new BindingInfo();
                    parameter.BindingInfo.BindingSource = typeSource;
                }
            }
        }

        public void OnProvidersExecuted(ApplicationModelProviderContext context)
        {
        }
    }
}
