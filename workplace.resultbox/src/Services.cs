/*
 * Services exposes the result and document-basket operations of the ResultBoxModule singleton
 * through a MarshalByRefObject, so remote callers can reach it by reference across
 * application-domain boundaries. Each method forwards to the module and returns what the module
 * returns. The result methods take a lock on the Services type object before forwarding, so those
 * calls run one at a time in the process. The basket methods forward without that lock. The
 * getresultbypath overloads fill in ResultContent.none or a null ordering key where the caller
 * leaves them out.
 */
using System.Collections.Generic;
using log4net;
using Nornenia.API;
using Ixvavik;
using SearchBoxCommon;
using System;
using System.Web;
using Nornenia;
using WPCommon;

namespace workplace.resultbox
{
    /// <summary>
    /// Pairs a display name with a result key. Serializable lets a copy of it be passed by value
    /// through serialization rather than by reference.
    /// </summary>
    [Serializable]
    public struct SavedResult
    {
        public string name;
        public string resultkey;

        public SavedResult(string name, string resultkey)
        {
            this.name = name;
            this.resultkey = resultkey;
        }
    }

    public class Services : MarshalByRefObject
    {
        public Services()
        {
        }

        /// <summary>
        /// The logger is looked up by the literal name "ResultBoxModule" rather than by type, so
        /// entries from this class appear under that logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("ResultBoxModule");
        public Result getcurrentresult(string sessionId)
        {
            // The lock object is the shared Type instance, so every locked call on any Services
            // instance waits for every other locked call.
            lock (typeof(Services))
            {
                return ResultBoxModule.instance().getcurrentresult(sessionId);
            }
        }

        public void setcurrentresult(Result result, string sessionId)
        {
            lock (typeof(Services))
            {
                ResultBoxModule.instance().setcurrenresult(result, sessionId);
            }
        }

        public FlatResult getcurrentflatresult(string sessionId)
        {
            lock (typeof(Services))
            {
                return ResultBoxModule.instance().getcurrentflatresult(sessionId);
            }
        }

        public void logout(string sessionId)
        {
            lock (typeof(Services))
            {
                // Logging out clears the session's current result in the module.
                ResultBoxModule.instance().clearcurrentresult(sessionId);
            }
        }

        public Result browse(NorneniaUserId norneniaUserId, string sessionId, SearchContent sc)
        {
            // This runs before the lock, and it reads sc.Path, so a null sc throws here before the
            // module is reached.
            log.Debug(string.Format("Services/browse, sc.Path: {0}", sc.Path));
            lock (typeof(Services))
            {
                return ResultBoxModule.instance().browse(norneniaUserId, sessionId, sc);
            }
        }

        // Knoten anhand des Pfades holen (zur Anzeige)
        public Result getresultbypath(NorneniaUserId norneniaUserId, string sessionId, string sepath)
        {
            // Defaults to ResultContent.none, and the next overload then supplies a null ordering
            // key.
            return getresultbypath(norneniaUserId, sessionId, sepath, ResultContent.none);
        }

        public Result getresultbypath(NorneniaUserId norneniaUserId, string sessionId, string sepath, ResultContent resultContent)
        {
            lock (typeof(Services))
            {
                // Passes null as the ordering key, which leaves the module's default ordering of
                // child nodes in place.
                return ResultBoxModule.instance().getresultbypath(norneniaUserId, sessionId, sepath, resultContent, null);
            }
        }

        public Result getresultbypath(NorneniaUserId norneniaUserId, string sessionId, string sepath, string orderKidsBy)
        {
            lock (typeof(Services))
            {
                // Supplies ResultContent.none so the caller only chooses how child nodes are
                // ordered.
                return ResultBoxModule.instance().getresultbypath(norneniaUserId, sessionId, sepath, ResultContent.none, orderKidsBy);
            }
        }

        public Result getresultbypath(NorneniaUserId norneniaUserId, string sessionId, string sepath, ResultContent resultContent, string orderKidsBy, Dictionary<int, string> sortValues)
        {
            lock (typeof(Services))
            {
                // This is the only overload that forwards sortValues. It calls a six-argument
                // module method rather than the five-argument one the others use.
                return ResultBoxModule.instance().getresultbypath(norneniaUserId, sessionId, sepath, resultContent, orderKidsBy, sortValues);
            }
        }

        public UserTreeNode rootnode()
        {
            lock (typeof(Services))
            {
                return ResultBoxModule.instance().rootnode();
            }
        }

        public bool AddItemToDocBasket(int userID, Nornenia.API.Result.DocumentRow item)
        {
            // Unlike the result methods, the basket calls take no lock here, so any concurrency
            // handling is left to the module.
            return ResultBoxModule.Instance.AddItemToDocBasket(userID, item);
        }

        public void RemoveItemFromDocBasket(int docBasketItemID, int userID)
        {
            ResultBoxModule.Instance.RemoveItemFromDocBasket(docBasketItemID, userID);
        }

        public void ClearDocBasket(int userID)
        {
            ResultBoxModule.Instance.ClearDocBasket(userID);
        }

        public bool UpdateBasketItemBreadcrumb(int userID, int basketItemID, string breadcrumb)
        {
            return ResultBoxModule.Instance.UpdateBasketItemBreadcrumb(userID, basketItemID, breadcrumb);
        }

        public List<string> GetBasketEIDs(int userID)
        {
            return ResultBoxModule.Instance.GetBasketEIDs(userID);
        }

        public List<string> AreItemsInBasket(int userID, List<string> eidList)
        {
            // Forwards the caller's EID list and returns the list the module builds from it.
            return ResultBoxModule.Instance.AreItemsInBasket(userID, eidList);
        }
    }
}
