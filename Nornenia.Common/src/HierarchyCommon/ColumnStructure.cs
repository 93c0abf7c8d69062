using System;
using System.Data;
using System.Xml.Serialization;
using Nornenia.DB;
using wpcommon;
using log4net;

namespace HierarchyCommon
{
	/// <summary>
	/// Describes one table column for SQL Server and Oracle; the type, size and key flags take part
	/// in Equals, while ComparisonStatus holds the result of a comparison with the database and is
	/// never serialized.
	/// </summary>
	[Serializable]
	public class ColumnStructure
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public ColumnStructure()
		{
			comparisonStatus = ColumnComparisonStatus.Identical;
			name = "";
			sqlDataType = "";
			oraDataType = "";
			// -99999 marks a length, precision or scale that was never set, so it cannot be
			// mistaken for a real size. The DataLength setter never stores 0, because 0 becomes
			// 50.
			dataLength = -99999;
			dataPrecision = -99999;
			dataScale = -99999;
			nullable = true;
			primaryKey = false;
		}

		private string name;
		[XmlAttribute] 
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		private string sqlDataType;
		/// <summary>
		/// Represents the SQL Sevrer data type for a given CONTENT table column.
		/// </summary>
		[XmlAttribute] 
		public string SqlDataType
		{
			get { return sqlDataType; }
			set { sqlDataType = value; }
		}

		private string oraDataType;
		/// <summary>
		/// Represents the Oracle data type for a given CONTENT table column.
		/// </summary>
		[XmlAttribute] 
		public string OraDataType
		{
			get { return oraDataType; }
			set { oraDataType = value; }
		}

		private int dataLength;
		[XmlAttribute] 
		public int DataLength //for String data type
		{
			get { return dataLength; }
			set 
			{ 
				// A length of 0 is stored as 50, so a deserialized column with DataLength="0"
				// compares equal to one with length 50.
				if (value == 0)
					dataLength = 50; //defaults to 50
				else
					dataLength = value; 
			}
		}
		
		private int dataPrecision;
		[XmlAttribute] 
		public int DataPrecision //for Double, Float, Int data types
		{
			get { return dataPrecision; }
			set { dataPrecision = value; }
		}

		private int dataScale;
		[XmlAttribute] 
		public int DataScale //for Double, Float, Int data types
		{
			get { return dataScale; }
			set { dataScale = value; }
		}

		private bool nullable;
		[XmlAttribute] 
		public bool Nullable
		{
			get { return nullable; }
			set { nullable = value; }
		}

		private string columnDefault;
		[XmlAttribute] 
		public string ColumnDefault
		{
			get { return columnDefault; }
			set { columnDefault = value; }
		}

		[XmlAttribute]
		public bool IsComputed { get; set; }

		[XmlAttribute]
		public int IdentitySeed { get; set; }

		[XmlAttribute]
		public int IdentityIncrement { get; set; }

		[XmlAttribute]
		public string ComputedColumnDefinition { get; set; }

		[XmlAttribute]
		public string ComputedColumnDefinitionORA { get; set; }

		[XmlAttribute]
		public bool IsPersisted { get; set; }

		private bool primaryKey;
		/// <summary>
		/// Represents the whether the column is part of the primary key or not.
		/// </summary>
		[XmlAttribute] 
		public bool PrimaryKey
		{
			get { return primaryKey; }
			set { primaryKey = value; }
		}

		private ColumnComparisonStatus comparisonStatus;
		/// <summary>
		/// Represents the comparison status of this column with its equivalent in the
		/// database.
		/// </summary>
		[XmlIgnore]
		public ColumnComparisonStatus ComparisonStatus
		{
			get { return comparisonStatus; }
			set { comparisonStatus = value; }
		}

		public BaseType ColBaseType
		{
			get
			{
				if (!string.IsNullOrEmpty(SqlDataType))
				{
					// "IDENTITY1" is removed before "IDENTITY", so "INTIDENTITY1" becomes "INT".
					// In the other order, "1" would be left behind and the type would fall to
					// Other.
					var sqlDataTypeString = SqlDataType.ToUpper().Replace("IDENTITY1", "").Replace("IDENTITY", "");
					switch (sqlDataTypeString)
					{
						case "SMALLINT":
						case "TINYINT":
						case "INT":
						case "BIGINT":
						case "BIT":
						case "DECIMAL":
						case "NUMERIC":
						case "FLOAT":
						case "MONEY":
							return BaseType.Numeric;
						case "VARCHAR":
						case "NVARCHAR":
						case "CHAR":
						case "NCHAR":
							return BaseType.String;
						default:
							return BaseType.Other;
					}
				}
				else
				{
					// An empty SqlDataType sends the column to the Oracle branch. If OraDataType
					// is null, this line throws.
					var oraDataTypeString = OraDataType.ToUpper().Replace("IDENTITY", "");
					switch (oraDataTypeString)
					{
						case "NUMBER":
						case "FLOAT":
						case "NUMERIC":
						case "INT":
						case "SMALLINT":
						case "DECIMAL":
						case "REAL":
							return BaseType.Numeric;
						case "CHAR":
						case "VARCHAR":
						case "VARCHAR2":
						case "NCHAR":
						case "NVARCHAR":
						case "NVARCHAR2":
							// Oracle character columns longer than 4000 count as Other, so Equals
							// stops comparing their length. For example, VARCHAR2 with length 5000
							// is treated as Other.
							return ((DataLength>4000)?BaseType.Other:BaseType.String);
						default:
							return BaseType.Other;
					}
				}
			}
		}
			
		public enum BaseType : int
		{
			Numeric,
			String,       
			Other,
			Decimal,
			Double,
			Number = Numeric
		}

		/// <summary>
		/// Overrides the Equals method - this allows us to test for equality between instances!
		/// </summary>
		/// <param name="obj">The instance of a ColumnStructure class that this instance is being compared to.</param>
		/// <returns>
		/// Returns True if the two objects are the same type and are 
		/// the same structure. Data wont be checked.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj is ColumnStructure)
			{
				var c = (ColumnStructure) obj;
				if(c.Name == this.Name)
				{
						// The nullability check is skipped when the compared column c is computed.
						// Because this test looks only at c, a.Equals(b) and b.Equals(a) can give
						// different results.
						if((c.Nullable == this.Nullable) || c.IsComputed)
						{
							if(c.OraDataType == this.OraDataType)
							{
								if(c.SqlDataType == this.SqlDataType)
								{
									if(c.PrimaryKey == this.PrimaryKey)
									{
										// The numeric, string and other checks use this instance's
										// type. Length matters only for strings, and precision and
										// scale matter only for numbers.
										if(this.ColBaseType == BaseType.Numeric)
										{
											if((c.DataPrecision == this.DataPrecision) &&
												(c.DataScale == this.DataScale))
											{
												return true;
											}
                                            else
                                            {
                                                return false;
                                            }
										}
										else
										{
											if(this.ColBaseType == BaseType.String)
											{
												// A non-computed string with a different length
												// falls through to the final return false.
												if (!c.IsComputed)
												{
													if (c.DataLength == this.DataLength)
														return true;
												}
												// compare the def of computed columns		
												else if (wpcommon.ConfigurationFileManager.IsOracle)
												{
													// Computed definitions are compared without quotes
													// or brackets and ignoring case, so "A"+"B" matches
													// a+b. A null definition on either side throws here.
													var columnDef1 = c.ComputedColumnDefinitionORA.Replace("\"", "");
													var columnDef2 = ComputedColumnDefinitionORA.Replace("\"", "");
													return String.Equals(columnDef1, columnDef2, StringComparison.InvariantCultureIgnoreCase);
												}
												else
												{
													return String.Equals(
														c.ComputedColumnDefinition.Replace("[", "").Replace("]", ""),
														this.ComputedColumnDefinition.Replace("[", "").Replace("]", ""),
														StringComparison.InvariantCultureIgnoreCase);
												}
											}
											else
											{
												return true;
											}
										}
									}
								}
							}
						}
					}
				return false;
			}
			return false;
		}

		[XmlIgnore] 
		public bool IsStringDbType
		{
			get
			{
				// Classification uses only OraDataType, whichever database is configured.
				DbType columnDbType = DBAccess.GetColumnDbType(ConfigurationFileManager.NorneniaDbType, this.OraDataType);
				switch (columnDbType)
				{
					case DbType.String:
					case DbType.StringFixedLength:
					case DbType.AnsiString:
					case DbType.AnsiStringFixedLength:
						return true;

					default:
						return false;
				}
			}
		}

    }
}
