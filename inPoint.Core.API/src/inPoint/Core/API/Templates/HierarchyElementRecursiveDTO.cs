/*
 * Represents a folder as a property dictionary with nested child nodes, and defines value equality
 * over the whole tree. Equals first compares the folder dictionaries, leaving out any "_links"
 * entry, and then compares the child lists. A null on both sides counts as equal, and a null on
 * one side only counts as unequal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using inPoint.Utils;

namespace inPoint.Core.API.Templates
{
	[DataContract]
	public class HierarchyElementRecursiveDTO : IEquatable<HierarchyElementRecursiveDTO>
	{
		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public IDictionary<string, object> Folder { get; set; }

		[DataMember(EmitDefaultValue = false, IsRequired = false)]
		public List<HierarchyElementRecursiveDTO> Children { get; set; }

		/// <summary>
		/// A constant hash stays consistent with the structural Equals, since instances that
		/// compare equal always share it; every instance lands in the same hash bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(Object obj)
		{
			// Objects of other types become null through the as cast and so compare unequal.
			return Equals(obj as HierarchyElementRecursiveDTO);
		}

		public bool Equals(HierarchyElementRecursiveDTO other)
		{
			if (other == null)
			{
				return false;
			}

			// Compare Folders
			if (!AreFolderEqual(this.Folder, other.Folder))
			{
				return false;
			}

			// Compare Children
			if (!AreChildrenEqual(Children, other.Children))
			{
				return false;
			}

			return true;
		}

		private bool AreChildrenEqual(List<HierarchyElementRecursiveDTO> enumerable, List<HierarchyElementRecursiveDTO> other)
		{
			// Two null lists are equal; if exactly one is null, the next check returns false.
			if (enumerable == null)
			{
				if (other == null)
				{
					return true;
				}
			}

			if (enumerable == null || other == null)
			{
				return false;
			}

			return enumerable.IsEqual(other);
		}

		private bool AreFolderEqual(IDictionary<string, object> enumerable, IDictionary<string, object> other)
		{
			if (enumerable == null)
			{
				if (other == null)
				{
					return true;
				}
			}

			if (enumerable == null || other == null)
			{
				return false;
			}

			// Hypermedia links are left out of the comparison; the dictionary is copied before the
			// key is removed, so the caller's Folder stays unchanged.
			if (enumerable.ContainsKey("_links"))
			{
				enumerable = new Dictionary<string, object>(enumerable);
				var t = enumerable.Remove("_links");
			}

			if (other.ContainsKey("_links"))
			{
				other = new Dictionary<string, object>(other);
				other.Remove("_links");
			}


			return enumerable.IsEqual(other);
		}
	}
}
