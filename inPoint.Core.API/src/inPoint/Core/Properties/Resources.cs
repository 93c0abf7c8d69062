/*
 * Gives the API's embedded texts through one ResourceManager, created on the first read of the
 * property and reused afterwards.
 */
using System.Resources;

namespace inPoint.Core.Properties
{
    /// <summary>
    /// The API's texts, embedded from Resources.resx as "inPoint.Core.Properties.Resources.resources".
    /// </summary>
    public static partial class Resources
    {
        private static ResourceManager resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the embedded resource name without ".resources".
                if (resourceManager == null)
                    resourceManager = new ResourceManager("inPoint.Core.Properties.Resources", typeof(Resources).Assembly);
                return resourceManager;
            }
        }
    }
}
