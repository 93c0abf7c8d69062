/*
 * Loads a single item, or one page of an item's folders or documents, sorted by a column and an
 * order given as strings.
 */
namespace Nornenia.API.Result
{
    public interface IResultService
    {
        ItemResult GetItem(string textUri);
        FolderResult GetFolderItems(string itemTextUri, int page, string orderBy, string sortOrder);
        DocumentResult GetDocuments(string itemTextUri, int page, string orderBy, string sortOrder);
    }
}
