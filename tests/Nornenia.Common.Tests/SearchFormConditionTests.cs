using System.Collections.Generic;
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
            var text = new SearchFormControl3 { searchOperator = "is null", columnName = "NAME" };
            var date = new SearchFormControl3 { searchOperator = "is null", columnName = "CREATED", _value = "" };

            Assert.Equal(" (NAME is null or NAME='')", text.MakeSqlCondition("", FieldType.Text, DatabaseType.PostgreSql, ref parameters));
            Assert.Equal(" CREATED is null", date.MakeSqlCondition("", FieldType.Date, DatabaseType.PostgreSql, ref parameters));
        }
    }
}
