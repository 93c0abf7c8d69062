/*
 * Defines a configuration element that holds one user name, and the collection of them. The
 * collection creates these elements, keys them by Name, and offers add-by-name and index access.
 */
using System.Configuration;

namespace wpcommon
{
	public class UserName : ConfigurationElement
	{
		/// <summary>
		/// Name is the element's key even though the attribute is not required.
		/// </summary>
		[ConfigurationProperty("Name", IsRequired = false, IsKey = true)]
		public string Name
		{
			get { return ((string)(base["Name"])); }
			set { base["Name"] = value; }
		}
	}

	public class UserCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new UserName();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((UserName)element).Name;
		}

		public void Add(string name)
		{
			BaseAdd(new UserName() { Name = name });
		}

		public UserName this[int index]
		{
			get
			{
				return (UserName)BaseGet(index);
			}

			set
			{
				// The setter replaces the element already at the index.
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				// If the slot was empty, the value is simply inserted at that index.
				BaseAdd(index, value);
			}
		}
	}
}
