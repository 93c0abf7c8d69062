/*
 * Declares a name/value string pair with an ArrayList-based typed collection; Settings and its
 * nested Manager hold no state.
 */
using System.Collections;

namespace workplace.server
{
	public class Settings
	{
		public struct NameValue
		{
			public string Name;
			public string Value;
			public class Collection : ArrayList
			{
				new public Settings.NameValue this [int index]
				{
					get
					{
						// Unboxes the element, so an item that is not a NameValue throws
						// InvalidCastException.
						return((Settings.NameValue)base[index]);
					}
					set
					{
						base[index]=value;
					}
				}
			}
		}
		public Settings()
		{
		}
		public class Manager
		{
			public Manager()
			{
			}
		}
	}
}
