/*
 * Explicit values fix Production at zero, the default for unset properties.
 */
namespace inPoint.Web.Common.Config
{
    public enum SalesforceEnvironment
    {
        Production = 0,
        Testing = 1
    }
}
