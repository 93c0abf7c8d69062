/*
 * Checks the SQL fragment that SearchFormControl3.MakeSqlCondition builds from one control's
 * operator, column and value on PostgreSQL, and the parameters it appends to the list passed by
 * ref. Each test sets the control's fields directly, hands over a fresh parameter list, and then
 * inspects either the returned string or the collected parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.DB;
using SearchBoxCommon;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace NorneniaCommonTests
{
    public class SearchFormConditionTests
    {
        [Fact]
        public void IsNullSelectsEmptyValues()
        {
            var parameters = new List<SearchFormControl3.Param>();
            // With no value set, a text column's "is null" condition also matches the empty
            // string.
            var text = new SearchFormControl3 { searchOperator = "is null", columnName = "NAME" };
            // A date column gets only the plain null test, as the second assertion expects.
            var date = new SearchFormControl3 { searchOperator = "is null", columnName = "CREATED", _value = "" };

            Assert.Equal(" (NAME is null or NAME='')", text.MakeSqlCondition("", FieldType.Text, DatabaseType.PostgreSql, ref parameters));
            Assert.Equal(" CREATED is null", date.MakeSqlCondition("", FieldType.Date, DatabaseType.PostgreSql, ref parameters));
        }

        [Fact]
        public void FormsInListOfNumbersHasNoLeadingComma()
        {
            var parameters = new List<SearchFormControl3.Param>();
            // An "in" operator with a Multiple value count over an array of two ints gives one
            // placeholder per element.
            var control = new SearchFormControl3 { columnName = "NUM", caseSensitive = true, IsNorneniaForms = true, Value = new[] { 1, 2 },
                Operator = new SearchOperatorDescription { Name = "in", ValueCount = ValueCount.Multiple } };

            // Spaces are removed first, so a stray comma right after the opening bracket is caught
            // even when spaces surround it.
            Assert.DoesNotContain("(,", control.MakeSqlCondition("", FieldType.Int, DatabaseType.PostgreSql, ref parameters).Replace(" ", ""));
            Assert.Equal(2, parameters.Count);
        }

        [Fact]
        public void DateUpToADayIncludesTheWholeDay()
        {
            var parameters = new List<SearchFormControl3.Param>();
            // The string is read month first, as May 4, according to the DateTime expected below.
            var date = new SearchFormControl3 { searchOperator = "<=", columnName = "CREATED", _value = "05/04/2020" };

            date.MakeSqlCondition("", FieldType.Date, DatabaseType.PostgreSql, ref parameters);
            // Single also requires that exactly one parameter was added. The upper bound moves to
            // 23:59:59, so "<=" takes in every time on that day.
            Assert.Equal(new DateTime(2020, 5, 4, 23, 59, 59), parameters.Single().Value);
        }
    }
}
