/*
 * Checks how search fields turn into SQL conditions with parameters. Each field renders its column
 * with the wb. prefix and an optional table alias, and names parameters from alias, column and
 * position. It converts the entered text to the field type, including comma decimals, two-ended
 * ranges and end-of-day date bounds.
 */
using System;
using System.Collections.Generic;
using Nornenia.DB;
using Nornenia.Forms.Search;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace Nornenia.Forms.Tests
{
    public class SearchConditionTests
    {
        /// <summary>
        /// Adds the operator to the field's list, selects it, then sets the raw input text.
        /// </summary>
        private static SearchTextField TextField(string column, string op, string value)
        {
            var field = new SearchTextField { ColumnName = column };
            field.OperatorsList.Add(new SearchOperator(op, op));
            field.SearchOperator = op;
            field.Value = value;
            return field;
        }

        [Fact]
        public void LikeSearchIsCaseInsensitiveWithTrailingWildcard()
        {
            var field = TextField("title", "like", "abc");
            var parameters = new List<Param>();

            // Like compares upper-cased: the column is wrapped in UPPER and abc becomes ABC%. The
            // parameter @T_title0 is built from alias T, column title and index 0.
            string sql = field.MakeSqlCondition("T", FieldType.String, DatabaseType.PostgreSql, ref parameters, false);

            Assert.Equal("UPPER(wb.T.title) like @T_title0", sql);
            Assert.Equal("@T_title0", parameters[0].Name);
            Assert.Equal("ABC%", parameters[0].Value);
        }

        [Fact]
        public void RangesConvertBothEndsAndNeedTwoValues()
        {
            // The pipe separates the two ends and the comma is a decimal separator, so 3,5|10
            // gives 3.5 and 10.0.
            var field = TextField("price", "between", "3,5|10");
            var parameters = new List<Param>();

            string sql = field.MakeSqlCondition("", FieldType.Double, DatabaseType.PostgreSql, ref parameters, false);

            Assert.Equal("wb.price between @price0 and @price1", sql);
            Assert.Equal(3.5, parameters[0].Value);
            Assert.Equal(10.0, parameters[1].Value);

            var single = TextField("price", "between", "3");
            // With only one end the range cannot be built, and an ApplicationException is
            // expected.
            Assert.Throws<ApplicationException>(() => single.MakeSqlCondition("", FieldType.Double, DatabaseType.PostgreSql, ref parameters, false));
        }

        [Fact]
        public void ParameterFieldsNameTheirParametersByIndex()
        {
            // Index 2 is placed between column and position, so the two values become @year20 and
            // @year21.
            var field = new SearchParameterField { ColumnName = "year", Index = 2, Operator = SearchFieldOperator.In, Values = new object[] { 2019, 2020 } };
            var parameters = new List<Param>();

            string sql = field.MakeSqlCondition("", FieldType.Integer, DatabaseType.PostgreSql, ref parameters, false);

            Assert.Equal("wb.year in (@year20, @year21)", sql);
            Assert.Equal(new object[] { 2019, 2020 }, new[] { parameters[0].Value, parameters[1].Value });
            Assert.Equal("in", field.SearchOperator);
            // The SearchOperator text and the Operator enum are kept in step in both directions.
            field.SearchOperator = "between";
            Assert.Equal(SearchFieldOperator.Between, field.Operator);
        }

        [Fact]
        public void DecimalValuesOnFloatFieldsAreNumbers()
        {
            var parameters = new List<Param>();

            string sql = TextField("rate", "=", "2,5").MakeSqlCondition("", FieldType.Float, DatabaseType.PostgreSql, ref parameters, false);

            Assert.Equal("wb.rate = @rate0", sql);
            Assert.Equal(2.5, parameters[0].Value);
        }

        [Fact]
        public void LessOrEqualOnADateIncludesThatWholeDay()
        {
            var field = new SearchDateField { ColumnName = "created", OperatorsList = new SearchOperators { new SearchOperator("<=", "<=") } };
            field.SearchOperator = "<=";
            // The text before || is the date and the text after it is its format; with <= the
            // bound moves to the last second of that day.
            field.Value = "05.02.2020||dd.MM.yyyy";
            var parameters = new List<Param>();

            string sql = field.MakeSqlCondition("", FieldType.Date, DatabaseType.PostgreSql, ref parameters, false);

            Assert.Equal("wb.created <= @created0", sql);
            Assert.Equal(new DateTime(2020, 2, 5, 23, 59, 59), parameters[0].Value);
        }
    }
}
