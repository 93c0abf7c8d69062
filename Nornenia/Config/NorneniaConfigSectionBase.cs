using System.Configuration;

namespace Nornenia.Config
{
    /// <summary>
    /// Base of the configuration sections read by <see cref="NorneniaConfigLoader{T}"/>.
    /// </summary>
    public abstract partial class NorneniaConfigSectionBase : ConfigurationSection
    {
        /// <summary>
        /// Called by the loader after the section was read, to tidy it (e.g. turn empty optional
        /// collections into null). The base section has nothing to tidy.
        /// </summary>
        public virtual void Clean()
        {
        }

        /// <summary>
        /// Called by the loader when asked to replace plain passwords: moves every plain password of
        /// the section into its encrypted form and returns whether anything changed (the loader
        /// then saves the file). The base section holds no passwords.
        /// </summary>
        protected internal virtual bool ReplacePasswordsWithCrypted()
        {
            return false;
        }
    }
}
