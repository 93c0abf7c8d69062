/*
 * Kinds of document deletion (normal, logical or purge), numbered 0 to 2.
 */
namespace Nornenia.API
{
    public enum DocumentDeleteType
    {
        Normal = 0,
        Logical = 1,
        Purge = 2,
    }
}
