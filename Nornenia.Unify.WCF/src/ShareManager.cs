/*
 * Reads the shares a user has received from the CollectionLink table and turns them into element
 * or document share records that carry per-user and per-group permissions. Each public Create
 * method opens a connection from the configuration, builds one of two SQL texts (unexpired shares
 * only, or all shares) for one link type, and passes the reader to a grouping routine. That
 * routine folds consecutive rows with the same PresenterID into one record, gathers their right
 * ids in a ShareRights accumulator, and then resolves them into users, groups and allowed actions
 * through the UnifyWcf instance and the PermissionManager. GetShareInfosElements and
 * GetShareInfosDocuments also attach a breadcrumb to each record.
 */
using log4net;
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace Nornenia.Unify.WCF {
    public class ShareManager  {
        /// <summary>
        /// Supplies PermissionDescriptions, which the two converter methods use to turn right-id
        /// lists into allowed actions.
        /// </summary>
        PermissionManager permissionManager;
        /// <summary>
        /// Supplies the connection for every query and the DbScheme prefix placed before the table
        /// name.
        /// </summary>
        UnifyWcfConfiguration config;

        public ShareManager(UnifyWcfConfiguration config, PermissionManager permissionManager) {
            this.config = config;
            this.permissionManager = permissionManager;
        }

        private static readonly ILog log = LogManager.GetLogger(nameof(ShareManager));

        /// <summary>
        /// Returns unexpired element and document shares together, without breadcrumbs, using two
        /// separate queries.
        /// </summary>
        public Tuple<List<ElementShareInfo>, List<DocumentShareInfo>> GetShareInfos(UnifyWcf unifyWcf, int userId) {
            var elementShares = CreateElementShareInfos(unifyWcf, userId);
            var documentShares = CreateDocumentShareInfos(unifyWcf, userId);
            return new Tuple<List<ElementShareInfo>, List<DocumentShareInfo>>(elementShares, documentShares);
        }

        /// <summary>
        /// Loads unexpired element shares and fills in each record's Breadcrumb from its item URI
        /// once the share part has been removed.
        /// </summary>
        public List<ElementShareInfo> GetShareInfosElements(UnifyWcf unifyWcf, int userId) {
            var elementShares = CreateElementShareInfos(unifyWcf, userId);
            foreach (var es in elementShares) {
                var itemUri = new ItemURI(es.ItemUri);
                // The share is removed so that the breadcrumb is looked up for the item's own
                // short URL.
                itemUri.RemoveShare();
                // A failed lookup is logged and leaves that record's Breadcrumb unset, so one bad
                // item does not drop the rest of the list.
                try {
                    es.Breadcrumb = unifyWcf.GetBreadcrumb(itemUri.ShortUrl);
                } catch (Exception e) {
                    log.Exception(e, "");
                }
            }
            return elementShares;
        }

        /// <summary>
        /// Does the same as GetShareInfosElements, but for document shares.
        /// </summary>
        public List<DocumentShareInfo> GetShareInfosDocuments(UnifyWcf unifyWcf, int userId) {
            var documentShares = CreateDocumentShareInfos(unifyWcf, userId);
            foreach (var ds in documentShares) {
                var itemUri = new ItemURI(ds.ItemUri);
                itemUri.RemoveShare();
                try {
                    ds.Breadcrumb = unifyWcf.GetBreadcrumb(itemUri.ShortUrl);
                } catch (Exception e) {
                    log.Exception(e, "");
                }
            }
            return documentShares;
        }

        /// <summary>
        /// Returns only element shares whose SharedUntil is later than the current time.
        /// </summary>
        public List<ElementShareInfo> CreateElementShareInfos(UnifyWcf unifyWcf, int userId) {
            var result = new List<ElementShareInfo>();
            using (var DBConnection = config.DbConnection) {
                var DBCommand = DBConnection.CreateCommand();
                try {
                    DBCommand.CommandText = Shares_ActiveSQL(DBCommand, userId, LinkItemType.otElement);
                    using (var reader = DBCommand.ExecuteReader())
                        result = CreateElementShareInfosInternal(unifyWcf, reader);
                } finally { DBCommand?.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Returns every element share for the recipient, expired ones included, because
        /// Shares_AllSQL has no time filter.
        /// </summary>
        public List<ElementShareInfo> CreateElementShares(UnifyWcf unifyWcf, int userId) {
            var result = new List<ElementShareInfo>();
            using (var DBConnection = config.DbConnection) {
                var DBCommand = DBConnection.CreateCommand();
                try {
                    DBCommand.CommandText = Shares_AllSQL(DBCommand, userId, LinkItemType.otElement);
                    using (var reader = DBCommand.ExecuteReader())
                        result = CreateElementShareInfosInternal(unifyWcf, reader);
                } finally { DBCommand?.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Relies on the rows being ordered by PresenterID. Example: PresenterIDs 7, 7, 9 give a
        /// record for 7 from the first row, one more right from the second, then a flush of 7 and a
        /// new record for 9, and 9 is flushed after the loop, so there are two results.
        /// </summary>
        private List<ElementShareInfo> CreateElementShareInfosInternal(UnifyWcf unifyWcf, IDataReader reader) {
            var result = new List<ElementShareInfo>();
            ShareRights presenter = null;
            ElementShareInfo info = null;
            // -1 makes the first row always start a new record.
            int currentID = -1;
            while (reader.Read()) {
                var id = ConvertValue<int>(reader, 0, 0);
                if (currentID != id) {
                    // A change of id means every row of the previous share has been read, so its
                    // permissions can be resolved and the record added.
                    if (presenter != null) 
                    {
                        var permissions = presenter.ResolvePermissions<ElementAllowedActions>(unifyWcf, ConvertRightIdsToPermissionsHierarchy);
                        info.UserPermissions = permissions.Item1;
                        info.GroupPermissions = permissions.Item2;
                        result.Add(info);
                    }
                    var itemUri = ConvertValue<string>(reader, 2, "");
                    // Share metadata is read only from the first row of each group. Later rows of
                    // the same share add nothing but rights.
                    info = new ElementShareInfo 
                    {
                        CreatedOn = ConvertValue<DateTime>(reader, 5, DateTime.MaxValue),
                        CreatorId = ConvertValue<int>(reader, 1, 1),
                        ItemID = itemUri.ToItemURIOrDefault().GetItemIdOriginal(),
                        ItemUri = itemUri,
                        SharedName = ConvertValue<string>(reader, 3, ""),
                        SharedUntil = ConvertValue<DateTime>(reader, 4, DateTime.MaxValue),
                    };
                    currentID = id;
                    presenter = new ShareRights();
                }
                // Columns 6 to 8 are UserId, GroupId and LinkID. The LinkID value serves as the
                // right id.
                int? userId = ConvertValue<int?>(reader, 6, null);
                int? groupId = ConvertValue<int?>(reader, 7, null);
                var rightId = ConvertValue<int>(reader, 8, -1);
                // A row whose right id equals -1, the default handed to ConvertValue, adds no
                // right, but its share record is still kept.
                if (rightId != -1)
                    presenter.AddRights(userId, groupId, rightId);
                else
                    log.WarnCmn(() => $"Found no permission for share {id}", "(2012-12-13)");
            }
            // Flushes the last open share. With an empty reader, presenter stays null and the
            // result is an empty list.
            if(presenter != null) {
                var permissions = presenter.ResolvePermissions<ElementAllowedActions>(unifyWcf, ConvertRightIdsToPermissionsHierarchy);
                info.UserPermissions = permissions.Item1;
                info.GroupPermissions = permissions.Item2;
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// Returns only document shares whose SharedUntil is later than the current time.
        /// </summary>
        public List<DocumentShareInfo> CreateDocumentShareInfos(UnifyWcf unifyWcf, int userId) {
            var result = new List<DocumentShareInfo>();
            using (var DBConnection = config.DbConnection) {
                var DBCommand = DBConnection.CreateCommand();
                try {
                    DBCommand.CommandText = Shares_ActiveSQL(DBCommand, userId, LinkItemType.otDocument);
                    using (var reader = DBCommand.ExecuteReader())
                        result = CreateDocumentShareInfosInternal(unifyWcf, reader);
                } finally { DBCommand?.Dispose(); }
            }
            return result;
        }

        /// <summary>
        /// Returns every document share for the recipient, expired ones included. The command is
        /// disposed by a using block rather than try/finally.
        /// </summary>
        public List<DocumentShareInfo> CreateDocumentShares(UnifyWcf unifyWcf, int userId) {
            var result = new List<DocumentShareInfo>();
            using (var DBConnection = config.DbConnection)
            using (var DBCommand = DBConnection.CreateCommand()) {
                DBCommand.CommandText = Shares_AllSQL(DBCommand, userId, LinkItemType.otDocument);
                using (var reader = DBCommand.ExecuteReader())
                    result = CreateDocumentShareInfosInternal(unifyWcf, reader);
            }
            return result;
        }

        /// <summary>
        /// Groups rows exactly as the element variant does, but resolves DocumentAllowedActions and
        /// takes ItemID from the URI's TextEid.
        /// </summary>
        private List<DocumentShareInfo> CreateDocumentShareInfosInternal(UnifyWcf unifyWcf, IDataReader reader) {
            var result = new List<DocumentShareInfo>();
            ShareRights presenter = null;
            DocumentShareInfo info = null;
            int currentID = -1;
            while (reader.Read()) {
                var id = ConvertValue<int>(reader, 0, 0);
                if (currentID != id) {
                    if (presenter != null) {
                        var permissions = presenter.ResolvePermissions<DocumentAllowedActions>(unifyWcf, ConvertRightIdsToPermissionsDocument);
                        info.UserPermissions = permissions.Item1;
                        info.GroupPermissions = permissions.Item2;
                        result.Add(info);
                    }
                    var itemUri = ConvertValue<string>(reader, 2, "");
                    // Unlike the element path, this builds an ItemURI directly instead of calling
                    // ToItemURIOrDefault.
                    info = new DocumentShareInfo {
                        CreatedOn = ConvertValue<DateTime>(reader, 5, DateTime.MaxValue),
                        CreatorId = ConvertValue<int>(reader, 1, 1),
                        ItemID = new ItemURI(itemUri).TextEid,
                        ItemUri = itemUri,
                        SharedName = ConvertValue<string>(reader, 3, ""),
                        SharedUntil = ConvertValue<DateTime>(reader, 4, DateTime.MaxValue),
                    };
                    currentID = id;
                    presenter = new ShareRights();
                }
                int? userId = ConvertValue<int?>(reader, 6, null);
                int? groupId = ConvertValue<int?>(reader, 7, null);
                var rightId = ConvertValue<int>(reader, 8, -1);
                if (rightId != -1)
                    presenter.AddRights(userId, groupId, rightId);
                else
                    log.WarnCmn(() => $"Found no permission for share {id}", "(2012-12-13)");
            }
            if (presenter != null) {
                var permissions = presenter.ResolvePermissions<DocumentAllowedActions>(unifyWcf, ConvertRightIdsToPermissionsDocument);
                info.UserPermissions = permissions.Item1;
                info.GroupPermissions = permissions.Item2;
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// Placeholders {1} to {3} are filled with the strings returned by AddParameterIn, so the
        /// values travel as command parameters. Only {0}, the schema prefix, is pasted in as text.
        /// The SharedUntil filter keeps shares that are still active, and ORDER BY PresenterID
        /// provides the grouping that the readers need.
        /// </summary>
        private string Shares_ActiveSQL(NorneniaDBCommand DBCommand, int userId, LinkItemType linkType) => string.Format(@"

SELECT 	DISTINCT	L.PresenterID,
	L.CreatedBy,
	L.ItemURI,
	L.SharedName,
	L.SharedUntil,
	L.CreatedAt,
	L.UserId,
	L.GroupId,
	L.LinkID
FROM		{0}CollectionLink L
WHERE 		1=1
AND 		L.RecipientID = {1}
AND 		L.LinkType    = {3}
AND 		L.SharedUntil > {2}
ORDER BY	L.PresenterID;
", config.DbScheme,
            DBCommand.AddParameterIn("UserID", DbType.Int32, userId),
            DBCommand.AddParameterIn("NOW", DbType.DateTime, DateTime.Now),
            DBCommand.AddParameterIn("LinkType", DbType.Int32, (int)linkType));

        /// <summary>
        /// Identical to Shares_ActiveSQL except that it has no SharedUntil condition. The NOW
        /// parameter is still added to the command.
        /// </summary>
        private string Shares_AllSQL(NorneniaDBCommand DBCommand, int userId, LinkItemType linkType) => string.Format(@"

SELECT 	DISTINCT	L.PresenterID,
	L.CreatedBy,
	L.ItemURI,
	L.SharedName,
	L.SharedUntil,
	L.CreatedAt,
	L.UserId,
	L.GroupId,
	L.LinkID
FROM		{0}CollectionLink L
WHERE 		1=1
AND 		L.RecipientID = {1}
AND 		L.LinkType    = {3}
ORDER BY	L.PresenterID;
", config.DbScheme,
            DBCommand.AddParameterIn("UserID", DbType.Int32, userId),
            DBCommand.AddParameterIn("NOW", DbType.DateTime, DateTime.Now),
            DBCommand.AddParameterIn("LinkType", DbType.Int32, (int)linkType));

        /// <summary>
        /// Each converter takes one part of the tuple that ConvertRightIdsToPermissions returns. If
        /// that tuple is null, the permissions are null.
        /// </summary>
        private ElementAllowedActions ConvertRightIdsToPermissionsHierarchy(List<int> pairs) => permissionManager.PermissionDescriptions.ConvertRightIdsToPermissions(pairs)?.Item1;
        private DocumentAllowedActions ConvertRightIdsToPermissionsDocument(List<int> pairs) => permissionManager.PermissionDescriptions.ConvertRightIdsToPermissions(pairs)?.Item2;

        /// <summary>
        /// Collects the right ids of one share, keyed by user id and by group id.
        /// </summary>
        private class ShareRights {
            public Dictionary<int, List<int>> UserRights { get; set; } = new Dictionary<int, List<int>>();
            public Dictionary<int, List<int>> GroupRights { get; set; } = new Dictionary<int, List<int>>();

            /// <summary>
            /// A row that carries both a user id and a group id records the right under both.
            /// </summary>
            public void AddRights(int? userId, int? groupId, int rightId) {
                if (userId.HasValue)
                    AddRight(UserRights, userId.Value, rightId);
                if (groupId.HasValue)
                    AddRight(GroupRights, groupId.Value, rightId);
            }

            /// <summary>
            /// Creates the list on first use for an id. Repeated right ids are appended again, not
            /// merged.
            /// </summary>
            private static void AddRight(Dictionary<int, List<int>> rights, int id, int rightId) {
                if (!rights.TryGetValue(id, out var rightIds)) {
                    rightIds = new List<int>();
                    rights[id] = rightIds;
                }
                rightIds.Add(rightId);
            }

            /// <summary>
            /// Looks up each user and group by id and converts its collected right ids with the
            /// supplied delegate, giving one dictionary for users and one for groups.
            /// </summary>
            internal (Dictionary<UnifyUser, T>, Dictionary<UnifyGroup, T>) ResolvePermissions<T>(UnifyWcf unifyWcf, Func<List<int>, T> convert) {
                var users = new Dictionary<UnifyUser, T>(UserRights.Count);
                foreach (var pair in UserRights) {
                    var user = unifyWcf.UserGetById_Internal(pair.Key);
                    var permissions = convert(pair.Value);
                    users.Add(user, permissions);
                }
                var groups = new Dictionary<UnifyGroup, T>(GroupRights.Count);
                foreach (var pair in GroupRights) {
                    var group = unifyWcf.GroupGetById_Internal(pair.Key);
                    var permissions = convert(pair.Value);
                    groups.Add(group, permissions);
                }
                return (users, groups);
            }
        }
    }
}
