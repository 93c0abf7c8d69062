namespace workplace.server.usermodule.Properties
{
    /// <summary>
    /// SQL texts of the user module (the module's resource file is not part of the project;
    /// these are written from the callers' placeholders). Placeholders are filled with
    /// string.Format; values always arrive as parameters.
    /// </summary>
    internal static class Resources
    {
        /// <summary>{0} schema, {1} parameter with the new DELETED value, {2} key column (ID, GUID or USERNAME), {3} key parameter.</summary>
        internal static string SqlUsersSetDeleted
        {
            get { return "UPDATE {0}.NORNENIA_CORE_USER SET DELETED = {1} WHERE {2} = {3}"; }
        }

        /// <summary>{0} user data table, {1} user parameter, {2} page parameter: the user's own row only.</summary>
        internal static string UserData_SelectUserPrivateData
        {
            get { return "SELECT data FROM {0} WHERE userId = {1} AND pageId = {2}"; }
        }

        /// <summary>
        /// {0} literal that stands for "no user" (NULL on Oracle, 0 otherwise), {1} table, {2} user
        /// parameter, {3} page parameter: the user's row if there is one, else the row without owner.
        /// </summary>
        internal static string UserData_SelectUserData
        {
            get { return "SELECT data FROM {1} WHERE pageId = {3} AND (userId = {2} OR userId IS NULL) ORDER BY COALESCE(userId, {0}) DESC"; }
        }

        /// <summary>Opens the block that runs the two statements as one command (Oracle).</summary>
        internal static string UserData_Update1
        {
            get { return "BEGIN"; }
        }

        /// <summary>{0} table, {1} page, {2} user: removes the user's row of the page.</summary>
        internal static string UserData_Update2
        {
            get { return "DELETE FROM {0} WHERE pageId = {1} AND userId = {2};\n"; }
        }

        /// <summary>{0} table, {1} page, {2} user, {3} data: writes the user's row.</summary>
        internal static string UserData_Update3
        {
            get { return "INSERT INTO {0} (pageId, userId, data) VALUES ({1}, {2}, {3});\n"; }
        }

        /// <summary>{0} table, {1} page: removes the page's row without owner.</summary>
        internal static string UserData_Update4
        {
            get { return "DELETE FROM {0} WHERE pageId = {1} AND userId IS NULL;\n"; }
        }

        /// <summary>{0} table, {1} page, {2} data: writes the page's row without owner.</summary>
        internal static string UserData_Update5
        {
            get { return "INSERT INTO {0} (pageId, userId, data) VALUES ({1}, NULL, {2});\n"; }
        }

        /// <summary>Closes the block of <see cref="UserData_Update1"/>.</summary>
        internal static string UserData_Update6
        {
            get { return "END;"; }
        }

        /// <summary>{0} user parameter: removes all data of a user (the legacy table, without schema).</summary>
        internal static string ClearUserData2
        {
            get { return "DELETE FROM USERDATA WHERE userId = {0}"; }
        }
    }
}
