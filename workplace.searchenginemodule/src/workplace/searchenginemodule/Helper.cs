/*
 * Provides two static helpers: one pairs primary-key column names with a row's values, and one
 * copies the tail of an array.
 */
using Nornenia.API;
using System;
using System.Collections.Generic;
using System.Data;
using HierarchyCommon;

namespace workplace.searchenginemodule
{
    public static class Helper
    {
        public static List<NameValue> GetPrimaryKeysWithValues(List<RepositoryField> primaryKeys, DataRow row)
        {
            List<NameValue> values = new List<NameValue>();

            foreach (RepositoryField field in primaryKeys)
            {
                // A column missing from the row makes the DataRow indexer throw ArgumentException.
                // Null database values are passed on as DBNull.Value.
                object val = row[field.ColumnName];
                values.Add(new NameValue(field.ColumnName, val));
            }
            return values;
        }

        public static T[] LastElements<T>(this T[] list, int count)
        {
            // For example, count 2 on {a,b,c,d} gives start 2 and returns {c,d}. A count above
            // Length makes Array.Copy throw.
            int start = list.Length - count;
            T[] ret = new T[count];
            System.Array.Copy(list, start, ret, 0, count);
            return ret;
        }
    }
}
