using Nornenia.ServiceModule;
using Nornenia.Unify.WCF;
using Nornenia.WCF;

namespace inPoint.Core.API
{
    /// <summary>
    /// The validation callbacks of the folder API: the services of the request, failures as
    /// ApiException (see PampamWebServiceCallbacks).
    /// </summary>
    internal partial class ItemValidationsUtils_Callbacks : PampamWebServiceCallbacks
    {
        public ItemValidationsUtils_Callbacks(IUnifyWcf unifyWcf, INorneniaWCF norneniaWcf) : base(unifyWcf, norneniaWcf)
        {
        }

        /// <summary>Options of a folder validation run.</summary>
        public class BuildOptions : ItemValidationOptions
        {
        }
    }
}
