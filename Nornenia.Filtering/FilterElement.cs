using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Filtering
{
    /// <summary>One rule of a filter: when all its conditions match, the content is included or excluded.</summary>
    public partial class FilterElement
    {
        public int Order { get; set; }
        public bool Include { get; set; }
        public List<FilterCondition> FilterConditions { get; set; } = new List<FilterCondition>();

        /// <summary>All conditions must match; a rule without conditions matches everything.</summary>
        public bool IsMatch(Func<string, object> getValue)
        {
            return FilterConditions == null || FilterConditions.All(c => c.IsMatch(getValue));
        }
    }
}
