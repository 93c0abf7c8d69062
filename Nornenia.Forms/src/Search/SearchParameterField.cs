/*
 * Search field built from plain values rather than a form control, holding its entries as an
 * object array. Value accepts single items, arrays or other sequences and normalizes them into
 * Values, and Value, MultipleValues, HasValue and IsNull are all computed from that array. Most
 * field members are fixed or derived from ColumnName, with setters that discard input, and Form is
 * always null, so SetSearchValue's pass over the other fields of a form is skipped for this type.
 */
#region Imports

using Nornenia.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Nornenia.Forms.Search
{
    public class SearchParameterField : IFormSearchField
    {
        public SearchParameterField()
        {

        }

        #region INotifyPropertyChanged members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by all instances and filled once by the static constructor; OperatorsList hands
        /// out this same instance.
        /// </summary>
        private static SearchOperators _searchOperatorsList;
        #endregion

        static SearchParameterField()
        {
            _searchOperatorsList = new SearchOperators();

            foreach (SearchFieldOperator operation in Enum.GetValues(typeof(SearchFieldOperator)))
            {
                // Every enum member is listed, with its name used for both constructor arguments.
                _searchOperatorsList.Add(new SearchOperator(operation.ToString(), operation.ToString()));
            }
        }

        #region INorneniaControl Members

        public SearchOperators OperatorsList
        {
            get
            {
                return _searchOperatorsList;
            }
            // Assignments are ignored, so the list cannot be replaced per instance.
            set
            {
            }
        }

        public string SearchOperator
        {
            get
            {
                // The text form is converted to and from Operator on each access, so Operator is
                // the only stored state.
                return Operator.QueryOperator();
            }
            set
            {
                Operator = value.QueryOperatorFromString();
            }
        }

        public SearchFieldOperator Operator { get; set; }

        public MultipleValues MultipleValues
        {
            get
            {
                // A fresh collection is built on every read, so adding to or clearing the returned
                // list does not change Values.
                if (this.Values == null)
                {
                    return new MultipleValues();
                }

                MultipleValues mutlipleValues = new MultipleValues();

                foreach (object value in this.Values)
                {
                    // Each entry is stored as its string form; 5 becomes "5".
                    mutlipleValues.Add(value.ToString());
                }

                return mutlipleValues;
            }
        }

        public object[] Values { get; set; }

        public int LevelId { get; set; }

        public SearchFieldRange SearchFieldRange { get; set; }

        public string ColumnName { get; set; }

        public char GetSplitterChar()
        {
            return ',';
        }

        public bool HasValue()
        {
            if (Values == null)
            {
                return false;
            }

            // An empty array counts as no value, just as null does; IsNull below is the exact
            // opposite.
            return Values.Length > 0;
        }

        public bool IsNull()
        {
            if (Values == null)
            {
                return true;
            }

            return Values.Length == 0;
        }



        public SearchFieldOccurance Occurance { get; set; }

        public int Index { get; set; }

        public bool UseNotOperator { get; set; }

        #endregion

        #region INorneniaField Members

        public bool IsRequired
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        public bool IsValidated
        {
            get
            {
                return true;
            }
            set
            {
                
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        public bool IsEnabled
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string Caption
        {
            get
            {
                // Caption and Description both show the column name, and their setters discard
                // input.
                return ColumnName;
            }
            set
            {
            }
        }

        public string Description
        {
            get
            {
               return ColumnName;
            }
            set
            {
            }
        }

        public object DefaultValue
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        public object Value
        {
            get
            {
                if (Values == null)
                {
                    return null;
                }

                // A single entry comes back unwrapped, so setting new object[] { 5 } reads back as
                // 5, while two or more entries, or an empty array, come back as the array itself.
                if (Values.Length == 1)
                {
                    return Values[0];
                }

                return Values;
            }
            set
            {
                if (value == null)
                {
                    Values = null;
                    return;
                }

                // An array is assigned here but there is no return, so it falls through to the
                // sequence copy below and Values ends up as a copy, not the caller's array.
                if (value is object[])
                {
                    Values = value as object[];
                }

                // Strings are checked before sequences so "abc" stays one entry instead of being
                // split into its characters.
                if (value is string)
                {
                    Values = new object[] { value };
                    return;
                }

                // A single non-sequence value such as 5 or a DateTime becomes a one-entry array.
                if (!(value is System.Collections.IEnumerable))
                {
                    Values = new object[] { value };
                    return;
                }

                List<object> items = new List<object>();

                // A List<int> { 1, 2 } becomes the boxed entries 1 and 2; an empty sequence gives
                // an empty array, which HasValue treats as no value.
                foreach (object item in value as System.Collections.IEnumerable)
                {
                    items.Add(item);
                }

                this.Values = items.ToArray();
            }
        }

        public int GUID
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }


        public int ID
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        public string InternalID
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        public int RepositoryFieldID { get; set; }
        public bool IsVisible
        {
            get
            {
                return true;
            }
            set
            {
                
            }
        }

        #endregion

        #region IFormField Members

        public BaseFormData Form
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        #endregion

        #region INorneniaField Members


        public IFormRenderer FormRenderer
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        #endregion
    }
}
