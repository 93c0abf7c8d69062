/*
 * Carries search results in two shapes. Result holds a navigation view: the item's DataSet, a
 * child table, a document table and the SearchContent whose paths give the URIs, with flags that
 * tell whether each level was loaded and whether it has rows. FlatResult is a flat list of
 * ResultItem records with a status. ResultItem stores one hit and turns its URI string into a
 * NamedItemURI at construction.
 */
using System;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using SearchBoxCommon;
using System.IO;
using System.Collections.Generic;
using Nornenia.API;

namespace Ixvavik {
	#region Result Class

	[ Serializable ]
	public class Result {
		#region Public Properties
		/// <summary>
		/// Needs item set and holding at least one table; only the first table is used.
		/// </summary>
		public DataTable ItemTable {
			get {
				return item.Tables[ 0 ];
			}
		}

		/// <summary>
		/// Checks item and the first table before their name, then treats a table named nocontext
		/// as no item, so such a result reports false.
		/// </summary>
		public bool HasItem { 
			get {
				if ( item != null ) {
					if ( ItemTable != null ) {
						return ( ItemTable.TableName != "nocontext" );
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Needs item set; true exactly when the first table carries the nocontext name.
		/// </summary>
		public bool IsRoot {
			get {
				return ( ItemTable.TableName == "nocontext" );
			}
		}

		/// <summary>
		/// A non-null table only means the child level was loaded; HasKids additionally needs at
		/// least one row.
		/// </summary>
		public bool HasKidsLevel {
			get {
				return ( kids != null );
			}
		}

		public bool HasKids {
			get {
				if ( HasKidsLevel )
					return ( kids.Rows.Count > 0 );
				return false;
			}
		}

		public void SetKids( DataTable newkids ) {
			kids = newkids;
		}

		public string KidMessage {
			get {
				return kidMessage;
			}
			set {
				kidMessage = value;
			}
		}

		public DataTable Kids {
			get {
				return kids;
			}
		}

		public TableInfo KidsInfo {
			get {
				return new TableInfo( kids );
			}
		}

		/// <summary>
		/// Null means the document level was not loaded; an empty table means it was loaded with no
		/// rows, which HasDocuments reports as false.
		/// </summary>
		public bool HasDocumentLevel {
			get {
				return ( documents != null );
			}
		}

		public bool HasDocuments {
			get {
				if ( HasDocumentLevel ) {
					return ( documents.Rows.Count > 0 );
				}
				return false;
			}
		}

		public void ClearDocuments() {
			documents = null;
		}

		/// <summary>
		/// Replaces the reference with the given table, as SetDocuments does; the table is not
		/// copied.
		/// </summary>
		public void ChangeDocuments( System.Data.DataTable newdoctable )
		{
			documents = newdoctable;
		}

		public void SetDocuments( System.Data.DataTable newdoctable )
		{
			documents = newdoctable;
		}

		/// <summary>
		/// Takes the resid extended property of the document table, splits it on '~' and converts
		/// the third part; for a resid of a~b~17 the result is 17. A missing property, fewer than
		/// three parts or non-numeric text makes this throw.
		/// </summary>
		public int LevelID {
			get {
				return Convert.ToInt32( ( (string)documents.ExtendedProperties[ "resid" ] ).Split( '~' )[ 2 ] );
			}
		}

		public DataTable Documents {
			get {
				return documents;
			}
		}

		/// <summary>
		/// Builds a new list on each read from the EID column; a cell that is DBNull or not a
		/// string is added as null, and an absent or empty document table gives an empty list.
		/// </summary>
		public System.Collections.Generic.List<string> DocumentEids {
			get {
				var results = new System.Collections.Generic.List<string>();

				if ( HasDocuments ) {
					foreach ( DataRow row in documents.Rows ) {
						string eid = ( row[ "EID" ] ) as string;
						results.Add( eid );
					}
				}

				return results;
			}
		}

		public TableInfo DocumentInfo {
			get {
				return new TableInfo( documents );
			}
		}

		public string ParentURI {
			get {
				return searchcontent.ParentPath;
			}
		}

		public string URI {
			get {
				return searchcontent.Path;
			}
		}

		/// <summary>
		/// Parses URI afresh on every read; an ItemURI is returned as is, an XmlItemURI is
		/// converted with GetItemUri, and any other kind raises an ApplicationException naming the
		/// URI.
		/// </summary>
		public ItemURI ItemUri {
			get {

				IUri uri = null;
				uri = ItemURI.NewUriType(URI);
				if (uri is ItemURI)
					return (ItemURI)uri;
				else if (uri is XmlItemURI)
					return ((XmlItemURI)uri).GetItemUri();
				else
					throw new ApplicationException( string.Format("Неожиданный формат URI {0}", URI));
			}
		}

		/// <summary>
		/// Compares the two path strings exactly; a result whose path equals its parent path has no
		/// parent.
		/// </summary>
		public bool HasParent {
			get {
				return ( URI != ParentURI );
			}
		}

		public int TenantId {
			get {
				return tenantId;
			}
			set {
				tenantId = value;
			}
		}

		public StatusCode Status {
			get {
				return statusCode;
			}
			set {
				statusCode = value;
			}
		}
		public string StatusMessage {
			get {
				return statusMessage;
			}
			set {
				statusMessage = value;
			}
		}
		
		#endregion
		/// <summary>
		/// Success is an alias of Ok, both 1, so a status set to either compares equal to both.
		/// </summary>
		public enum StatusCode { 
			NotSet = 0,
			Ok = 1,
			Error = 2,
			Warning = 3,
			// Used by the search engine; the numbers are this project's own.
			Success = Ok
		}
		#region ToString
		/// <summary>
		/// Reads ParentURI, so searchcontent must be set; an item with kids and documents gives HAS
		/// ITEM HAS KIDS HAS DOCS followed by a new line, a tab and the parent URI.
		/// </summary>
		public override string ToString() {
			string retval = "";
			if( item != null ) retval += "HAS ITEM ";
			if ( kids != null ) retval += "HAS KIDS ";
			if( HasDocumentLevel ) retval += "HAS DOCS ";
			retval += "\n\t URI : " + ParentURI;
			return retval;
		}
		#endregion

		#region Public members
		public DataSet item;
		DataTable kids;
		string kidMessage;
		DataTable documents;
		public SearchContent searchcontent;
		private int tenantId;
		StatusCode statusCode;
		private string statusMessage;
		#endregion

		#region Constructors
		public Result() {
		}
		#endregion
	}
	#endregion

	#region FlatResult Class

	/// <summary>
	/// Unlike Result, has no table levels; ResultItems stays null until assigned.
	/// </summary>
	[ Serializable ]
	public class FlatResult {
		#region Publics
		public SearchContent SearchContent {
			get { return searchContent; }
			set { searchContent = value; }
		}

		public ResultItem.Collection ResultItems {
			get { return resultItems; }
			set { resultItems = value; }
		}

		public Result.StatusCode StatusCode {
			get { return statusCode; }
			set { statusCode = value; }
		} 

		public string StatusString
		{
			get { return statusString; }
			set { statusString = value; }
		}

		public bool MoreResultFound
		{
			get { return moreResultFound; }
			set { moreResultFound = value; }
		}
		#endregion

		#region Constructor
		public FlatResult()
		{
		}
		#endregion

		#region Private members
		ResultItem.Collection resultItems;
		SearchContent searchContent;
		Result.StatusCode statusCode;
		string statusString;
		bool moreResultFound;
		#endregion
	}

	#endregion

	#region ResultItem Class
	[Serializable]
	public class ResultItem
	{
		#region public properties

		public string Eid
		{ get { return eid; } }

		public string Title
		{ get { return title; } }

		public DateTime LastModifiedDate
		{ get { return lastModifiedDate; } }

		public string LastModifiedBy
		{ get { return lastModifiedBy; } }

		public NamedItemURI NamedItemURI
		{ get { return namedItemURI; } }

		public int ContentCount
		{ get { return contentCount; } }

		public ResultItemType ItemType
		{ get { return itemType; } }

		public int RepositoryId
		{ get { return repositoryId; } }

		public bool HasForm
		{ get { return hasForm; } }

		public int LevelId
		{ get { return levelId; } }

		public List<string> ReadableProps
		{ get { return readableProps; } set { readableProps = value; } }

		/// <summary>
		/// Reading an empty list adds one EID property holding this item's eid with type STRING, so
		/// the first read of a fresh item changes the list; a list set with entries is returned
		/// untouched.
		/// </summary>
		public List<wpcommon.DocProperty> MasterItemProps
		{
			get {
				if (masterItemProps.Count == 0) {
					masterItemProps.Add(new wpcommon.DocProperty("EID", eid, "STRING"));
				}
				return masterItemProps;
			}
			set { masterItemProps = value; }
		}
		
		public string HierarchyName
		{ get { return hierarchyName; } set { hierarchyName = value; } }


		#endregion


		#region Constructor

		/// <summary>
		/// The uri string is not kept; only the NamedItemURI built from it is stored.
		/// </summary>
		public ResultItem( string eid ,
						   string uri,
							string title ,
							DateTime lastModifiedDate ,
							string lastModifiedBy ,
							int contentCount ,
							ResultItemType ritype,
							int repositoryId,
							bool hasForm,
							int levelId
			)
		{
			this.eid = eid;
			this.title = title;
			this.lastModifiedDate = lastModifiedDate;
			this.lastModifiedBy = lastModifiedBy;
			this.contentCount = contentCount;
			this.itemType = ritype;
			this.repositoryId = repositoryId;
			this.hasForm = hasForm;
			this.levelId = levelId;

			namedItemURI = new NamedItemURI( uri );
		}


		#endregion


		#region Private members

		string title;
		string eid;
		protected NamedItemURI namedItemURI;
		DateTime lastModifiedDate;
		string lastModifiedBy;
		int contentCount;
		private ResultItemType itemType;
		private int repositoryId;
		bool hasForm;
		int levelId;
		List<string> readableProps = new List<string>();
		List<wpcommon.DocProperty> masterItemProps = new List<wpcommon.DocProperty>();
		string hierarchyName;

		#endregion

		#region inner types

		//Simple Hard-code type of ResultItem Collections
		[Serializable]
		public class Collection : System.Collections.Generic.List<ResultItem>
		{
			public Collection()
			{}
		}
		#endregion
	}
	#endregion


}
