/*
 * Holds an error payload made of a message, an event id, an error flag and a detail. The
 * model-state constructor joins all validation errors into one message.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace inPoint.Core.SDK.ApiErrors
{
    public class ApiError
    {
        public string message { get; set; }
        public EventId eventId { get; set; }
        public bool isError { get; set; }
        public string detail { get; set; }

        public ApiError() { }

        public ApiError(string message)
        {
            this.message = message;
            this.isError = true;
        }

        public ApiError(ModelStateDictionary modelState)
        {
            this.isError = true;
            if (modelState != null)
                if (modelState.Any(m => m.Value.Errors.Count > 0))
                {
                    // Each error becomes "key: message", joined by "; ". Errors on Name and Age
                    // give "Name: required; Age: too small". With no errors, or a null model
                    // state, message stays null.
                    this.message = string.Join("; ", modelState
                        .SelectMany(m => m.Value.Errors.Select(me => m.Key + ": " + me.ErrorMessage)));
                }
        }
    }
}
