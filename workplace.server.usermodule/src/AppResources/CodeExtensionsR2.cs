/*
 * Extension helpers for directory synchronisation and database commands: one tests synchronisation
 * flags while treating None as enabling everything, and two let insert and update command builders
 * take a column description, passing its Name to SetParamValue.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

using log4net;

using Nornenia.API;
using Nornenia.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.DirectoryServices.ActiveDirectory;
using Nornenia.Archive.API;

namespace AppResources
{
    internal static class AdSyncSettingExtensions
    {
        public static bool HasSettingFlag(this AdSynchronizeSetting input, AdSynchronizeSetting flagB)
        {
            // None counts as every flag being set, so HasSettingFlag(None, anyFlag) returns true;
            // Enum.HasFlag alone would return false for any nonzero flag.
            if (input == AdSynchronizeSetting.None)
                return true;
            return input.HasFlag(flagB);
        }
    }

    internal static class ColumnParamExtensions
    {
        public static void SetParameter(this NorneniaDBCommandBuilder.Insert input, ColumnInfo column, object value)
        {
            input.SetParamValue(column.Name, value);
        }

        public static void SetParameter(this NorneniaDBCommandBuilder.Update input, ColumnInfo column, object value)
        {
            input.SetParamValue(column.Name, value);
        }
    }
}
