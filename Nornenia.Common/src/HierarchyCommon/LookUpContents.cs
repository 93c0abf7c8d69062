/*
 * Holds lookup-table data for the loader: LookUpContents is a container that carries a table name,
 * the column names and a list of LookUpContent rows, and each row carries its own table name,
 * columns and list of values. Both types expose their ids as XML attributes and implement the
 * loader's IComponent with a lazily created DependentObjects list. RemoveDependency on either type
 * hands that list, the component to drop and the object itself to
 * DependentObjectList.RemoveDependency and returns its result.
 */
using System;
using System.Xml.Serialization;
using inPoint.Common;
using Nornenia.API;
using Nornenia.API.Loader;

namespace HierarchyCommon
{

	#region LookUp Content Container

	//Container class
	public class LookUpContents : Nornenia.API.Loader.IComponent
	{
		#region public methods & properties

		/// <summary>
		/// Created empty by the constructor, so rows can be added straight away; assigning null
		/// here leaves it null.
		/// </summary>
		public System.Collections.Generic.List<LookUpContent> Contents
		{
			get { return Contents_Field; }
			set { Contents_Field = value; }
		}

		/// <summary>
		/// Not set by the constructor, so it stays null until assigned.
		/// </summary>
		public System.Collections.Generic.List<string> Columns
		{
			get { return Columns_Field; }
			set { Columns_Field = value; }
		}

		[XmlAttribute]
		public string TableName
		{
			get { return this.tableName_Field; }
			set { this.tableName_Field = value; }
		}

		[XmlAttribute]
		public int RepositoryID
		{
			get { return this.repositoryID_Field; }
			set { this.repositoryID_Field = value; }
		}

		[XmlAttribute]
		public string ComponentID
		{
			get { return this.componentID_Field; }
			set { this.componentID_Field = value; }
		}

		[XmlAttribute]
		public string InternalID
		{
			get { return this.internalID_Field; }
			set { this.internalID_Field = value; }
		}

		[XmlAttribute]
		public int ID
		{
			get { return this.iD_Field; }
			set { this.iD_Field = value; }
		}

		/// <summary>
		/// Never returns null: a missing list, including one cleared by assigning null, is
		/// recreated on the next read.
		/// </summary>
		public DependentObjectList DependentObjects
		{
			get
			{
				//Check for null & create
				if ( dependentObjects_Field == null )
				{
					dependentObjects_Field = new DependentObjectList();
				}
				return dependentObjects_Field;
			}
			set { dependentObjects_Field = value; }
		}


		/// <summary>
		/// Reads DependentObjects rather than the field, so the list is created first if absent,
		/// and passes this object as the owner.
		/// </summary>
		public bool RemoveDependency( IComponent component )
		{
			return DependentObjectList.RemoveDependency(
				DependentObjects, component, (Nornenia.API.Loader.IComponent)this );
		}

		#endregion

		#region Constructor

		public LookUpContents()
		{
			Contents_Field = new System.Collections.Generic.List<LookUpContent>();
		}


		#endregion

		#region Private members

		string componentID_Field;

		string internalID_Field;

		int iD_Field;

		int repositoryID_Field;

		DependentObjectList dependentObjects_Field;

		System.Collections.Generic.List<string> Columns_Field;

		System.Collections.Generic.List<LookUpContent> Contents_Field;

		string tableName_Field;

		#endregion
	}

	#endregion

	#region LookUp Description

	[Serializable]
	public class LookUpContent : Nornenia.API.Loader.IComponent
	{
		#region public methods & properties


		[XmlAttribute]
		public string TableName
		{
			get { return this.tableName_Field; }
			set { this.tableName_Field = value; }
		}

		/// <summary>
		/// Ignored by XmlSerializer, so a row's column names are not written with it, while the
		/// container's Columns list carries no such attribute.
		/// </summary>
		[XmlIgnore]
		public System.Collections.Generic.List<string> Columns
		{
			get { return this.Columns_Field; }
			set { this.Columns_Field = value; }
		}

		public System.Collections.Generic.List<Object> Values
		{
			get { return this.Values_Field; }
			set { this.Values_Field = value; }
		}

		[XmlAttribute]
		public int RepositoryID
		{
			get { return this.repositoryID_Field; }
			set { this.repositoryID_Field = value; }
		}

		[XmlAttribute]
		public string ComponentID
		{
			get { return this.componentID_Field; }
			set { this.componentID_Field = value; }
		}

		[XmlAttribute]
		public string InternalID
		{
			get { return this.internalID_Field; }
			set { this.internalID_Field = value; }
		}

		[XmlAttribute]
		public int ID
		{
			get { return this.iD_Field; }
			set { this.iD_Field = value; }
		}

		/// <summary>
		/// Same lazy creation as the container's list: reading it after a null assignment yields a
		/// new empty list.
		/// </summary>
		public DependentObjectList DependentObjects
		{
			get
			{
				//Check for null & create
				if ( dependentObjects == null )
				{
					dependentObjects = new DependentObjectList();
				}
				return dependentObjects;
			}
			set { dependentObjects = value; }
		}

		public bool RemoveDependency(  IComponent component )
		{
			return DependentObjectList.RemoveDependency( 
				DependentObjects , component , (Nornenia.API.Loader.IComponent)this ); 
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Unlike the container, a row starts with both Columns and Values as empty lists, so
		/// neither is null on a fresh row.
		/// </summary>
		public LookUpContent()
		{
			Columns = new System.Collections.Generic.List<string>();
			Values = new System.Collections.Generic.List<object>();
		}

		#endregion

		#region Private members

		string componentID_Field;

		string internalID_Field;

		int iD_Field;

		int repositoryID_Field;

		DependentObjectList dependentObjects;

		System.Collections.Generic.List<string> Columns_Field;

		System.Collections.Generic.List<Object> Values_Field;

		string tableName_Field;


		#endregion
	}


	#endregion

}
