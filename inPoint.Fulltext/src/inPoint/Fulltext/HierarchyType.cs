/*
 * Kinds of hierarchy. NotSet is zero, so a default value means no kind is chosen.
 */
namespace inPoint.Fulltext
{
    public enum HierarchyType
    {
        NotSet = 0,
        Standard = 1,
        MailBox = 2
    }
}
