/*
 * Drives template creation and deletion through the module's test entry, with an in-memory store
 * and transactions that only record whether they were committed. A template whose path is an item
 * URI changes that item's status flags in the store, keyed by hierarchy and document id, so the
 * tests read the effect straight from Statuses. The transaction factory records each transaction
 * it hands out. A test can then check that every one was committed, or that a failed delete left
 * its single transaction uncommitted.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HierarchyModule;
using inPoint.Common.DocTemplates;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.Unify.Common;
using Xunit;
using static Nornenia.DB.DBAccess;
using Module = HierarchyModule.HierarchyModule;

namespace HierarchyModule.Tests
{
    /// <summary>Document templates through the module's own test entry (CreateForTest), over an in-memory store.</summary>
    public class DocTemplateTests
    {
        private sealed class Store : IDocTemplatesDataAccess
        {
            public readonly Dictionary<long, DataAccess.DocTemplateEntry> Entries = new Dictionary<long, DataAccess.DocTemplateEntry>();
            public readonly Dictionary<string, ItemStatuses> Statuses = new Dictionary<string, ItemStatuses>();

            public DataAccess.DocTemplateEntry DocTemplate_Create(DataAccess.DocTemplateEntry e, NorneniaDBConnection c = null, IDbTransaction t = null)
            {
                // Ids count up from 1 in creation order, so the first template gets 1 and the
                // second gets 2, which the later delete calls use.
                e.Id = Entries.Count + 1;
                Entries[e.Id.Value] = e;
                return e;
            }

            public DataAccess.DocTemplateEntry DocTemplate_Read(int tenantId, long id, NorneniaDBConnection c = null, IDbTransaction t = null)
            {
                DataAccess.DocTemplateEntry e;
                // An entry of another tenant reads as null, the same as a missing id.
                return Entries.TryGetValue(id, out e) && e.TenantId == tenantId ? e : null;
            }

            public List<DataAccess.DocTemplateEntry> DocTemplate_Find(int tenantId, bool? isDefault = null, long[] ids = null, string templatePath = null, NorneniaDBConnection c = null, IDbTransaction t = null)
            {
                // Only tenant and template path filter the result, and isDefault and ids are not
                // applied.
                return Entries.Values.Where(e => e.TenantId == tenantId && (templatePath == null || e.TemplatePath == templatePath)).ToList();
            }

            public DataAccess.DocTemplateEntry DocTemplate_Update(DataAccess.DocTemplateEntry e, NorneniaDBConnection c = null, IDbTransaction t = null)
            {
                // An entry with no id or an unknown id is left out, and the method returns null.
                if (!e.Id.HasValue || !Entries.ContainsKey(e.Id.Value))
                    return null;
                Entries[e.Id.Value] = e;
                return e;
            }

            public bool DocTemplate_Delete(int tenantId, long id, NorneniaDBConnection c = null, IDbTransaction t = null)
            {
                return Entries.Remove(id);
            }

            public ItemStatuses ItemStatus_Get(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId)
            {
                ItemStatuses s;
                // The key joins hierarchy and document id, so hierarchy 7 and document 000123 give
                // "7/000123". An unknown key means no status.
                return Statuses.TryGetValue(hierarchyId + "/" + docId, out s) ? s : ItemStatuses.None;
            }

            public int ItemStatus_Change(NorneniaDBConnection con, IDbTransaction trans, int hierarchyId, string docId, ItemStatuses change, bool add)
            {
                ItemStatuses s = ItemStatus_Get(con, trans, hierarchyId, docId);
                // Adding sets the flags with OR and removing clears them with AND NOT, so the
                // item's other flags stay as they are. One changed row is reported.
                Statuses[hierarchyId + "/" + docId] = add ? s | change : s & ~change;
                return 1;
            }
        }

        private sealed class Transaction : IDbTransaction
        {
            /// <summary>
            /// Commit sets this flag and the tests read it, while Rollback leaves it false.
            /// </summary>
            public bool Committed;
            public IDbConnection Connection => null;
            public IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
            public void Commit() { Committed = true; }
            public void Rollback() { }
            public void Dispose() { }
        }

        private readonly Store store = new Store();
        private readonly List<Transaction> transactions = new List<Transaction>();

        private Module CreateModule()
        {
            return Module.CreateForTest(store, new NorneniaDBConnection(DatabaseType.PostgreSql),
                c => { Transaction t = new Transaction(); transactions.Add(t); return t; });
        }

        private static string DocumentUri(int hierarchyId, string docId)
        {
            Nornenia.API.ItemURI uri = new Nornenia.API.ItemURI(hierarchyId);
            // The EID puts the document id into an item URI of the given hierarchy, the kind of
            // path that makes the module change item status.
            uri.Eid = new EID(0, 1, 1, docId);
            return uri.ToString();
        }

        [Fact]
        public void TemplateOnADocumentMakesItInactiveUntilTheLastTemplateIsDeleted()
        {
            Module module = CreateModule();
            string path = DocumentUri(7, "000123");

            DocTemplateInfoFull first = module.DocTemplate_Create(1, new DocTemplate { Name = "Letter", TemplatePath = path });
            // The first template on the item also updates the default and marks the item inactive.
            Assert.Equal(DocTemplateChanges.Created | DocTemplateChanges.UpdatedDefault, first.Changes);
            Assert.Equal(ItemStatuses.Inactive, store.Statuses["7/000123"]);

            // A second template on the same item finds it inactive already.
            DocTemplateInfoFull second = module.DocTemplate_Create(1, new DocTemplate { Name = "Memo", TemplatePath = path });
            Assert.Equal(DocTemplateChanges.Created, second.Changes);

            // Deleting template 1 leaves template 2, so the item stays inactive while the default
            // is set to null. Deleting template 2, the last one, updates the default and returns
            // the item status to None.
            Assert.Equal(DocTemplateChanges.Deleted | DocTemplateChanges.DefaultWasSetToNull, module.DocTemplate_Delete(1, 1));
            Assert.Equal(DocTemplateChanges.Deleted | DocTemplateChanges.UpdatedDefault, module.DocTemplate_Delete(1, 2));
            Assert.Equal(ItemStatuses.None, store.Statuses["7/000123"]);
            Assert.All(transactions, t => Assert.True(t.Committed));
        }

        [Fact]
        public void DeletingAMissingOrFileTemplateChangesNoItem()
        {
            Module module = CreateModule();
            Assert.Equal(DocTemplateChanges.TemplateToUpdateNotFoundInDatabase, module.DocTemplate_Delete(1, 99));
            // The lookup of id 99 fails, and the single transaction opened for it is not
            // committed.
            Assert.False(transactions.Single().Committed);

            // The path is a plain file path rather than an item URI, so no item status is written.
            module.DocTemplate_Create(2, new DocTemplate { Name = "Form", TemplatePath = "forms/order.docx" });
            // Another tenant does not see the entry.
            Assert.Equal(DocTemplateChanges.TemplateToUpdateNotFoundInDatabase, module.DocTemplate_Delete(1, 1));
            // Tenant 2 owns id 1 and can delete it, and Statuses stays empty throughout.
            Assert.Equal(DocTemplateChanges.Deleted, module.DocTemplate_Delete(2, 1));
            Assert.Empty(store.Statuses);
        }
    }
}
