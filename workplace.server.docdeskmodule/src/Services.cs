/*
 * Exposes the DocDesk module to remote callers: as a MarshalByRefObject, a client calls this
 * object through a proxy, and most methods just pass their arguments to the single DocDeskModule
 * instance and return its result unchanged. Two methods query the database directly instead. They
 * look up the repository through the hierarchy module services and report whether its table
 * already has a given column. The two Ensure methods are the matching calls that go through
 * DocDeskModule's table methods for those columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nornenia;
using Nornenia.Archive;
using Nornenia.Archive.Common;

using Nornenia.API;

namespace workplace.server.docdeskmodule {
	/// <summary>Services der DocDeskModule</summary>
	public class Services : MarshalByRefObject
	{
		/// <summary>The log4net logger used by this class and all derived classes</summary>
		public static readonly log4net.ILog log = log4net.LogManager.GetLogger( typeof( Services ) );

		/// <summary>GetPoolCollection</summary>
		public PoolCollection GetPoolCollection(NorneniaUserId norneniaUserId)
		{
			// Pure pass-through: the pool collection for the given user comes entirely from the
			// module instance.
			return DocDeskModule.instance().GetPoolCollection(norneniaUserId);
		}

		/// <summary>Ermittelt die verfuegbaren Dokumentbelegungen</summary>
		/// <returns>Liste mit Dokumentbelegungen</returns>
		public List<Stamp> availablestamps(string archive, string archiveunit)
		{
			global::wpcommon.Logger.Log.Debug("availabestamps");
			// The debug text is a fixed string, so the archive and unit values do not appear in
			// the log.
			return DocDeskModule.instance().availablestamps(archive, archiveunit);
		}

		/// <summary>Ermittelt die verfuegbaren Dokumentbelegungen</summary>
		/// <returns>Liste mit Dokumentbelegungen</returns>
		public List<Stamp> availablestamps4user(string userName, string archive, string archiveunit)
		{
			global::wpcommon.Logger.Log.Debug("availabestamps");
			return DocDeskModule.instance().availablestamps4user(userName, archive, archiveunit);
		}

		public UserTreeNode rootnode(NorneniaUserId norneniaUserId)
		{
			return DocDeskModule.instance().rootnode();
		}

		public Hashtable GetDocumentData(string eid)
		{
			// The eid is concatenated into the debug message as given; the data itself comes from
			// the module's user properties for that eid.
			wpcommon.Logger.Log.Debug("DocDeskModule.Services.GetDocumentData('" + eid + "'")  ;
			return DocDeskModule.instance().GetUserProperties(eid);
		}                                

		/// <summary>Test-Service für das SilverlightLabel auf der Client-Seite</summary>		
		/// <returns>Leere Zeichenkette, die auf dem Client geparst wird</returns>
		public string ping()
		{
			global::wpcommon.Logger.Log.Debug("DocDeskModule.Services.ping()");
			return "";
		}

		/// <summary>Ermittelt die Liste auschgecheckter Dokumente für die aktuelle Arbeitsgruppe</summary>
		/// <returns>Die Liste der gefundenen Dokumente</returns>
		public List<IDocumentDescription> GetCheckedOutDocList()
		{
			return DocDeskModule.instance().GetAllDocumentDescriptions();
		}

		public IList<IDocument> DocVersions(NorneniaUser currentUser, string uri, bool excludeContentInfo = false )
		{
			wpcommon.Logger.Log.DebugFormat("DocVersions uri: {0}", uri);
			return DocDeskModule.instance().GetDocumentVersions(currentUser, uri, excludeContentInfo);
		}

		public bool IsDocAssignedToTask(string eid)
		{
			// The answer is exactly the module's DocumentExists result for this eid.
			return DocDeskModule.instance().DocumentExists(eid);
		}

		public TableDDLResult EnsureWebDavNameColumn(int hierarchyId, int levelId, bool isComputed = false, string computedExpression = "")
		{
			if( log.IsDebugEnabled )
			{
                // Methodname.Create supplies the format string, and the four values fill its
                // placeholders in this order. The check on IsDebugEnabled avoids building the
                // message when debug logging is off.
                log.DebugFormat(Methodname.Create(string.Empty, typeof(Services).FullName), hierarchyId, levelId, isComputed, computedExpression);
			}

			return DocDeskModule.instance().CreateHierarchyLevelTable(hierarchyId, levelId, isComputed, computedExpression);
		}

		public bool WebDavNameExists(int repositoryId)
		{
			// The repository is needed only for its fullTableName, which names the table whose
			// columns are checked.
			var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, false);
			var result = false;

			// The using block disposes the connection right after the single column check, so each
			// call works on a connection of its own.
			using( var norneniaDBConnection = global::wpcommon.ConfigurationFileManager.NorneniaDbConnection )
			{
				// Reports whether the repository's table already has the GlobalNorneniaFullPath column,
				// which serves as the WebDAV name column. Callers can check this before calling
				// EnsureWebDavNameColumn.
				result = norneniaDBConnection.CheckTableColumn(null, repository.fullTableName, FolderFields.GlobalNorneniaFullPath.ToString() );
			}

			return result;
		}

		public TableDDLResult EnsureDeletedColumn(int repositoryId, HierarchyCommon.RepositoryObjectType repositoryObjectType, bool isComputed = false, string computedExpression = "")
		{
			if( log.IsDebugEnabled )
			{
                // repositoryObjectType is not among the logged values; only the id and the
                // computed-column settings are.
                log.DebugFormat(Methodname.Create(string.Empty, typeof(Services).FullName), repositoryId, isComputed, computedExpression);
			}

			return DocDeskModule.instance().CreateRepositoryTable(repositoryId, repositoryObjectType, isComputed, computedExpression);

		}

		public bool DeletedColumnExists(int repositoryId, HierarchyCommon.RepositoryObjectType repositoryObjectType)
		{
			var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, false);
			var result = false;

			var tableColumnName = "";
			// Both branches pick FolderFields.Deleted, so repositoryObjectType does not change
			// which column name is checked.
			if (repositoryObjectType == HierarchyCommon.RepositoryObjectType.Docs)
			{
				tableColumnName = FolderFields.Deleted.ToString();
			}
			else
			{
				tableColumnName = FolderFields.Deleted.ToString();
			}
			// As in WebDavNameExists, the connection lives only for this one check, and result
			// keeps whatever CheckTableColumn returns.
			using( var norneniaDBConnection = global::wpcommon.ConfigurationFileManager.NorneniaDbConnection )
			{
				result = norneniaDBConnection.CheckTableColumn(null, repository.fullTableName, tableColumnName );
			}

			return result;
		}
	} // class Services
} // namespace
