/*
 * Checks engine identification and value conversion. Enum aliases for one engine compare equal,
 * and engines without a provider refuse to connect. Values read from PostgreSQL convert to CLR
 * types, with defaults for NULL. Column type names map to field types and back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.DB;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace Nornenia.DB.Tests
{
    public class DatabaseTypeTests
    {
        [Fact]
        public void SpellingsOfOneEngineAgree()
        {
            Assert.Equal(DatabaseType.MSSQL, DatabaseType.MicrosoftSqlServer);
            Assert.Equal(DatabaseType.SQLServer, DatabaseType.SqlClient);
            Assert.Equal(DatabaseType.PostgreSql, DatabaseType.POSTGRESQL);
            Assert.Equal(DatabaseType.Undefined, DatabaseType.Unknown);
            Assert.True(DatabaseType.MsSqlServer.IsMSSQL());
            Assert.True(DatabaseType.Postgresql.IsPostgreSql());
            Assert.True(DatabaseType.ORA11G.IsOracle() && DatabaseType.OracleNoTTS.IsOracle());
            Assert.False(DatabaseType.Postgres.IsOracle() || DatabaseType.MySql.IsMSSQL());
            // Parsing ignores case, so postgres lands on the same value as PostgreSql.
            Assert.Equal(DatabaseType.PostgreSql, (DatabaseType)Enum.Parse(typeof(DatabaseType), "postgres", true));
        }

        [Fact]
        public void EnginesWithoutProviderRefuse()
        {
            var ex = Assert.Throws<NorneniaDBException>(() => ConnectNorneniaDB("Data Source=x", DatabaseType.ORA12C));
            Assert.Contains("not supported", ex.Message);
            // A blank connection string is refused even for a supported engine.
            Assert.Throws<NorneniaDBException>(() => ConnectNorneniaDB(" ", DatabaseType.PostgreSql));
        }
    }

    public class ValueTests
    {
        /// <summary>
        /// None is 0, Folder 1 and Document 2, so the integer 2 in the last column converts to
        /// Document, while the text Document converts by name.
        /// </summary>
        private enum Kind { None, Folder, Document }

        [Fact]
        public void ReadValuesAreConverted()
        {
            using (var con = Db.Connect())
            using (IDataReader r = con.ExecuteSelect(null,
                "SELECT 42::numeric(10,0), NULL::int, 1::smallint, 'Document', '2024-02-29 10:00'::timestamp, '7', 2"))
            {
                Assert.True(r.Read());
                Assert.Equal(42, ConvertValue<int>(r, 0, -1));
                // NULL yields the given default, -1 here, and null for a nullable target.
                Assert.Equal(-1, r.ConvertValue<int>(1, -1));
                Assert.Null(ConvertValue<int?>(r, 1, null));
                // The smallint 1 is read as true, and the text '7' as the number 7.
                Assert.True(r.ConvertValue<bool>(2, false));
                Assert.Equal(Kind.Document, r.GetStringEnum(3, Kind.None));
                Assert.Equal(new DateTime(2024, 2, 29, 10, 0, 0), r.GetValue<DateTime>(4));
                Assert.Equal(7, ReadNumeric(r, 5));
                Assert.Equal(Kind.Document, r.ConvertValue<Kind>(6, Kind.None));
            }
        }

        [Fact]
        public void UnconvertibleValueNamesTheValue()
        {
            // The failing text abc must appear in the exception message so the bad value can be
            // identified.
            var ex = Assert.Throws<InvalidCastException>(() => ConvertValue<int>("abc", 0));
            Assert.Contains("abc", ex.Message);
        }

        [Fact]
        public void ColumnTypesMapBothWays()
        {
            // The length suffix (50) does not change the mapped type.
            Assert.Equal(FieldType.VARCHAR, GetColumnDataType(DatabaseType.PostgreSql, "character varying(50)"));
            Assert.Equal(FieldType.Long, DatabaseType.MSSQL.GetColumnDataType("bigint"));
            Assert.Equal(DbType.Int32, DatabaseType.PostgreSql.GetColumnDbType("integer"));
            Assert.Equal("uuid", GetColumnDataType(DatabaseType.PostgreSql, FieldType.UNIQUEIDENTIFIER));
            Assert.Equal(typeof(decimal), FieldType.Currency.GetColumnType());
        }
    }
}
