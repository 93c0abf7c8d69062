/*
 * Holds one full-text search criterion (operator, value, data type, column, level and archive ids)
 * as a DataContract object, so it can be exchanged through data-contract serialization. Most
 * members only store a value. Two read-only derived members combine ArchiveId, ArchiveUnitId,
 * ColumnName and AdditionalLevelPrefixes into "archive¤unit¤column" keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace SearchBoxCommon {

	#region FTSearchFormControl

	[Serializable]
	[DataContract]
	public class FTSearchFormControl {
		private string searchOperator;
		private FieldType dataType;
		private string _value;
		private string columnName;
		private bool isDocLevelControl;
		private SfControlSearchRange searchRange;
		private int levelId;
		/// <summary>
		/// Archive and unit ids start at -1, so until they are set the prefixed names read like
		/// "-1¤-1¤Title".
		/// </summary>
		private int archiveId = -1;
		private int archiveUnitId = -1;
		private List<string> additionalLevelPrefixes;


		public FTSearchFormControl() {
		}

		[DataMember]
		public string SearchOperator {
			get {
				return this.searchOperator;
			}
			set {
				this.searchOperator = value;
			}
		}

		[DataMember]
		public FieldType DataType {
			get {
				return this.dataType;
			}
			set {
				this.dataType = value;
			}
		}

		[DataMember]
		public string Value {
			get {
				return this._value;
			}
			set {
				this._value = value;
			}
		}

		[DataMember]
		public string ColumnName {
			get {
				return this.columnName;
			}
			set {
				this.columnName = value;
			}
		}

		[DataMember]
		public string ColumnNameWithPrefix {
			get {
				// Recomputed on each read, e.g. archiveId 3, archiveUnitId 7 and columnName
				// "Title" give "3¤7¤Title".
				return $"{this.archiveId}¤{this.archiveUnitId}¤{this.columnName}";
			}
			// The setter is empty, so the serializer accepts the member but any incoming value is
			// dropped and the key stays derived.
			set { }
		}

		[DataMember]
		public List<string> AdditionalColumnNamesWithPrefix {
			get {
				var returnList = new List<string>();
				var mainColumnName = $"{this.archiveId}¤{this.archiveUnitId}¤{this.columnName}";

				// A null prefix list yields an empty list, never null.
				if (this.additionalLevelPrefixes != null) {
					foreach (var prefix in this.additionalLevelPrefixes) {
						var prefixedName = $"{prefix}¤{this.columnName}";
						// Each prefix is joined to the column; the one equal to the main key is
						// left out. For example, prefixes ["3¤7","4¤9"] with main key "3¤7¤Title"
						// give ["4¤9¤Title"]. Repeated prefixes are not merged.
						if (prefixedName != mainColumnName) {
							returnList.Add(prefixedName);
						}
					}

				}
				return returnList;
			}
			set { }
		}

		[DataMember]
		public bool IsDocLevelControl {
			get {
				return this.isDocLevelControl;
			}
			set {
				this.isDocLevelControl = value;
			}
		}

		[DataMember]
		public SfControlSearchRange SearchRange {
			get {
				return this.searchRange;
			}
			set {
				this.searchRange = value;
			}
		}

		[DataMember]
		public int LevelId {
			get {
				return this.levelId;
			}
			set {
				this.levelId = value;
			}
		}

		[DataMember]
		public int ArchiveId {
			get {
				return this.archiveId;
			}
			set {
				this.archiveId = value;
			}
		}

		[DataMember]
		public int ArchiveUnitId {
			get {
				return this.archiveUnitId;
			}
			set {
				this.archiveUnitId = value;
			}
		}


		[DataMember]
		public List<string> AdditionalLevelPrefixes {
			get {
				return this.additionalLevelPrefixes;
			}
			set {
				this.additionalLevelPrefixes = value;
			}
		}
	}

	#endregion
}
