/*
 * Bit flags that combine; Documents | Elements gives the value 3.
 */
namespace Nornenia.Unify.WCF {

    [System.Flags]
    public enum SchemaDetails {

        Documents = 1,

        Elements = 2,
    }
}
