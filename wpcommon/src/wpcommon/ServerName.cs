/*
 * Defines a configuration element that holds one server name, and the collection of them. The
 * collection creates these elements, keys them by Name, and offers add-by-name and index access.
 */
using System.Configuration;

namespace wpcommon
{
	public class ServerName : ConfigurationElement
	{
		[ConfigurationProperty("Name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return ((string)(base["Name"])); }
			set { base["Name"] = value; }
		}
	}

	public class ServerCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new ServerName();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// The Name value is the key the base collection uses to identify each element.
			return ((ServerName)element).Name;
		}

		public void Add(string srvName)
		{
			BaseAdd(new ServerName() { Name = srvName });
		}

		public ServerName this[int index]
		{
			get
			{
				return (ServerName)BaseGet(index);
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
