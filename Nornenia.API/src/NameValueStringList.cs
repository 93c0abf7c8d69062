/*
 * A list of string name/value entries that can be built from NameValue objects and rendered by
 * ToString as an item reference string, using the separator and bracket characters from
 * ItemURI.HierarchyLevel.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Nornenia.API
{
    [Serializable]
    [KnownType(typeof(DBNull))]
    [DataContract]
    public class NameValueStringList : List<NameValueString>
    {

        public NameValueStringList()
        {
        }

        public NameValueStringList(List<NameValue> nameValues)
        {
            // Each value is rendered with ToString; a null Value stays null, so the entry is empty.
            foreach (NameValue item in nameValues) Add(new NameValueString(item.Name, item.Value?.ToString()));
        }

        /// <summary>
        /// A single entry yields just its Value, with the name neither used nor checked, so a null
        /// Value returns null.
        /// </summary>
        public override string ToString()
        {
            string itemURI = string.Empty;
            if (Count == 1)
            {
                itemURI = this[0].Value;
            }
            else
            {
                // With zero entries the loop does nothing and the empty string is returned.
                // Otherwise every name must be non-empty or an ArgumentException is thrown. Each
                // entry becomes start+name+end+value, with the separator placed before every entry
                // after the first, so (a,1),(b,2) gives start a end 1 sep start b end 2. A null
                // Value formats as nothing.
                int i = 0;
                foreach (NameValueString nameValue in this)
                {
                    if (string.IsNullOrEmpty(nameValue.Name))
                        throw new ArgumentException(
                            string.Format("Das NameValuePair enthält als Element eine Null/Leere - Angabe und kann damit nicht in eine ReferenceURI convertiert werden! Das Format darf Elemente wie {0} (Viertes Element trennen), {1} (Erstes Element PK), {2} (Zweites, usw. PK) nicht enthalten.",
                            ItemURI.HierarchyLevel.separator, ItemURI.HierarchyLevel.pkSeparator, ItemURI.HierarchyLevel.pkElementStart));
                    i++;
                    itemURI += string.Format("{0}{1}{2}{3}{4}",
                        i == 1 ? "" : ItemURI.HierarchyLevel.pkSeparator.ToString(),
                        ItemURI.HierarchyLevel.pkElementStart.ToString(),
                        nameValue.Name,
                        ItemURI.HierarchyLevel.pkElementEnd.ToString(),
                        nameValue.Value
                            );
                }
            }
            return itemURI;
        }
    }
}
