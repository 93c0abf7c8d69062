/*
 * Holds a set of search values for one search field, each value mapped to a display text, and
 * keeps that field in step as entries change. Entries are keyed by value, so each value appears
 * once, and adding it again can only replace its text. When Field is set and its control has
 * events enabled, Add, Remove and Clear adjust the field's search operator by entry count, raise a
 * property-changed notification and assign the field's value to itself so its setter runs again.
 * Field must be a BaseControl for this, or the casts throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Internal;
using Nornenia.Forms.Controls;

namespace Nornenia.Forms.Search
{
    [Serializable()]
    public class MultipleValues
    {
        #region Members

        /// <summary>
        /// Keys are the search values and the stored strings are their display texts.
        /// </summary>
        protected Dictionary<string, string> _list = new Dictionary<string, string>();

        #endregion Members
        #region Constructor

        public MultipleValues()
        {
        }

        #endregion Constructor
        #region Properties


        public IFormSearchField Field
        {
            get;
            set;
        }

        public string[] AllValues
        {
            get { return _list.Keys.ToArray(); }
        }

        public string[] AllText
        {
            get { return _list.Values.ToArray(); }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Returns the text for a value, or null when the value is absent, instead of throwing.
        /// </summary>
        public string this[string value]
        {
            get
            {
                if (_list.ContainsKey(value))
                {
                    return _list[value];
                }

                return null;
            }
        }

        #endregion Properties
        #region Methods

        public bool Contains(string value)
        {
            return _list.ContainsKey(value);
        }

        #endregion Methods
        #region Values

        /// <summary>
        /// Exposes the live dictionary, so changes made through it skip the field updates that Add,
        /// Remove and Clear perform.
        /// </summary>
        public Dictionary<string, string> Data
        {
            get { return _list; }
        }

        public void Add(string value)
        {
            // The value serves as its own display text.
            Add(value, value);
        }

        public void Add(string text, string value)
        {
            // A known value only gets new text when it differs beyond letter case: adding "ABC"
            // over "abc" keeps "abc". A changed text refreshes the field value even when events
            // are off.
            if (Contains(value))
            {
                if (!text.Equals(_list[value], StringComparison.InvariantCultureIgnoreCase))
                {
                    _list[value] = text;
                    if (Field != null)
                    {
                        Field.Value = Field.Value;
                    }
                }
                return;
            }

            _list.Add(value, text);
            if (Field != null)
            {

                if (((BaseControl)Field).EnableEvents)
                {
                    // With two or more entries, the operator is switched to string-table entry 254
                    // unless it is already that entry or entry 259. If the setter throws
                    // ArgumentOutOfRangeException, the operator stays as it was.
                    if (_list.Count > 1)
                    {
                        if (Field.SearchOperator != StringTable.GetString(254))
                        {
                            if (Field.SearchOperator != StringTable.GetString(259))
                            {
                                try
                                {
                                    Field.SearchOperator = StringTable.GetString(254);
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                }
                            }
                        }
                    }

                    ((BaseControl)Field).RaisePropertyChanged(StringTable.GetString(272));
                    Field.Value = Field.Value;
                }
            }
        }

        public void Remove(string value)
        {
            // Removing an absent value leaves the dictionary unchanged, but the field is still
            // notified.
            _list.Remove(value);
            if (Field != null)
            {

                if (((BaseControl)Field).EnableEvents)
                {
                    // With one entry or none, the operator falls back to entry 301.
                    if (_list.Count <= 1)
                    {
                        try
                        {
                            Field.SearchOperator = StringTable.GetString(301);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                    }
                    ((BaseControl)Field).RaisePropertyChanged(StringTable.GetString(272));
                    Field.Value = Field.Value;
                }
            }
        }

        public void Clear()
        {
            _list.Clear();
            if (Field != null)
            {
                if (((BaseControl)Field).EnableEvents)
                {
                    try
                    {
                        // Unlike Remove, Clear resets the operator without checking the count.
                        Field.SearchOperator = StringTable.GetString(301);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                    }
                    ((BaseControl)Field).RaisePropertyChanged(StringTable.GetString(272));
                    Field.Value = Field.Value;
                }
            }
        }

        #endregion
    }
}
