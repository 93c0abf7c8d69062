using System.Collections.Generic;
using System.Configuration;

namespace Nornenia.Config
{
    /// <summary>
    /// A list of configuration elements of one type, written as &lt;add .../&gt; entries (with
    /// &lt;remove&gt; and &lt;clear&gt; as usual), in file order.
    /// </summary>
    public partial class ConfigurationElementCollection<T> : ConfigurationElementCollection, IEnumerable<T>
        where T : ConfigurationElementForCollection, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((T)element).GetElementKey();
        }

        public T this[int index]
        {
            get { return (T)BaseGet(index); }
        }

        public void Add(T element)
        {
            BaseAdd(element);
        }

        public new IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return (T)BaseGet(i);
            }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
