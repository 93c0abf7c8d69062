/*
 * Checks that values exported from one search form come back into another. GetNorneniaForm packs
 * the controls of the first SearchForm. MergeNewForm on a second form then overwrites the values
 * and operators of the matching controls, and leaves a control that is absent from the data as it
 * was.
 */
using SearchBoxCommon;
using Xunit;

namespace NorneniaCommonTests
{
    public class SearchFormConversionTests
    {
        /// <summary>
        /// Builds a control for one field id with an operator and either a single value or a list
        /// of values; passing null leaves that value empty.
        /// </summary>
        private static SearchFormControl3 Control(int fieldId, string op, string value, string[] values)
        {
            var sfc = new SearchFormControl3 { searchOperator = op, _value = value, _multipleValues = values };
            sfc.repositoryFieldID = fieldId;
            return sfc;
        }

        [Fact]
        public void FormsDataCarriesValuesBackIntoTheSearchForm()
        {
            var form = new SearchForm();
            form.Add(Control(11, "=", "Smith", null));
            form.Add(Control(12, "in", null, new[] { "A", "B" }));

            var data = form.GetNorneniaForm();
            var target = new SearchForm();
            target.Add(Control(11, "like", null, null));
            target.Add(Control(12, "=", null, null));
            // Field 13 is not in the exported data, so its own value must survive the merge.
            target.Add(Control(13, "=", "kept", null));
            target.MergeNewForm(data);

            var single = (SearchFormControl3)target.searchControls.searchFormControls[0];
            var list = (SearchFormControl3)target.searchControls.searchFormControls[1];
            var untouched = (SearchFormControl3)target.searchControls.searchFormControls[2];
            Assert.Equal("Smith", single._value);
            Assert.Equal("=", single.searchOperator);
            Assert.Equal(new[] { "A", "B" }, list._multipleValues);
            Assert.Equal("in", list.searchOperator);
            Assert.Equal("kept", untouched._value);
        }
    }
}
