/*
 * SortedList whose int indexer passes the number as a key, not a position, returning null when
 * absent.
 */
using System;
using System.Collections;

namespace workplace.server.usermodule
{
	[Serializable]
	public class ExpFolderFullConfigCollection : SortedList
	{
		public ExpFolderFullConfigCollection()
		{
		}

		public ExpFolderConfig this[int index]
		{
			get
			{
				return ((ExpFolderConfig) base[index]);
			}
			set
			{
				base[index] = value;
			}
		}
	}
}
