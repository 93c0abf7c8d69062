/*
 * Holds a list of full-text item rows with a more-data flag and compares two such results field by
 * field. Equals reports the first difference by throwing an ApplicationException and otherwise
 * returns true. It also sorts and rewrites lists inside both results while it compares them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using System;
using System.Diagnostics;

namespace Nornenia.API.Result
{
	[DebuggerDisplay("Count={Items.Count}")]
	[DataContract]
	public class FulltextItemResult
	{
		[DataMember]
		public List<FulltextItemRow> Items { get; set; }

		[DataMember]
		public bool MoreDataAvailable { get; set; }

		public FulltextItemResult()
		{
			Items = new List<FulltextItemRow>();
		}


		/// <summary>
		/// This result's row count must equal the other's. Each row here must then find a row in
		/// the other with the same TextUri; rows of the other are never searched for on their own.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				throw new ApplicationException("");
			}
			var other = obj as FulltextItemResult;
			if (other == null)
			{
				throw new ApplicationException("");
			}
			if (MoreDataAvailable != other.MoreDataAvailable)
			{
				throw new ApplicationException("");
			}
			if (Items == null)
			{
				if (other.Items != null) 
				{
					throw new ApplicationException("");
				}
			}
			if (Items != null && other.Items == null) 
			{
				throw new ApplicationException("");
			}
			// Earlier checks make both lists null or both non-null here, so two null lists count
			// as equal.
			if(Items == null) 
			{
				if (other.Items == null)
				{
					return true;
				}
			}
			if (Items.Count != other.Items.Count) 
			{
				throw new ApplicationException("");
			}
			foreach (var item in Items)
			{
				var otherItem = other.Items.FirstOrDefault(f => f.TextUri == item.TextUri);
				if (otherItem == null)
				{
					throw new ApplicationException("" + item.TextUri);
				}
				else
				{
					if (item.AclId != otherItem.AclId)
					{
						throw new ApplicationException("");
					}
					if (item.BreadCrumb != otherItem.BreadCrumb)
					{
						throw new ApplicationException("");
					}
					if (item.Deleted != otherItem.Deleted)
					{
						throw new ApplicationException("");
					}
					if (item.FullTableName != otherItem.FullTableName)
					{
						throw new ApplicationException("");
					}
					if (item.IndexedCount != otherItem.IndexedCount)
					{
						throw new ApplicationException("");
					}
					if (item.LevelId != otherItem.LevelId)
					{
						throw new ApplicationException("");
					}
					// The counts are compared as they will be after the other item's own AclId
					// is merged in below.
					if (item.ParentAclIds.Count != otherItem.ParentAclIds.Union(new[] { otherItem.AclId }).Count())
					{
						throw new ApplicationException("");
					}
					// Adds the other row's own AclId to its parent list, which changes the other
					// result for good. Both lists are then sorted so that the joined strings
					// compare as sets. Example: this row has parents {c, a}, and the other has
					// AclId c and parents {a}; both join to a,c and match.
					otherItem.ParentAclIds.Add(otherItem.AclId);
					item.ParentAclIds.Sort();
					otherItem.ParentAclIds = otherItem.ParentAclIds.Distinct().ToList();
					otherItem.ParentAclIds.Sort();
					var itemParents = string.Join(",", item.ParentAclIds);
					var otherItemParents = string.Join(",", otherItem.ParentAclIds);
					if (itemParents != otherItemParents)
					{
						throw new ApplicationException("");
					}
					if (item.ShareIds.Count != otherItem.ShareIds.Count)
					{
						throw new ApplicationException("");
					}
					// Sorts both share lists in place so that order does not matter; for example,
					// {3,1} and {1,3} both join to 1,3.
					item.ShareIds.Sort();
					otherItem.ShareIds.Sort();
					var itemshareIds = string.Join(",", item.ShareIds);
					var othershareIds = string.Join(",", otherItem.ShareIds);
					if (itemshareIds != othershareIds)
					{
						throw new ApplicationException("");
					}
					// Skips properties whose names end in _DATE. The rest compare values by their
					// ToString text, and properties found only in the other row are never checked.
					foreach (var prop in item.Properties)
					{
						if (!prop.Name.EndsWith("_DATE"))
						{
							var otherProp = otherItem.Properties.FirstOrDefault(c => c.Name == prop.Name);
							if (otherProp == null)
							{
								throw new ApplicationException("");
							}
							if (prop.Value.ToString() != otherProp.Value.ToString())
							{
								throw new ApplicationException("");
							}
							if (prop.ExcludeGlobalSearch != otherProp.ExcludeGlobalSearch)
							{
								throw new ApplicationException("");
							}
							if (prop.Tokenize != otherProp.Tokenize)
							{
								throw new ApplicationException("");
							}
						}
					}
				}
			}
			return true;
		}
	}
}
