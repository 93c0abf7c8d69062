/*
 * Holds configured strings as elements keyed by their value, and lets callers enumerate them as
 * plain strings or add new ones in code.
 */
using System.Collections.Generic;
using System.Configuration;

namespace inPoint.Fulltext.Config
{
    /// <summary>A configured list of strings: &lt;add value="..."/&gt; entries.</summary>
    public class StringElementCollection : ConfigurationElementCollection, IEnumerable<string>
    {
        public class StringElement : ConfigurationElement
        {
            [ConfigurationProperty("value", IsRequired = true, IsKey = true)]
            public string Value
            {
                get { return (string)this["value"]; }
                set { this["value"] = value; }
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new StringElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((StringElement)element).Value;
        }

        public void Add(string value)
        {
            BaseAdd(new StringElement { Value = value });
        }

        /// <summary>
        /// Hides the base enumerator with a typed one; casting to the non-generic IEnumerable
        /// reaches the base elements, which are then unwrapped to their values.
        /// </summary>
        public new IEnumerator<string> GetEnumerator()
        {
            foreach (StringElement e in (System.Collections.IEnumerable)this)
                yield return e.Value;
        }

        /// <summary>
        /// Returning false lets Add change the collection after it has been loaded.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
