using System;

namespace Nornenia.Config
{
    /// <summary>
    /// Names the configuration section that <see cref="NorneniaConfigLoader{T}"/> reads for a
    /// section class, e.g. [NorneniaConfigSectionName("inPoint.Fulltext")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class NorneniaConfigSectionNameAttribute : Attribute
    {
        public NorneniaConfigSectionNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
