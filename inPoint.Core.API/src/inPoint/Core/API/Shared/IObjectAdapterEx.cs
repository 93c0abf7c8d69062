/*
 * Extends the JSON Patch object adapter with a Test method for test operations.
 */
using Microsoft.AspNetCore.JsonPatch.Adapters;
using Microsoft.AspNetCore.JsonPatch.Operations;

namespace inPoint.Core.API.Shared
{
    public interface IObjectAdapterEx : IObjectAdapter
    {
        void Test(Operation operation, object objectToApplyTo);
    }
}
