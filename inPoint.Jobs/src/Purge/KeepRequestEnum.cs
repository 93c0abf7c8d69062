/*
 * Names four keep choices; NotSet, listed first, is the default.
 */
namespace inPoint.Jobs.Purge
{
    public enum KeepRequestEnum
    {
        NotSet,
        Nothing,
        Request,
        RequestAndItems,
    }
}
