using System;
using System.Diagnostics;
using System.Reflection;
using LogManager = log4net.LogManager;
using log4net;
using System.Collections.Generic;
using System.Xml.Serialization;
using Nornenia;
using Nornenia.API.Loader;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB;
using SearchBoxCommon;
using System.Collections.Specialized;
using HierarchyCommon;
using wpcommon;
using AppCore;
using FieldType = Nornenia.DB.DBAccess.FieldType;

namespace HierarchyModule
{
	/// <summary>
	/// Represents a hierarchy. A hierarchy is a collection of hierarchy levels. See HierarchyLevel.
	/// </summary>
	/// <remarks>Hierarchies are loaded by the system at startup from the hierarchyinfo table in the database. Each
	/// record in this table contains data for a hierarchy having at least one hierarchy level. 
	/// Each hierarchy level is mapped into a database table holding a set of data instances of that
	/// hierarchy. Hierarchy levels are loaded by the system at startup from the levelinfo table. Each record in the
	/// levelinfo table holds data for one hierarchy level. Each hierarchy also holds a reference to
	/// the hierarchy's root hierarchy level.</remarks>
	[Serializable()]
	[DebuggerDisplay("Hierarchy={HierarchyID} HierarchyName={HierarchyName}")]
	public class Hierarchy : IComponent
	{
		/// <summary>
		/// Used for logging implementation.
		/// </summary>
		private static readonly ILog m_log =  LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType) ;

		/// <summary>
		/// Corresponds to Hierarchy.Hierarchy property.
		/// </summary>
		private string archive = "";

		/// <summary>
		/// Stores the value of the IsInitialized property. 
		/// </summary>
		private bool isInitialized = false;

		/// <summary>
		/// Corresponds to the Id field in the hierarchyinfo database table.
		/// </summary>
		private int hierarchyID;

		/// <summary>
		/// Corresponds to the displayname field in the hierarchyinfo database table.
		/// </summary>
		private string hierarchyName;

		/// <summary>
		/// Corresponds to the description field in the hierarchyinfo database table.
		/// </summary>
		private string hierarchyDesc;

		/// <summary>
		/// Corresponds to the hierarchytype field in the hierarchyinfo database table.
		/// </summary>
		private HierarchyType hierarchyType;

		/// <summary>
		/// The root hierarchy level.
		/// </summary>
		private HierarchyLevel rootHierarchyLevel;

		private int _tenantId;

		private bool _globalSearchAllowed;

		/// <summary>
		/// Corresponds the levelcount field in the hierarchyinfo table.
		/// </summary>
		private int levelCount;

		/// <summary>
		/// The ComponentID for this Hierarchy
		/// </summary>
		private string componentID;

		/// <summary>
		/// The internalID - for the component infrastructure.
		/// </summary>
		private string internalID;

		/// <summary>
		/// Stores the dependentObjects for this Hierarchy. This object is lazy initiated.
		/// </summary>
		private DependentObjectList dependentObjects = null;

		/// <summary>
		/// Corresponds to the indexforfulltext field in the hierarchyinfo table
		/// </summary>
		private HierarchyInfo.FtIndex indexForFulltext;

		/// <summary>
		/// Hierarchy site type
		/// </summary>
		/// <remarks>Valid only for hierarchy type = 1.</remarks>
		private HierarchySiteType siteType;

		public Hierarchy()
		{
		}

		/// <summary>
		/// Initializes from a HierarchyInfo.
		/// </summary>
		/// <param name="hierarchy"></param>
		public Hierarchy(HierarchyInfo hierarchy)
		{
			// levelCount, Recursive and the root level are not taken from the HierarchyInfo. They
			// keep their defaults until set separately.
			archive = hierarchy.archive;
			hierarchyID = hierarchy.hierarchyID;
			hierarchyName = hierarchy.hierarchyName;
			hierarchyDesc = hierarchy.description;
			hierarchyType = hierarchy.hierarchyType;
			_tenantId = hierarchy.tenantId;
			_globalSearchAllowed = hierarchy.globalSearchAllowed;
			componentID = hierarchy.componentID;
			internalID = hierarchy.internalID;
			indexForFulltext = hierarchy.indexForFulltext;
			siteType = hierarchy.siteType;
			Status = hierarchy.State;
		}
		

		/// <summary>
		/// Returns the name of a site hierarchy
		/// </summary>
		/// <returns></returns>
		public string GetSiteName()
		{
			// Non-site hierarchies have no site name and always return an empty string.
			if (hierarchyType == HierarchyType.Site)
				return hierarchyName.Replace(PackedStringTable.ReadString(102093), "");

			return string.Empty;
		}

		public HierarchyInfo GetHierarchyInfo()
		{
			HierarchyInfo hierarchyInfo = new HierarchyInfo();
			hierarchyInfo.archive = Archive;
			hierarchyInfo.hierarchyID = HierarchyID;
			hierarchyInfo.hierarchyName = HierarchyName;
			hierarchyInfo.description = HierarchyDesc;
			hierarchyInfo.hierarchyType = HierarchyType; 
			hierarchyInfo.tenantId = TenantId;
			hierarchyInfo.levelCount = LevelCount;
			hierarchyInfo.internalID = InternalID;
			hierarchyInfo.componentID = ComponentID;
			hierarchyInfo.indexForFulltext = IndexForFulltext;
			hierarchyInfo.Recursive = Recursive;
			hierarchyInfo.siteType = SiteType;
			hierarchyInfo.State = Status;

			// How far down the repository ids are read depends on the site type. DocumentView
			// reads the root's document level. CompositeNavigation and FolderDocumentView read the
			// first folder level and its document level. FolderDocumentDocumentView reads the
			// first folder level and the document level of the second folder level. Ids that
			// cannot be reached stay unset.
			if (SiteType == HierarchySiteType.DocumentView)
			{
				if (rootHierarchyLevel != null)
				{
					if (rootHierarchyLevel.HasDocumentLevel)
					{
						hierarchyInfo.DocumentRepositoryId = rootHierarchyLevel.DocumentLevel.Repository.repositoryID;
					}
				}
			}
			
			else if (SiteType == HierarchySiteType.CompositeNavigation || SiteType == HierarchySiteType.FolderDocumentView)
			{
				if (rootHierarchyLevel != null)
				{
					if (rootHierarchyLevel.HasFolderLevel)
					{
						hierarchyInfo.FolderRepositoryId = rootHierarchyLevel.FolderLevel.Repository.repositoryID;

						if (rootHierarchyLevel.FolderLevel.HasDocumentLevel)
						{
							hierarchyInfo.DocumentRepositoryId = rootHierarchyLevel.FolderLevel.DocumentLevel.Repository.repositoryID;
						}
					}
				}
			}
			else if (SiteType == HierarchySiteType.FolderDocumentDocumentView)
			{
				if (rootHierarchyLevel != null)
				{
					if (rootHierarchyLevel.HasFolderLevel)
					{
						hierarchyInfo.FolderRepositoryId = rootHierarchyLevel.FolderLevel.Repository.repositoryID;

						if (rootHierarchyLevel.FolderLevel.HasFolderLevel)
						{
							if (rootHierarchyLevel.FolderLevel.FolderLevel.HasDocumentLevel)
							{
								hierarchyInfo.DocumentRepositoryId = rootHierarchyLevel.FolderLevel.FolderLevel.DocumentLevel.Repository.repositoryID;
							}
						}
					}
				}
			}
			
			return hierarchyInfo;
		}
		#region Referenced Components Handling

		internal void RefreshStatus()
		{
			// The first repository found that is not Active decides the status. Object levels are
			// checked before document levels. If every repository is Active, Status is left as it
			// was and is not reset.
			HierarchyLevelList list = GetFilteredLevels(0, 0, null, null);

			HierarchyLevelList documentLevels = new HierarchyLevelList();

			CollectDocumentLevels(rootHierarchyLevel, documentLevels);

			foreach (HierarchyLevel level in list)
			{
				if (level.Repository.Status != ComponentStatus.Active)
				{
					Status = level.Repository.Status;
					return;
				}
			}

			foreach (HierarchyLevel level in documentLevels)
			{
				if (level.Repository.Status != ComponentStatus.Active)
				{
					Status = level.Repository.Status;
					return;
				}
			}
		}

		#endregion

		internal void ApplyRecursiveConditions()
		{
			HierarchyLevelList list = GetFilteredLevels(0, 0, null, null);
			HierarchyLevelList documentLevels = new HierarchyLevelList();
			CollectDocumentLevels(rootHierarchyLevel, documentLevels);

			// Recursive holds only when there are at least two levels and each level has the same
			// RepositoryID as the one visited before it. For example, repository ids 5, 5, 5 give
			// true and 5, 7, 5 give false. A level whose RepositoryID is 0 is never compared with
			// its predecessor, because repId is still 0 at that point.
			Recursive = true;
			int repId = 0;
			// Zero or one level can never reference itself through another level, so such a
			// hierarchy is not recursive.
			if (list.Count <= 1)
			{
				Recursive = false;
			}
			else
			{
				foreach (HierarchyLevel level in list)
				{
					if (repId != 0)
					{
						if (level.RepositoryID != repId)
						{
							Recursive = false;
						}
					}

					repId = level.RepositoryID;
				}
			}
			HierarchyLevel folderLevel = null;
			HierarchyLevel hierarchyLevel = null;
			
			if (RootHierarchyLevel != null)
			{
				folderLevel = RootHierarchyLevel.FolderLevel;
			}
			else
				return;


			if (folderLevel != null)
			{
				hierarchyLevel = folderLevel.FolderLevel;
			}
			else
				return;

			// Each pass appends to InnerJoinCondition or WhereCondition rather than replacing it,
			// so running this method twice on the same levels adds every condition twice.
			if (Recursive)
			{
				foreach (HierarchyLevel level in list)
				{
					// Every level gets the same condition: the first folder level's row must carry
					// the foreign key of the level below it.
					string tmpString = string.Format("({0}.{1} IS NOT NULL)", folderLevel.LevelName, hierarchyLevel.ForeignKey);

					// Levels below depth 1 take the condition as an extra inner-join term joined
					// with " AND ". Depth-1 levels have no such join, so the condition goes into
					// their WHERE text, appended without a separator.
					if (level.Level > 1)
					{
						level.InnerJoinCondition = level.InnerJoinCondition + " AND " + tmpString;
					}
					else
					{
						level.WhereCondition += tmpString;
					}
				}

				foreach(HierarchyLevel level in documentLevels)
				{
					string tmpString = string.Format("({0}.{1} IS NOT NULL)", folderLevel.LevelName , hierarchyLevel.ForeignKey);

					// A document level is placed by its parent's depth, because the join that
					// holds the condition belongs to the parent.
					if (level.ParentLevel.Level > 1)
					{
						level.InnerJoinCondition = level.InnerJoinCondition + " AND " + tmpString;
					}
					else
					{
						level.WhereCondition += tmpString;
					}
				}				
			}
			else
			{
				// This applies only when the first folder level does not reference itself but the
				// second one does. The condition then uses the second level's table and the
				// foreign key of the level below it.
				if (!folderLevel.Recursive)
				{
                    if (hierarchyLevel != null && hierarchyLevel.Recursive)
					{
						HierarchyLevel hl = null;
						
						if (hierarchyLevel != null)
						{
							hl = hierarchyLevel.FolderLevel;
						}

						foreach (HierarchyLevel level in list)
						{
							string tmpString = string.Format("({0}.{1} IS NOT NULL)", hierarchyLevel.LevelName, hl.ForeignKey);

							// Only levels deeper than 1 receive the condition here. Depth-1 levels
							// and their document levels get no WHERE term in this branch.
							if (level.Level > 1)
							{
								level.InnerJoinCondition = level.InnerJoinCondition + " AND " + tmpString;
							}
						}

						foreach (HierarchyLevel level in documentLevels)
						{
							string tmpString = string.Format("({0}.{1} IS NOT NULL)", hierarchyLevel.LevelName, hl.ForeignKey);

							if (level.ParentLevel.Level > 1)
							{
								level.InnerJoinCondition = level.InnerJoinCondition + " AND " + tmpString;
							}
						}				
					}
				}
			}
		}


		/// <summary>
		/// Returns a HierarchyLevel given its levelID.  Seaching starts at the root hierarchy level.
		/// </summary>
		/// <param name="pLevelID">The levelID identifying the HierarchyLevel being sought.</param>
		/// <returns>A reference to the hierarchy level having the pLevelID argument as its level ID.</returns>
		internal HierarchyLevel FindLevelByID(int pLevelID)
		{
			// An ID of 0 stands for the root level, which carries no real level ID.
			if(pLevelID == 0)
			{
				return rootHierarchyLevel;
			}

			HierarchyLevel hl = FindLevelByID(rootHierarchyLevel, pLevelID);

			// A search can only return the root if the root itself matches. Both that result and
			// no match are reported as not found, so callers either get a non-root level or an
			// exception and never get null.
			if (hl == rootHierarchyLevel || hl == null)
			{
				throw
					new HierarchyLevelNotFoundException("HierarchyLevel id parameter, " +
					pLevelID.ToString() + ", could not be found in the hierarchy.");
			}

			return hl;
		}

		/// <summary>
		/// Gets all hierarchy levels that are specified by the levelnumber.
		/// </summary>
		/// <param name="levelNumber">The level number of the hierarchy levels that will be returned</param>
		/// <returns>A list of hierarchy levels</returns>
		/// <remarks>If you supplied 1 as the level number, this method will most likely return more than one HierarchyLevels because a hierarchy
		/// may have more than one path starting at level 1. That's why the return type of this method is HierarchyLevelList.<br>The argument must be greater
		/// than zero. The reason for this is the client request that is responsible for the document conversion does not know anything about the level number.
		/// The hierarchoy level object however has a method that returns the level number of its child folder level.
		/// This method was created to not waste performance because to get a hierarchy level object (client request folowns a 'hierarchy chain') every time a
		/// client request needs to know the child folder level number would finaly lead to a perfomrance blob. The argument 'zero' stands for 'get all hierarchy levels'.
		/// This is why we deniy levelNumber = 0 in this method. </br></remarks>
		internal HierarchyLevelList GetLevelsAtDepth(int levelNumber)
		{
			// 0 is rejected because GetFilteredLevels and other callers use 0 to mean all levels.
			// A depth always starts at 1.
			if (levelNumber == 0)
				throw new ArgumentException("Level parameter can not be null.");

			HierarchyLevelList ret = GetLevelsAtDepth(rootHierarchyLevel, levelNumber);

			return ret;
		}

		/// <summary>
		///  Get all inner hierarchy levels
		/// </summary>
		/// <remarks>If you pass a hierarchy levelID, then the search starts at this level. If lvlCount is not zero,
		/// the levels below a level mapped to the repository with that id are not searched.</remarks>
		/// <returns>List with all matching instances of HierarchyLevel</returns>
		internal HierarchyLevelList GetFilteredLevels(int levelID, int lvlCount, StringCollection fields, StringCollection objFields)
		{
			HierarchyLevelList list = new HierarchyLevelList();

			HierarchyLevel hierarchyLevel = rootHierarchyLevel;

			if (levelID > 0)
			{
				hierarchyLevel = FindLevelByID(levelID);
			}

			GetFilteredLevels(hierarchyLevel, lvlCount, list, fields,objFields);

			return list;
		}		

		/// <summary>
		/// Returns the parent level of the HierarchyLevel having the given levelID
		/// </summary>
		/// <param name="levelID">The levelID identyfying the HierarchyLevel whose parent is sought.</param>
		/// <returns>The parent hierarchy level or null</returns>
		internal HierarchyLevel GetParentLevel(int levelID)
		{
			return GetParentLevel(rootHierarchyLevel, levelID);
		}

		/// <summary>
		/// Searches; starts at the pLevel argument level and goes down the
		/// hierarchy branch rooted at this level searching for a HierarchyLevel
		/// that has a level ID equal to the pLevelID argument.
		/// </summary>
		/// <param name="pLevel">The level to use as the root for the seach for the hierarchy level having
		/// the level ID equal to the pLevelID arugment.</param>
		/// <param name="pLevelID">The sought for hierarchy level's ID.</param>
		/// <returns>The hierarchy level having the pLevelID argument as its ID or null if no
		/// such level exists.</returns>
		private HierarchyLevel FindLevelByID(HierarchyLevel pLevel, int pLevelID)
		{
			HierarchyLevel retLevel = null;

			// Document levels are checked before object levels. A document level is searched below
			// only when it is an InnerLevel, while object levels are always searched below.
			foreach (KeyValuePair<int, DocumentLevel> pair in pLevel.DocumentLevels)
			{
				DocumentLevel clevel = pair.Value;

				if(pLevelID == clevel.HierarchyLevel.LevelID)
				{
					return clevel.HierarchyLevel;
				}

				if (clevel.HierarchyLevel.LevelType == LevelType.InnerLevel)
				{
					retLevel = FindLevelByID(clevel.HierarchyLevel, pLevelID);

					if (retLevel != null)
					{
						return retLevel;
					}
				}
			}

			foreach (KeyValuePair<int, ObjectLevel> pair in pLevel.ObjectLevels)
			{
				ObjectLevel clevel = pair.Value;

				if(pLevelID == clevel.HierarchyLevel.LevelID)
				{
					return clevel.HierarchyLevel;
				}

				retLevel = FindLevelByID(clevel.HierarchyLevel, pLevelID);

				if (retLevel != null)
				{
					break;
				}
			}
			
			return retLevel;
		}

		/// <summary>
		/// Returns the levelNumber-th folder level, counted from the first level below the root
		/// hierarchy level that has a backward link.
		/// </summary>
		/// <param name="levelNumber">The number of the folder level, starting at the first recursive level.</param>
		/// <returns>The folder level found.</returns>
		internal HierarchyLevel GetRecursiveLevel(int levelNumber)
		{
			// The walk starts one level below the root and moves down folder levels until it
			// reaches the first level flagged Recursive. A levelNumber of 1 or less returns that
			// level, and each unit above 1 moves one folder level further down. For example, 3
			// returns the level two steps below the first recursive one.
			HierarchyLevel level = rootHierarchyLevel.FolderLevel;

			// navigate recursive from top to first level with backwardlink
			while (level.Recursive == false)
				level = level.FolderLevel;

			// if the root level is the last level with a backwardlink, then something went wrong
			if (level == rootHierarchyLevel)
				throw new ApplicationException("Unable to get folder level for hierarchy id: " + hierarchyID.ToString());
			
			int i = 1;
			// Running out of folder levels before reaching levelNumber throws instead of returning
			// a partial result.
			while(i<levelNumber)
			{
				i++ ;
				if (!level.HasFolderLevel)
				{
					throw new ApplicationException("Cannot get folder level for hierarchy id = " + hierarchyID + " and level = " + levelNumber);
				}
				level = level.FolderLevel;
			}
			return level ;
		}

		/// <summary>
		/// Starts at HierarchyLevel argument pLevel and recursivley goes down the object levels
		/// searching for the hierarchy levels having the level number given by pLevelID.
		/// </summary>
		/// <param name="pLevel">The level to start searching at.</param>
		/// <param name="pLevelID">The level number of the levels being sought</param>
		/// <returns>The list of levels found, or null.</returns>
		private HierarchyLevelList GetLevelsAtDepth(HierarchyLevel pLevel, int pLevelID)
		{
			// The result is null when no object level at this depth is found in the branch. Every
			// match in the branch is added to the list, and the loop goes on to the remaining
			// siblings.
			HierarchyLevelList list = null;

			foreach (KeyValuePair<int, ObjectLevel> pair in pLevel.ObjectLevels)
			{
				ObjectLevel clevel = pair.Value;

				if(pLevelID == clevel.HierarchyLevel.Level)
				{
					if (list == null)
						list = new HierarchyLevelList();

					list.Add(clevel.HierarchyLevel);
				}
				else
				{
					HierarchyLevelList subList = GetLevelsAtDepth(clevel.HierarchyLevel, pLevelID);

					if (subList != null)
					{
						if (list == null)
							list = new HierarchyLevelList();

						foreach (HierarchyLevel subLevel in subList)
							list.Add(subLevel);
					}
				}
			}

			return list;
		}

		private void GetFilteredLevels(HierarchyLevel pLevel, int lvlCount, HierarchyLevelList pList, StringCollection fields, StringCollection objFields)
		{
			bool fieldsFound = true;
			bool objFieldsFound = true;
			RepositoryFieldList repositoryFieldList = null;
			
			// Children are visited before their parent is added, so deeper levels come earlier in
			// pList than the levels above them.
			foreach (KeyValuePair<int, ObjectLevel> pair in pLevel.ObjectLevels)
			{
				ObjectLevel clevel = pair.Value;

				fieldsFound = true;
				objFieldsFound = true;

				// levels below a level of the repository given by lvlCount are not searched
				if (lvlCount == 0 || clevel.HierarchyLevel.RepositoryID != lvlCount)
				{
					GetFilteredLevels(clevel.HierarchyLevel, lvlCount, pList, fields, objFields);
				}
				
				// check if the document level's repositoryFields contain the objFields parameter
				if (objFields != null)
				{
					if (objFields.Count > 0)
					{
						if (clevel.HierarchyLevel.HasDocumentLevel)
						{
							repositoryFieldList = clevel.HierarchyLevel.DocumentLevel.Repository.repositoryFieldList;
                            
							foreach (string s in objFields)
							{
								if (!repositoryFieldList.Contains(s))
								{
									fieldsFound = false;
								}
							}
						}
						else
						{
							fieldsFound = false;
						}
					}
				}

				if (fields != null)
				{
					repositoryFieldList = clevel.HierarchyLevel.Repository.repositoryFieldList;
					
					foreach (string s in fields)
					{
						if (!repositoryFieldList.Contains(s))
						{
							objFieldsFound = false;
						}
					}
				}

				// Passing null for both filters returns every object level in the branch
				// unfiltered.
				if ((objFields == null) && (fields == null))
				{
					pList.Add(clevel.HierarchyLevel);
				}
				else
				{
					if ((fieldsFound) && (objFieldsFound))
					{
						pList.Add(clevel.HierarchyLevel);
					}
				}
			}
		}

		internal void CollectDocumentLevels(HierarchyLevel pLevel, HierarchyLevelList pList)
		{
			// Descendants are collected before a level's own document level. Only object levels
			// below pLevel contribute, so a document level attached directly to pLevel is not
			// collected.
			foreach (KeyValuePair<int, ObjectLevel> pair in pLevel.ObjectLevels)
			{
				ObjectLevel clevel = pair.Value;

				CollectDocumentLevels(clevel.HierarchyLevel, pList);
				
				if(clevel.HierarchyLevel.HasDocumentLevel)
				{
					pList.Add(clevel.HierarchyLevel.DocumentLevel);
				}
			}
		}

		/// <summary>
		/// Searches the branch rooted at pLevel for the parent of the level having the given level ID.
		/// </summary>
		/// <param name="pLevel">The level to start searching at.</param>
		/// <param name="pLevelID">The level ID of the level whose parent is sought.</param>
		/// <returns>The parent level, or null if the level is not found or is on level 1.</returns>
		private HierarchyLevel GetParentLevel(HierarchyLevel pLevel, int pLevelID)
		{
			HierarchyLevel retLevel = null;

			// A matching document level returns pLevel as its parent, even when pLevel is the
			// root.
			foreach (KeyValuePair<int, DocumentLevel> pair in pLevel.DocumentLevels)
			{
				if (pLevelID == pair.Value.HierarchyLevel.LevelID)
				{
					return pLevel;
				}
			}

			foreach (KeyValuePair<int, ObjectLevel> pair in pLevel.ObjectLevels)
			{
				ObjectLevel clevel = pair.Value;

				if (pLevelID == clevel.HierarchyLevel.LevelID)
				{
					// A depth-1 object level hangs directly under the root, which is not reported
					// as a parent, so null is returned.
					if (clevel.HierarchyLevel.Level == 1)
					{
						return null;
					}

					return pLevel;
				}

				retLevel = GetParentLevel(clevel.HierarchyLevel, pLevelID);

				if (retLevel != null)
				{
					break;
				}
			}

			return retLevel;
		}

		/// <summary>
		/// Sets the uri paths for all hierarchy levels below the given level
		/// </summary>
		/// <param name="pLevel"></param>
		/// <param name="p_uri"></param>
		/// <param name="p_imgSrc"></param>
		internal void BuildLevelPaths(HierarchyLevel pLevel, string p_uri, string p_imgSrc)
		{
			// NamedUriPath is built from the caption column, falling back to the first primary
			// key. UriPath is always built from the first primary key. Each child continues the
			// path passed down to it.
			string sHttpPath = PackedStringTable.ReadString(50394);
			string uri = p_uri;
			string imgSrc = p_imgSrc;

			foreach (KeyValuePair<int, ObjectLevel> pair in pLevel.ObjectLevels)
			{
				ObjectLevel clevel = pair.Value;
				
				ResultFormat3 resFormat2 = clevel.HierarchyLevel.ResultFormat;
				uri = p_uri;
				imgSrc = p_imgSrc;

				// get id column dataType
				FieldType idColDataType = clevel.HierarchyLevel.Repository.FirstPrimaryKey.DataType;
				string idColName = clevel.HierarchyLevel.Repository.FirstPrimaryKey.ColumnName;

				// When a caption column is named, it replaces the key column's name here even if
				// the repository lacks that field. The key's data type is then kept unless the
				// check below finds the field.
				if (clevel.HierarchyLevel.ResultFormat != null)
				{
					if (!string.IsNullOrEmpty(clevel.HierarchyLevel.ResultFormat.NodeCaptionColumnname))
					{
						idColName = clevel.HierarchyLevel.ResultFormat.NodeCaptionColumnname;
					}	
				}

				if (resFormat2 != null)
				{
					if (!string.IsNullOrEmpty(resFormat2.NodeCaptionColumnname) )
					{
						// The data type is taken from the repository field only when the
						// repository returned by RepositoryManager lists that column. That type
						// decides whether GetColVal wraps the value.
						if (HierarchyModule.RepositoryManager.GetRepository(clevel.HierarchyLevel.RepositoryID, true).repositoryFieldList.Contains(resFormat2.NodeCaptionColumnname))
						{
							RepositoryField tmpRepositoryField = (RepositoryField)(HierarchyModule.RepositoryManager.GetRepository(clevel.HierarchyLevel.RepositoryID, true).repositoryFieldList[resFormat2.NodeCaptionColumnname]);

							idColName = resFormat2.NodeCaptionColumnname;
							idColDataType = tmpRepositoryField.DataType;
						}
					}
				}

				string tmpColVal = GetColVal(clevel.HierarchyLevel.Repository.FirstPrimaryKey.DataType, clevel.HierarchyLevel.LevelName, clevel.HierarchyLevel.Repository.FirstPrimaryKey.ColumnName);
				string tmpSColVal = GetColVal(idColDataType, clevel.HierarchyLevel.LevelName, idColName);


				if( ConfigurationFileManager.IsMSSQL)
				{
					// Depth-1 levels start the path with no separator, so the path never begins
					// with one.
					uri = uri + (clevel.HierarchyLevel.Level == 1 ? "" : PackedStringTable.ReadString(102673) + sHttpPath + PackedStringTable.ReadString(102682)) + tmpSColVal;
					
					imgSrc = imgSrc + (clevel.HierarchyLevel.Level == 1 ? "" : PackedStringTable.ReadString(102673) + sHttpPath + PackedStringTable.ReadString(102682)) + "LEVEL" + clevel.HierarchyLevel.LevelID.ToString() + "NAME=" + tmpColVal;
				}
				else if (ConfigurationFileManager.IsOracle)
				{
					// For Oracle, NamedUriPath decides the separator by whether the accumulated
					// uri is still empty, while UriPath decides it by level depth.
					uri = uri + (uri == "" ? "" : PackedStringTable.ReadString(102702) + sHttpPath + PackedStringTable.ReadString(102713)) + tmpSColVal;
					
					imgSrc = imgSrc + (clevel.HierarchyLevel.Level == 1 ? "" : PackedStringTable.ReadString(102702) + sHttpPath + PackedStringTable.ReadString(102713)) + "LEVEL" + clevel.HierarchyLevel.LevelID.ToString()+ PackedStringTable.ReadString(102724) + tmpColVal;
				}

				// These paths are set before recursing, because each child's paths extend its
				// parent's.
				clevel.HierarchyLevel.NamedUriPath = uri;
				clevel.HierarchyLevel.UriPath = imgSrc;

				BuildLevelPaths(clevel.HierarchyLevel, uri, imgSrc);
			}
		}
		/// <summary>
		/// Returns string with enhacement of column value for uri parameter 
		/// </summary>
		/// <param name="dataType"> Datatype of the column</param>
		/// <param name="levelName">Level name the column belongs to</param>
		/// <param name="columnName">Real column name</param>
		/// <returns></returns>
		private string GetColVal(FieldType dataType, string levelName, string columnName)
		{
			string getColVal = "";

			if(ConfigurationFileManager.IsMSSQL)
			{
				// Character, date and GUID columns are wrapped in extra text before and after the
				// column reference. Other types, such as numeric ones, are referenced bare as
				// level.column.
				if (dataType == FieldType.NCHAR ||
					dataType == FieldType.NVARCHAR || 
					dataType == FieldType.CHAR || 
					dataType == FieldType.DATETIME || 
					dataType == FieldType.VARCHAR || 
					dataType == FieldType.TEXT ||
					dataType == FieldType.SMALLDATETIME ||
					dataType == FieldType.NTEXT ||
					dataType == FieldType.UNIQUEIDENTIFIER)
				{

					getColVal = PackedStringTable.ReadString(102737) + levelName + "." + columnName + PackedStringTable.ReadString(102748);
				}
				else
				{
					getColVal = levelName + "." + columnName;
				}
			}
			else if (ConfigurationFileManager.IsOracle)
			{
				if (dataType == FieldType.NCHAR ||
					dataType == FieldType.NVARCHAR || 
					dataType == FieldType.CHAR || 
					dataType == FieldType.DATETIME || 
					dataType == FieldType.VARCHAR || 
					dataType == FieldType.TEXT ||
					dataType == FieldType.SMALLDATETIME ||
					dataType == FieldType.NTEXT ||
					dataType == FieldType.UNIQUEIDENTIFIER)
				{

					getColVal = PackedStringTable.ReadString(102785) + levelName + "." + columnName + PackedStringTable.ReadString(17179);
				}
				else
				{
					getColVal = levelName + "." + columnName;
				}
			}
			// When the database is neither MSSQL nor Oracle, the result is an empty string.
			return getColVal;
		}

		
		/// <summary>
		/// Gets all hierarchy levels that are mapped to the repository with the id that parameter has.
		/// </summary>
		/// <param name="repositoryId">id of the repository where you want to know the mapped hierarchy levels</param>
		/// <returns>An list of HierarchyLevel objects</returns>
		public List<HierarchyLevel> GetHierarchyLevelsByRepId(int repositoryId)
		{
			List<HierarchyLevel> levels = new List<HierarchyLevel>();

			HierarchyLevel rootLevel = null;

			// Only the chain of first folder levels is walked, starting at the root's folder level
			// or, if there is none, at its document level. Each step also checks that level's
			// document level. The root itself is never included.
			if (rootHierarchyLevel.HasFolderLevel)
				rootLevel = rootHierarchyLevel.FolderLevel;
			else if (rootHierarchyLevel.HasDocumentLevel)
				rootLevel = rootHierarchyLevel.DocumentLevel;

			while (rootLevel != null)
			{
				if (rootLevel.RepositoryID == repositoryId)
					levels.Add(rootLevel);

				if (rootLevel.HasDocumentLevel)
					if (rootLevel.DocumentLevel.RepositoryID == repositoryId)
						levels.Add(rootLevel.DocumentLevel);

				if (rootLevel.HasFolderLevel)
					rootLevel = rootLevel.FolderLevel;
				else 
					rootLevel = null;
			}

			return levels;
		}

		private HierarchyLevel FindLevelByTable(HierarchyLevel pLevel, int levelNumber, string tableName, LevelType type)
		{
			HierarchyLevel retLevel = null;

			// A document level matches only when the type asked for is InnerLevel or ArchiveLevel,
			// and a folder level matches only for FolderLevel. Table names are compared
			// case-insensitively with the invariant culture, and a levelNumber of -1 matches any
			// depth.
			HierarchyLevel tmpLevel = pLevel.DocumentLevel;
			if (tmpLevel != null)
			{
				if (String.Equals(tableName, tmpLevel.TableName, StringComparison.InvariantCultureIgnoreCase))
				{
					if (type == LevelType.InnerLevel || type == LevelType.ArchiveLevel)
					{
						if (levelNumber == -1 || levelNumber == tmpLevel.Level)
							return tmpLevel;
					}
				}
			}

			tmpLevel = pLevel.FolderLevel;
			if (tmpLevel != null)
			{
				if (String.Equals(tableName, tmpLevel.TableName, StringComparison.InvariantCultureIgnoreCase) && type == LevelType.FolderLevel)
				{
					if (levelNumber == -1 || levelNumber == tmpLevel.Level)
						return tmpLevel;
				}

				// The descent follows only the folder chain, and a document level is checked
				// before the folder level next to it. The result is null when nothing matches.
				retLevel = FindLevelByTable(tmpLevel, levelNumber, tableName, type);
			}

			return retLevel;
		}

		/// <summary>
		/// Gets a HierarchyLevel by its table name
		/// </summary>
		/// <param name="tableName">tableName</param>
		/// <returns>The HierarchyLevel that as been found, or null</returns>
		internal HierarchyLevel FindLevelByTable(string tableName, LevelType type)
		{
			HierarchyLevel level = FindLevelByTable(rootHierarchyLevel, -1, tableName, type);

			// Matching the root is reported as an exception, while no match returns null.
			if (level == rootHierarchyLevel)
			{
				throw new Exception(PackedStringTable.ReadString(102529) + tableName);
			}

			return level;
		}

		internal HierarchyLevel FindLevelByIDAndTable(int levelNumber, string tableName, LevelType type)
		{
			HierarchyLevel level = FindLevelByTable(rootHierarchyLevel, levelNumber, tableName, type);

			if (level == rootHierarchyLevel)
			{
				throw new Exception(PackedStringTable.ReadString(102529) + tableName);
			}

			return level;
		}

		/// <summary>
		/// Creates a HierarchyLevelInfo from a HierarchyLevel.
		/// </summary>
		/// <param name="levelID">The ID of the level from which the HierarchyLevelInfo is created.</param>
		/// <returns>The newly created HierarchyLevelInfo.</returns>
		public HierarchyLevelInfo GetHierarchyLevelInfo(int levelID)
		{
			// FindLevelByID throws for an unknown non-zero ID. An ID of 0 returns a clone of the
			// root level.
			HierarchyLevel level = FindLevelByID(levelID);
			if (level != null) 
				return level.Clone();

			throw new ApplicationException("Cannot find HierarchyLevel with id = " + levelID.ToString());
		}

		#region Public Properties

		/// <summary>
		/// Gets/Sets the ComponentID
		/// </summary>
		[XmlAttribute]
		public string ComponentID
		{
			get { return componentID; }
			set { componentID = value; }
		}

		/// <summary>
		/// Gets or sets the InternalID
		/// </summary>
		[XmlAttribute]
		public string InternalID
		{
			get { return internalID; }
			set { internalID = value;}
		}

		/// <summary>
		/// Gets/Sets the database ID for the hierarchy
		/// </summary>
		[XmlIgnore]
		public int ID
		{
			get { return hierarchyID; }
			set { hierarchyID = value; }
		}

		/// <summary>
		/// Gets the DecendentObjects for this hierarchy
		/// </summary>
		public DependentObjectList DependentObjects
		{
			get 
			{
				// The list is created on first read, so this getter never returns null unless null
				// was assigned through the setter.
				if (dependentObjects == null)
				{
					dependentObjects = new DependentObjectList();
				}
				return dependentObjects; 
			}
			set 
			{
				dependentObjects = value;
			}
		}

		/// <summary>
		/// Removes a dependentObject from the list of dependentObjects
		/// </summary>
		/// <param name="component">The component whose dependecy is to be removed</param>
		/// <returns>true if successful</returns>
		public bool RemoveDependency(IComponent component)
		{
			return DependentObjectList.RemoveDependency(DependentObjects, component, (IComponent)this);
		}

		/// <summary>
		/// Gets or sets the row id of this hierarchy as it is stored in the hierarchy info table.
		/// </summary>
		[XmlAttribute]
		public int HierarchyID
		{
			get { return hierarchyID; }
			set { hierarchyID = value; }
		}

		/// <summary>
		/// Gets or sets the hierarchy name.
		/// </summary>
		[XmlAttribute]
		public string HierarchyName
		{
			get { return hierarchyName; }
			set { hierarchyName = value; }
		}

		/// <summary>
		/// Gets or sets the description of this hierarchy.
		/// </summary>
		[XmlAttribute]
		public string HierarchyDesc
		{
			get { return hierarchyDesc; }
			set { hierarchyDesc = value; }
		}

		/// <summary>
		/// Gets or sets the hierarchy type.
		/// </summary>
		[XmlAttribute]
		public HierarchyType HierarchyType
		{
			get { return hierarchyType; }
			set { hierarchyType = value; }
		}
		/// <summary>
		/// Gets or sets the status of this component.
		/// </summary>
		[XmlIgnore]
		public ComponentStatus Status {get; set;}

		/// <summary>
		/// Gets the root HierarchyLevel of this hierarchy; 
		/// </summary>
		public HierarchyLevel RootHierarchyLevel
		{
			get { return rootHierarchyLevel ; }
			set { rootHierarchyLevel = value ; }
		}

		/// <summary>
		/// Gets or sets the archive of this hierarchy.
		/// </summary>
		[XmlAttribute]
		public string Archive
		{
			get
			{
				return archive;
			}
			set
			{
				archive = value;
			}
		}

		[XmlIgnore]
		public short ArchiveId { get; set; }

		[XmlAttribute]
		public int TenantId
		{
			get { return _tenantId; }
			set { _tenantId = value; }
		}

		[XmlAttribute]
		public bool GlobalSearchAllowed
		{
			get { return _globalSearchAllowed; }
			set { _globalSearchAllowed = value; }
		}

		/// <summary>
		/// Gets or sets the level count for this hierarchy
		/// </summary>
		[XmlAttribute]
		public int LevelCount
		{
			get { return levelCount; }
			set { levelCount = value; }
		}
		/// <summary>
		/// Gets or sets whether the hierarchy supports recursion.
		/// </summary>
		[XmlIgnore]
		public bool Recursive { get; set; }

		[XmlAttribute]
		public HierarchyInfo.FtIndex IndexForFulltext
		{
			get { return indexForFulltext; }
			set { indexForFulltext = value; }
		}

		/// <summary>
		/// Gets the hierarchy site type
		/// </summary>
		[XmlAttribute]
		public HierarchySiteType SiteType
		{
			get { return siteType; }
			set { siteType = value; }
		}
		#endregion
	}
}
