using System;
using Microsoft.Extensions.Logging;
using Nornenia.ServiceModule;

namespace inPoint.Core.API
{
    /// <summary>
    /// Makes the validations and utilities of one move/copy over the given callbacks; failures are
    /// reported under the options' event.
    /// </summary>
    public partial class ItemValidationsFactory : IItemValidationsFactory
    {
        private readonly IItemValidationsUtils_Callbacks _callbacks;
        private readonly ILogger _logger;

        public ItemValidationsFactory(IItemValidationsUtils_Callbacks callbacks, ILogger logger)
        {
            _callbacks = callbacks ?? throw new ArgumentNullException(nameof(callbacks));
            _logger = logger;
        }

        public (IItemValidations, IItemValidationUtils) Build(ItemValidationOptions options)
        {
            options = options ?? new ItemValidationOptions();
            var utils = new ItemValidationUtils(_callbacks, options, _logger);
            return (new ItemValidations(_callbacks, options, _logger), utils);
        }
    }
}
