/*
 * Describes one hierarchy as a data contract: identity, tenant, type, repository ids, full-text
 * setting, site type and component state, all as settable properties with a parameterless
 * constructor for serializers. GetHierarchyTypeFromString turns a display string into a
 * HierarchyType, and HierarchyInfoList is a plain serializable list of these records.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia;
using Nornenia.Unify.Common;

namespace HierarchyCommon
{
	[Serializable]
	[DataContract]
	[System.Diagnostics.DebuggerDisplay("hierarchyID={hierarchyID} FolderRepositoryId={FolderRepositoryId} DocumentRepositoryId={DocumentRepositoryId} siteType={siteType}")]
	public partial class HierarchyInfo
	{
		public HierarchyInfo(){}

		#region Properties

		[DataMember]
		public string archive { get; set; }
		[DataMember]
		public int hierarchyID { get; set; }
		[DataMember]
		public string hierarchyName { get; set; }
		[DataMember]
		public string description { get; set; }
		[DataMember]
		public HierarchyType hierarchyType { get; set; }
		[DataMember]
		public int tenantId { get; set; }
		[DataMember]
		public bool globalSearchAllowed { get; set; }
		[DataMember]
		public int levelCount { get; set; }
		[DataMember]
		public string componentID { get; set; }
		[DataMember]
		public string internalID { get; set; }
		[DataMember]
		public HierarchyInfo.FtIndex indexForFulltext { get; set; }
		[DataMember]
		public Nornenia.Unify.Common.HierarchySiteType siteType { get; set; }
		[DataMember]
		public bool Recursive { get; set; }
		[DataMember]
		public int FolderRepositoryId { get; set; }
		[DataMember]
		public int DocumentRepositoryId { get; set; }
		[DataMember]
		public Nornenia.ComponentStatus State { get; set; }





		#endregion

		#region Public statics

		public override string ToString()
		{
			// Prints a null name as [null]; for id 5, no name and tenant 2 the result is
			// HierarchyInfo:HierarchyID=5;Name:[null];Type:<type>;Tenant:2.
			return string.Format("{0}:HierarchyID={1};Name:{2};Type:{3};Tenant:{4}", "HierarchyInfo", hierarchyID, hierarchyName ?? "[null]", hierarchyType, tenantId);
		}

		[DataContract]
		public enum FtIndex
		{
			/// <summary>
			/// No is 0, and Yes and Prohibited take 1 and 2 by implicit increment, so the explicit
			/// values from 3 to 9 below follow on without clashing.
			/// </summary>
			[EnumMember]
			No = 0,
			[EnumMember]
			Yes,
			[EnumMember]
			Prohibited,
			// Used by the search engine; the numbers are this project's own.
			[EnumMember] Gen = 3,
			[EnumMember] Indexed = 4,
			[EnumMember] Not = 5,
			[EnumMember] ONetStdIndex = 6,
			[EnumMember] TQLIndexing = 7,
			[EnumMember] disk = 8,
			[EnumMember] xlsx = 9
		}
		#endregion

		#region InnerDeclarations

		/// <summary>
		/// Matches the input against five fixed display names with exact, case-sensitive string
		/// equality; null and any other text, including a differently cased or padded name, fall
		/// back to NotSet.
		/// </summary>
		public static HierarchyType GetHierarchyTypeFromString(string hierarchyType)
		{
			if (hierarchyType == null)
			{
				return HierarchyType.NotSet;
			}
			if (hierarchyType == "Стандартный")
			{
				return HierarchyType.Standard;
			}
			if (hierarchyType == "Без вложенности")
			{
				return HierarchyType.XML;
			}
			if (hierarchyType == "Классификация")
			{
				return HierarchyType.Classification;
			}
			if (hierarchyType == "Общественный доступ")
			{
				return HierarchyType.AUView;
			}
			if (hierarchyType == "Общая")
			{
				return HierarchyType.Share;
			}
			return HierarchyType.NotSet;
		}
		#endregion
	}

	[Serializable]
	public class HierarchyInfoList : List<HierarchyInfo>
	{
		public HierarchyInfoList()
		{}

	}

}
