namespace workplace.server.usermodule.ADSynchronisation
{
    public partial class CustomPrincipalColumns
    {
        /// <summary>The table column the directory value is stored in.</summary>
        public string columnName
        {
            get { return Name; }
        }

        /// <summary>The column name as the SQL selects it.</summary>
        public string InternalName
        {
            get { return Name; }
        }
    }
}
