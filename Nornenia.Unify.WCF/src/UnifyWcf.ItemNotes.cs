/*
 * Reads, edits and deletes the notes attached to an item, and counts full-text search hits. Each
 * notes method converts the incoming item string with ItemUriUtil.OriginalItemURI and loads the
 * item's whole ItemNotes set through norneniaWcf. Edits and deletes change that set in memory and
 * then write all of it back with ItemUpdateNotes. The notes methods rethrow any error as a fault
 * exception that carries their arguments. The count method instead logs the error and returns
 * zero.
 */
using log4net;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        public List<UserNote> ItemNotes_Read(string itemUri, int? comment_id, int? pageSize, int? pageNum)
        {
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"itemUri: {itemUri}, comment_id:{comment_id}, pageSize:{pageSize}, pageNum:{pageNum}");
            List<UserNote> result = null;
            try
            {
                ItemURI itemURI = new ItemUriUtil(itemUri).OriginalItemURI(MyLogger.All());
                ItemNotes itemNotes = norneniaWcf.ItemGetNotes(itemURI);
                if (itemNotes != null)
                {
                    // With a comment_id, only the replies of that note are returned. An id that
                    // FindNoteById does not find leaves result null.
                    if (comment_id.HasValue)
                    {
                        var ret = itemNotes.FindNoteById(comment_id.Value);
                        if (ret != null)
                        {
                            result = ret.childrens;
                        }
                    }
                    else
                    {
                        result = itemNotes.comments;
                    }

                    // Paging applies only when both pageSize and pageNum are given. If only one is
                    // given, the whole list is sorted newest first instead.
                    if (pageSize.HasValue && pageNum.HasValue)
                    {
                        // If result is null, the pattern below does not match, so paging returns
                        // an empty list rather than null.
                        List<UserNote> newResult = new List<UserNote>();
                        // Top-level notes page with pageSize and pageNum; replies are limited to
                        // pageSize. With pageSize 10 and pageNum 2, the top-level notes at
                        // positions 20 to 29 (newest first) are kept, and each keeps only its own
                        // newest 10 replies.
                        if (result?.OrderByDescending(x => x.when).Skip(pageSize.Value * pageNum.Value).Take(pageSize.Value).ToList() is List<UserNote> hlp1)
                            foreach (var x in hlp1)
                            {
                                List<UserNote> hlp = x.childrens;
                                var childrens = hlp?.OrderByDescending(y => y.when).Take(pageSize.Value).ToList();
                                // Replies kept on the page get their own replies replaced by empty
                                // lists, so the paged result is at most two levels deep. This
                                // changes the UserNote objects taken from the loaded ItemNotes.
                                childrens?.ForEach(y => y.childrens = new List<UserNote>());
                                x.childrens = childrens;
                                newResult.Add(x);
                            }

                        result = newResult;
                    }
                    else
                    {
                        // Without paging, a null result stays null.
                        result = result?.OrderByDescending(x => x.when).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, $"exception UnifyWcf.ItemNotes_Read itemUri: {itemUri.ToStringEx()}, comment_id: {comment_id.ToStringEx()}, pageSize: {pageSize.ToStringEx()}, pageNum: {pageNum.ToStringEx()}", MyLogger.All());
            }
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"return result: {result.ToStringEx()}");
            return result;
        }

        public UserNote ItemNotes_Modify(string itemUri, UserNote toModifyUserNote)
        {
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"itemUri: {itemUri}, toModifyUserNote:{toModifyUserNote}");
            try
            {
                ItemURI itemURI = new ItemUriUtil(itemUri).OriginalItemURI(MyLogger.All());
                ItemNotes itemNotes = norneniaWcf.ItemGetNotes(itemURI);
                bool updateSucceeded = false;
                if (itemNotes != null)
                {
                    // If the current user has no Id, .Value throws, and the catch turns that into
                    // a fault.
                    int userId = norneniaWcf.CurrentNorneniaUser.Id.Value;
                    // The current user's id goes to ItemNotes.Modify along with the note. A null
                    // return skips the save.
                    toModifyUserNote = itemNotes.Modify(toModifyUserNote.comment_id, toModifyUserNote, userId);
                    if (toModifyUserNote != null)
                    {
                        updateSucceeded = norneniaWcf.ItemUpdateNotes(itemURI, itemNotes);
                    }
                }
                // Null is returned when the item has no notes, when Modify returns null, or when
                // the save fails. Callers cannot tell these cases apart.
                if (!updateSucceeded) 
                    toModifyUserNote = null;
            }
            catch (Exception ex)
            {
                // By this point toModifyUserNote may already hold Modify's return value, so the
                // message can show null instead of the caller's note.
                throw BuildFaultException(ex, $"exception UnifyWcf.ItemNotes_Modify itemUri: {itemUri.ToStringEx()}, toModifyUserNote: {toModifyUserNote.ToStringEx()}", MyLogger.All());
            }
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"return");
            return toModifyUserNote;
        }

        public bool ItemNotes_Delete(string itemUri, int comment_id)
        {
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"itemUri: {itemUri}, comment_id:{comment_id}");
            bool result = false;
            bool deleteSucceeded = false;
            try
            {
                ItemURI itemURI = new ItemUriUtil(itemUri).OriginalItemURI(MyLogger.All());
                ItemNotes itemNotes = norneniaWcf.ItemGetNotes(itemURI);
                if (itemNotes != null)
                {
                    int userId = norneniaWcf.CurrentNorneniaUser.Id.Value;
                    // Delete changes only the in-memory ItemNotes. Nothing is stored until
                    // ItemUpdateNotes succeeds.
                    result = itemNotes.Delete(comment_id, userId);
                    if (result)
                    {
                        deleteSucceeded = norneniaWcf.ItemUpdateNotes(itemURI, itemNotes);
                    }
                    if (deleteSucceeded)
                    {
                        // Once a successful save leaves the item with zero notes, the item's
                        // Commented status is cleared. This call uses the raw itemUri string, not
                        // the converted ItemURI.
                        if (itemNotes.total_comment == 0)
                        {
                            SetItemStatuses(itemUri, ItemStatuses.Commented, false);
                        }
                    }
                }
                // True only when the in-memory delete and the save both succeeded. For example, a
                // delete that succeeds but fails to save returns false.
                result = result && deleteSucceeded;
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, $"exception UnifyWcf.ItemNotes_Delete itemUri: {itemUri.ToStringEx()}, comment_id: {comment_id.ToStringEx()}", MyLogger.All());
            }
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"return {result.ToStringEx()}");
            return result;
        }

        public int SearchGetCount(SearchURI searchURI)
        {
            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"searchURI: {searchURI}");
            int result = 0;

            try
            {
                // Only TotalCount is taken from the search result.
                SearchResult searchResult = searchManager.DoFulltextSearch(searchURI, new List<SearchParameter>(), 0, 0);
                result = searchResult.TotalCount;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed search returns 0, the same as
                // a search with no hits.
                log.Exception(ex, "");
            }

            log.MyInfo(nameof(UnifyWcf), MyLogger.All());
            log.Debug(() => $"return {result.ToStringEx()}");
            return result;
        }
    }
}
