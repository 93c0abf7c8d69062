/*
 * Sort order for a list of files: none, by name, or by time.
 */
namespace workplace
{
    public enum FileOrder
    {
        Unspecified,
        FileName,
        FileTime
    }
}
