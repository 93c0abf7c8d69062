using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Filtering
{
    /// <summary>An ordered list of rules; the first rule that matches decides.</summary>
    public partial class Filter
    {
        private readonly List<FilterElement> elements;

        public Filter(List<FilterElement> elements)
        {
            this.elements = elements ?? new List<FilterElement>();
        }

        public IReadOnlyList<FilterElement> Elements { get { return elements; } }

        /// <summary>
        /// Returns the first rule (in the given order) whose conditions all match, or null.
        /// getValue reads a property of the checked object by name.
        /// </summary>
        public FilterElement Match(Func<string, object> getValue)
        {
            return elements.FirstOrDefault(e => e.IsMatch(getValue));
        }
    }
}
