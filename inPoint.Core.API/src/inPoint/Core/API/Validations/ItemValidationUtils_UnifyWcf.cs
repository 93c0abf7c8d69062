using Nornenia.ServiceModule;
using Nornenia.Unify.WCF;
using Nornenia.WCF;

namespace inPoint.Core.API
{
    /// <summary>
    /// The validation callbacks of the document API over the request's UnifyWcf and NorneniaWCF
    /// (see PampamWebServiceCallbacks).
    /// </summary>
    internal partial class ItemValidationUtils_UnifyWcf : PampamWebServiceCallbacks
    {
        public ItemValidationUtils_UnifyWcf(IUnifyWcf unifyWcf, INorneniaWCF norneniaWcf) : base(unifyWcf, norneniaWcf)
        {
        }

        /// <summary>Options of a document validation run; LogEvents is the event failures are reported under.</summary>
        public class ValidationsBuilder : ItemValidationOptions
        {
            public inPoint.Core.SDK.Shared.LoggingEvents LogEvents
            {
                get => FailEvent;
                set => FailEvent = value;
            }
        }
    }
}
