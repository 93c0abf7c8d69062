namespace wpcommon
{
	public partial class DBUtility
	{
		/// <summary>
		/// Separator between a table alias (or row qualifier) and a column name, the same on SQL Server and
		/// Oracle: "L1" + ColumnSeparator + "DOCID" gives "L1.DOCID".
		/// </summary>
		public static string ColumnSeparator
		{
			get { return "."; }
		}
	}
}
