/*
 * A name/value pair for an item property with a required flag; as a struct it is copied on
 * assignment.
 */
namespace Nornenia.API
{
    public struct ItemProperty
    {
        public string Name;
        public object Value;
        public bool Required;
    }
}
