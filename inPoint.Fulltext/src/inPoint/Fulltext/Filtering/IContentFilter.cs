using Nornenia.Archive;
using Nornenia.Filtering;

namespace inPoint.Fulltext.Filtering
{
    /// <summary>
    /// Inherites by unified interface by ALL types of filters
    /// </summary>
    public interface IContentFilter
    {
        /// <summary>
        /// Decide if included or no
        /// </summary>
        /// <param name="name">Name for Logging</param>
        /// <param name="cont">NorneNia content</param>
        bool IncludeContent(string name, IContent cont);

        /// <summary>
        /// If not filter exists, return default (all included)
        /// </summary>
        /// <param name="name">Name for Logging (content processed)</param>
        Filter GetFilterOrDefault(string name);

        /// <summary>
        /// True is have (meaning doesnt create default filter)
        /// </summary>
        /// <param name="name">Name for Logging (content processed)</param>
        bool HasFilterOrDefault(string name);
    }
}
