/*
 * Tests the table description type in two ways. It renders a CREATE TABLE statement for SQL Server
 * from its column list. It also maps SQL Server column types to Oracle ones, keeping numeric
 * precision and turning long text into a large-object type.
 */
using HierarchyCommon;
using Nornenia.DB;
using Xunit;

namespace NorneniaCommonTests
{
    public class TableStructureTests
    {
        /// <summary>
        /// Primary-key columns come out non-nullable and all others nullable, which the expected
        /// DDL relies on: ID NOT NULL, TITLE NULL.
        /// </summary>
        private static ColumnStructure Column(string name, string sqlType, int length, bool primaryKey)
        {
            return new ColumnStructure { Name = name, SqlDataType = sqlType, DataLength = length, PrimaryKey = primaryKey, Nullable = !primaryKey };
        }

        [Fact]
        public void SqlServerCreateTableSkipsDuplicateColumnsAndAddsPrimaryKey()
        {
            var table = new TableStructure { Name = "DOCS", DbType = DatabaseType.SQLServer };
            table.Columns.Add(Column("ID", "INT", 4, true));
            table.Columns.Add(Column("TITLE", "NVARCHAR", 50, false));
            // A second TITLE of length 80: the expected DDL keeps the first definition,
            // NVARCHAR(50), and drops this one.
            table.Columns.Add(Column("TITLE", "NVARCHAR", 80, false));

            string ddl = table.GetSqlCreateTableDDLCommand();

            Assert.StartsWith("CREATE TABLE DOCS", ddl);
            Assert.Contains("ID INT NOT NULL,TITLE NVARCHAR(50) NULL,CONSTRAINT PK_DOCS PRIMARY KEY (ID)", ddl);
            Assert.DoesNotContain("NVARCHAR(80)", ddl);
        }

        [Fact]
        public void SqlToOracleKeepsNumericPrecisionAndCapsText()
        {
            var number = TableStructure.ConvertSQLDataTypeToORA(new ColumnStructure { Name = "AMOUNT", SqlDataType = "DECIMAL", DataPrecision = 10, DataScale = 2 });
            var shortText = TableStructure.ConvertSQLDataTypeToORA(Column("TITLE", "NVARCHAR", 1500, false));
            // 1500 characters stay NVARCHAR2 at full length, while 3000 is expected to become
            // NCLOB.
            var longText = TableStructure.ConvertSQLDataTypeToORA(Column("BODY", "NVARCHAR", 3000, false));

            Assert.Equal(10, number.DataPrecision);
            Assert.Equal(2, number.DataScale);
            Assert.Equal("NVARCHAR2", shortText.OraDataType);
            Assert.Equal(1500, shortText.DataLength);
            Assert.Equal("NCLOB", longText.OraDataType);
        }
    }
}
