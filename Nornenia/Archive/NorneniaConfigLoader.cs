using Nornenia.Config;

namespace Nornenia.Archive
{
    /// <summary>
    /// Loader of the archive definitions (<see cref="NorneniaConfigSection"/>).
    /// </summary>
    public partial class NorneniaConfigLoader : NorneniaConfigLoader<NorneniaConfigSection>
    {
    }
}
