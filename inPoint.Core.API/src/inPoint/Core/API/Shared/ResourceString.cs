using System.Globalization;

namespace inPoint.Core.API.Shared
{
    /// <summary>
    /// Texts of the API's own resources (inPoint.Core.Properties.Resources) in the current UI
    /// culture; a name without a text is returned as it is.
    /// </summary>
    public static partial class ResourceString
    {
        public static string Localized(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            return inPoint.Core.Properties.Resources.ResourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? name;
        }
    }
}
