using Nornenia.Archive.API;
using Nornenia.API;
using Nornenia.Archive.Viewer.ViewContexts;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace workplace.searchenginemodule
{
  /// <summary>
  /// Selects the document search result requested: items, one item's position, or a count.
  /// </summary>
  public enum DocumentSearchAction
  {
    GetDocuments, GetDocumentPosition, GetDocumentCount,
    // The content of the documents; the number is this project's own.
    GetDocumentContent = 3,
    // Other names for the same actions, as the NorneniaWCF service uses them.
    DocumentList = GetDocuments, SEARCH = GetDocuments, PagePosition = GetDocumentPosition, GET_POSITION = GetDocumentPosition, DocumentCount = GetDocumentCount
  }
  /// <summary>
  /// Folder counterpart, returning elements, one element's position, or a count.
  /// </summary>
  public enum FolderSearchAction
  {
    GetElements, GetElementPosition, GetElementCount,
    // The content of the elements; the number is this project's own.
    GetElementContent = 3,
    // Other names for the same actions, as the NorneniaWCF service uses them.
    FolderList = GetElements, SEARCH = GetElements, PagePosition = GetElementPosition, GET_POSITION = GetElementPosition, FolderCount = GetElementCount
  }
}
namespace App.Common
{
  /// <summary>
  /// Background operation state, zero-default Idle.
  /// </summary>
  internal enum OperationState
  {
    Idle,      Running,
    Completed,
  }
}
