/*
 * Loads a value into a search field's value list with the field's events off, raises one Value
 * change, then clears the Value of each other list field on the same form whose lookup parent is
 * this field's repository field.
 */
using System;
using Nornenia.Forms.Controls;
using Nornenia.Forms.Search;

namespace App.Internal
{
    internal static class SearchFieldValueExtensions
    {
        public static void SetSearchValue(this IFormSearchField field, Object value)
        {
            BaseControl control = field as BaseControl;
            // Events stay off while the list is rebuilt, so each Clear and Add raises nothing; one
            // Value notification follows below.
            control.EnableEvents = false;

            Type tpParamValue = (value == null ? null : value.GetType());

            if (tpParamValue == typeof(string) && !string.IsNullOrEmpty(value as string))
            {
                // A string equal to the current Value, ignoring case, leaves the list as it is.
                // Otherwise "a,b" with a ',' splitter becomes the two items "a" and "b".
                if (field.Value == null || !field.Value.ToString().Equals(value as string, StringComparison.InvariantCultureIgnoreCase))
                {
                    field.MultipleValues.Clear();
                    foreach (string item in value.ToString().Split(field.GetSplitterChar()))
                    {
                        field.MultipleValues.Add(item);
                    }

                }
            }
            else
            {
                // Numbers are appended without clearing first; null, an empty string and any other
                // type empty the list.
                if (tpParamValue == typeof(Int32) || tpParamValue == typeof(Int64) || tpParamValue == typeof(Decimal))
                {
                    field.MultipleValues.Add(value.ToString());
                }
                else
                {
                    field.MultipleValues.Clear();
                }
            }

            control.EnableEvents = true;

            control.RaisePropertyChanged("Value");

            if (field.Form != null)
            {
                field.Form.FormControls.ForEach(fld =>
                    {
                        if (fld != field)
                        {
                            if (fld is ListField)
                            {
                                ListField targetField = fld as ListField;

                                if (field.RepositoryFieldID == targetField.LookupParentRepositoryID)
                                {
                                    targetField.Value = string.Empty;
                                }
                            }
                        }
                    });
            }
        }
    }
}
