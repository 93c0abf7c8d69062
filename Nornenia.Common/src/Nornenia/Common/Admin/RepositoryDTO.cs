/*
 * Copies a Repository source object into a hierarchy of data-contract classes that can be
 * serialized and logged. Each level's constructor calls its base constructor first and then copies
 * only the fields it declares, so a concrete object is filled from the top of the chain down.
 * Constructors read the source through null-conditional access, so where no dereference precedes
 * it a null source gives zero, null or default values instead of throwing. Concrete subclasses
 * check repositoryObjectType and throw ArgumentException on a mismatch. The KnownType attributes
 * tell DataContractSerializer which derived types may appear where a base type is declared.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using HierarchyCommon;
using Nornenia.Common.Repositories;

namespace Nornenia.Common.Admin
{
	[DebuggerDisplay( "TenantId={TenantId} RepositoryId={RepositoryId} RepositoryName={RepositoryName}" )]
	[DataContract]
	[KnownType( typeof( FolderRepository ) )]
	[KnownType( typeof( RepositoryWithSecurity ) )]
	[KnownType( typeof( LookupRepository ) )]
	public partial class RepositoryDTO
	{
		/// <summary>
		/// Protected, so only derived classes construct it. With a null source every field falls
		/// back: TenantId and RepositoryId become 0, the strings stay null and State gets the
		/// enum's zero value.
		/// </summary>
		protected RepositoryDTO( Repository source )
		{
			TenantId = source?.tenantId ?? 0;
			RepositoryId = source?.repositoryID ?? 0;
			RepositoryName = source?.repositoryName;
			RepositoryDesc = source?.description;
			ComponentId = source?.ComponentID;
			State = source?.Status ?? default( ComponentStatus );
		}

		/// <summary>
		/// Only properties marked DataMember are written and read by DataContractSerializer for a
		/// DataContract type; a new property without the attribute is left out of serialized
		/// messages.
		/// </summary>
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public int TenantId { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public int RepositoryId { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? RepositoryName { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? RepositoryDesc { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? ComponentId { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public ComponentStatus State { get; set; }

		/// <summary>
		/// Prefixes the class name to the shared field list; each subclass overrides this so the
		/// prefix names the runtime type.
		/// </summary>
		public override string ToString()
		{
			return $"{nameof( RepositoryDTO )}: {ToStringValues()}";
		}

		/// <summary>
		/// Virtual so each level can append its own fields after base.ToStringValues(); the output
		/// lists base fields first, and null strings print as empty rather than being omitted.
		/// </summary>
		public virtual string ToStringValues()
		{
			return $"{nameof( TenantId )}={TenantId}, {nameof( RepositoryId )}={RepositoryId}, {nameof( RepositoryName )}={RepositoryName ?? ""}, {nameof( RepositoryDesc )}={RepositoryDesc ??""}, {nameof(ComponentId)}={ComponentId ?? ""}";
		}
	}

	/// <summary>
	/// Adds security settings to the base fields; it is the common parent of folder and
	/// archive-backed repositories.
	/// </summary>
	[DataContract]
	[KnownType( typeof( FolderRepository ) )]
	[KnownType( typeof( RepositoryWithArchive ) )]
	public class RepositoryWithSecurity : RepositoryDTO
	{
		protected RepositoryWithSecurity( Repository source ) : base( source )
		{
			// Falls back to NotSet rather than the enum default when there is no source.
			SecurityMode = source?.SecurityMode ?? RepositorySecurityMode.NotSet;
			PermStruct = source?.PreprocessedPermStructure;
			DefaultAclId = source?.defaultACLID ?? 0;
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public RepositorySecurityMode SecurityMode { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public PreprocessedPermStructure? PermStruct { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public int DefaultAclId { get; set; }

		public override string ToString()
		{
			return $"{nameof( RepositoryWithSecurity )}: {ToStringValues()}";
		}

		/// <summary>
		/// Chains onto the base list, so an instance with TenantId 1, RepositoryId 2 and no name
		/// prints "TenantId=1, RepositoryId=2, RepositoryName=, RepositoryDesc=, ComponentId=,
		/// SecurityMode=..., DefaultAclId=...".
		/// </summary>
		public override string ToStringValues()
		{
			return $"{base.ToStringValues()}, {nameof( SecurityMode )}={SecurityMode}, {nameof( DefaultAclId )}={DefaultAclId}";
		}
	}

	/// <summary>
	/// Adds archive identifiers on top of the security fields; the archive-unit, document and
	/// unknown repository types all derive from it.
	/// </summary>
	[DataContract]
	[KnownType( typeof( AURepository ) )]
	[KnownType( typeof( DocumentRepository ) )]
	[KnownType( typeof( UnknownRepository ) )]
	public class RepositoryWithArchive : RepositoryWithSecurity
	{
		protected RepositoryWithArchive( Repository source ) : base( source )
		{
			ArchiveId = source?.archiveID ?? 0;
			// Both the source value and the fallback 0 are cast to short to match the property
			// type.
			ArchiveUnitId = (short) ( source?.archiveUnitID ?? 0 );
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public short ArchiveId { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public short ArchiveUnitId { get; set; }

		public override string ToString()
		{
			return $"{nameof( RepositoryWithSecurity )}: {ToStringValues()}";
		}

		public override string ToStringValues()
		{
			return $"{base.ToStringValues()}, {nameof( ArchiveId )}={ArchiveId}, {nameof( ArchiveUnitId )}={ArchiveUnitId}";
		}
	}

	[DataContract]
	public class AURepository : RepositoryWithArchive
	{
		/// <summary>
		/// The base constructors copy every inherited field before this check runs; a
		/// repositoryObjectType other than ArchiveUnit then throws ArgumentException.
		/// </summary>
		public AURepository( Repository source ) : base( source )
		{
			if ( source.repositoryObjectType != RepositoryObjectType.ArchiveUnit )
				throw new ArgumentException( nameof( source ), $"source should be an AurepositoryObject, Type {source.repositoryObjectType}" );
		}

		public override string ToString()
		{
			return $"{nameof( AURepository )}: {ToStringValues()}";
		}
	}

	[DataContract]
	public class DocumentRepository : RepositoryWithArchive
	{
		public DocumentRepository( Repository source ) : base( source )
		{
			// A null source skips the type check and leaves the document fields at their defaults;
			// a non-null source must be of type Document.
			if ( source != null && source.repositoryObjectType != RepositoryObjectType.Document )
				throw new ArgumentException( nameof( source ), $"source should be an DocumentRepositoryObject, Type {source.repositoryObjectType}" );
			Owner = source?.owner;
			TableName = source?.tableName;
			MasterRepositoryItem = source?.masterRepositoryID ?? 0;
			// Substituting an empty string for a missing name lets the StartsWith calls below run
			// without a null check.
			var rep = source?.repositoryName ?? "";
			// Any one of the three ImportFolderInfo prefixes, matched without regard to case,
			// marks the repository as Unknown.
			if ( rep.StartsWith( ImportFolderInfo.__SOURCE, StringComparison.OrdinalIgnoreCase ) || rep.StartsWith( ImportFolderInfo._SOURCE, StringComparison.OrdinalIgnoreCase ) || rep.StartsWith( ImportFolderInfo.__SOURCE__, StringComparison.OrdinalIgnoreCase ) )
			{
				Type = DocumentRepositoryType.Unknown;
				// Returning here keeps the GSR assignment below from overwriting Unknown.
				return;
			}
			// Every name that matches none of the prefixes is classed as GSR.
			Type = DocumentRepositoryType.GSR;
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? Owner { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? TableName { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public int MasterRepositoryItem { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public DocumentRepositoryType Type { get; set; }

		public override string ToString()
		{
			return $"{nameof( DocumentRepository )}: {ToStringValues()}";
		}

		public override string ToStringValues()
		{
			return $"{base.ToStringValues()}, {nameof( Owner )}={Owner ?? ""}, {nameof( TableName )}={TableName ?? ""}, {nameof( MasterRepositoryItem )}={MasterRepositoryItem}";
		}
	}

	[DataContract]
	public class FolderRepository : RepositoryWithSecurity
	{
		public FolderRepository( Repository source )
			: base( source )
		{
			// Same pattern as the document type: a null source passes and yields null Owner and
			// TableName, while a non-Folder type throws.
			if ( source != null && source.repositoryObjectType != RepositoryObjectType.Folder )
				throw new ArgumentException( nameof( source ), $"source should be a FolderRepositoryObject, Type {source.repositoryObjectType}" );

			Owner = source?.owner;
			TableName = source?.tableName;
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? Owner { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? TableName { get; set; }

		public override string ToString()
		{
			return $"{nameof( FolderRepository )}: {ToStringValues()}";
		}

		public override string ToStringValues()
		{
			// Appends Owner and TableName after the security-level values, printing empty text for
			// nulls.
			return base.ToStringValues() +
					", " + nameof( Owner ) + "=" + ( Owner ?? "" ) +
					", " + nameof( TableName ) + "=" + ( TableName ?? "" );
		}
	}

	/// <summary>
	/// Derives straight from RepositoryDTO, so a lookup table carries none of the security or
	/// archive fields.
	/// </summary>
	[DebuggerDisplay( "RepositoryId={AclId} RepositoryName={AclName}" )]
	[DataContract]
	public class LookupRepository : RepositoryDTO
	{
		public LookupRepository( Repository source ) : base( source )
		{
			// A non-null source must be a LookupTable object; otherwise ArgumentException is
			// thrown after the base fields were already copied.
			if ( source != null && source.repositoryObjectType != RepositoryObjectType.LookupTable )
				throw new ArgumentException( nameof( source ), $"source should be a LookupTableObject, Type {source.repositoryObjectType}" );
			Owner = source?.owner;
			TableName = source?.tableName;
			// With no source the table is treated as not being a view.
			IsView = source?.IsView ?? false;
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? Owner { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? TableName { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public bool IsView { get; set; }

		public override string ToString()
		{
			return $"{nameof( LookupRepository )}: {ToStringValues()}";
		}

		public override string ToStringValues()
		{
			return $"{base.ToStringValues()}, {nameof( Owner )}={Owner ?? ""}, {nameof( TableName )}={TableName ?? ""}, {nameof( IsView )}={IsView}";
		}
	}

	/// <summary>
	/// Stand-alone contract with a public parameterless constructor; unlike the repository types it
	/// is not built from a Repository and is filled through its setters.
	/// </summary>
	[DebuggerDisplay( "{Owner}.{Name} of type {TableType}" )]
	[DataContract]
	public class TableDetails
	{
		public TableDetails()
		{
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? Owner { get; set; }
		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? Name { get; set; }
		[DataMember] 
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public TableType TableType { get; set; }

		public override string ToString()
		{
			// With Owner "dbo" and Name "Items" this prints "dbo.Items is a " followed by the
			// TableType value; a null part prints as empty, giving ".Items" when there is no
			// owner.
			return $"{Owner ?? ""}.{Name ?? ""} is a {TableType}";
		}
	}

	[DebuggerDisplay( "UnknownRepository of type {RepositoryType}" )]
	[DataContract]
	public class UnknownRepository : RepositoryWithArchive
	{
		/// <summary>
		/// Does no type check, so it accepts a source of any repositoryObjectType and records that
		/// type's enum name as text; a null source leaves RepositoryType null.
		/// </summary>
		public UnknownRepository( Repository source ) : base( source )
		{
			RepositoryType = source?.repositoryObjectType.ToString();
		}

		[DataMember]
		[SuppressMessage( "Usage","CA2227:Collection properties should be read only", Justification = "Permissible for a DTO" )] 
		public string? RepositoryType { get; set; }
		
		public override string ToString()
		{
			return $"{nameof( UnknownRepository )}: {ToStringValues()}";
		}

		public override string ToStringValues()
		{
			// Extends the archive-level list with the recorded object type name.
			return base.ToStringValues() + ", " + nameof( RepositoryType ) + "=" + RepositoryType ?? "";
		}
	}
}
