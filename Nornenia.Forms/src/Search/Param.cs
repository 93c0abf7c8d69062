/*
 * Plain name and value pair; the parameterless constructor leaves both public fields null.
 */
#region Imports


#endregion

namespace Nornenia.Forms.Search
{
    public class Param
    {
        public Param()
        {

        }

        public Param(string Name, object Value)
        {
            this.Name = Name;
            this.Value = Value;
        }

        public string Name;
        public object Value;
    }
}
