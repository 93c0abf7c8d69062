/*
 * Selects which registry view the provider opens; Default uses the process's own.
 */
namespace inPoint.Web.Common.Config.Registry
{
    public enum RegistryConfigurationView
    {
        Default = 0,
        Registry32 = 1,
        Registry64 = 2
    }
}
