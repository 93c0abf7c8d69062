/*
 * GroupLDAPEntry pairs one LDAP path with flags for including security groups and keeping only
 * groups with mail. GroupLDAPCollection is an ArrayList whose typed indexer casts the stored
 * items, so reading an item added through Add with another type throws InvalidCastException.
 */
using System;
using System.Collections;

namespace workplace.server.usermodule
{
	[Serializable]
	public class GroupLDAPEntry
	{
		public bool IncludeSecurityGroups = false;

		public string LDAPPath = "";

		public bool OnlyGroupsWithMail = true;

		public GroupLDAPEntry(string path, bool includeSecGroups, bool onlyGroupsWithMail)
		{
			this.LDAPPath = path;
			this.IncludeSecurityGroups = includeSecGroups;
			this.OnlyGroupsWithMail = onlyGroupsWithMail;
		}
	}

	[Serializable]
	public class GroupLDAPCollection : ArrayList
	{
		public GroupLDAPCollection()
		{
			// Leerer Ctor
		}

		// indexer
		public GroupLDAPEntry this[int index]
		{
			get
			{
				return ((GroupLDAPEntry)base[index]);
			}
			set
			{
				base[index] = (GroupLDAPEntry) value;
			}
		}
	}
}
