namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// One named input parameter of a statement run through <see cref="SqlServerDBContext"/>
        /// (<c>new ParameterCol("newN", value)</c>); the SQL refers to it as <c>@name</c>.
        /// </summary>
        public partial class ParameterCol
        {
            public ParameterCol(string name, object value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }

            public object Value { get; }

            public override string ToString()
            {
                return Name + "=" + Value;
            }
        }
    }
}
