/*
 * Provides service operations that add or remove a case entry on documents and folders, and that
 * logically delete documents. The two case operations check their arguments and then call
 * UpdateCaseIds, where a null case name means removal. UpdateCaseIds works in phases: it loads and
 * checks every item's format, gets the current user once, and then checks rights and reads, edits
 * and writes back each item in turn. The case list is stored in one field as "id,name" pairs
 * joined by semicolons. Because writes happen inside the last loop, a rights or write failure
 * leaves earlier items already changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.Security; using DocumentRights = Nornenia.Security.DocumentRights;
using Nornenia.WCF;
using Nornenia.Unify.Common;
using System.Runtime.Caching;
using log4net;
namespace Nornenia.Unify.WCF
{
   public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
   {
      /// <summary>
      /// Angibt, ob die angegebenen Dokumente Mitglied einer Fallakte sein sollen
      /// </summary>
      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      public void Workflow_AddCaseId(List<string> itemUris, int caseId, string caseName)
      {
         Nornenia.Unify.Common.Extensions.MyInfo(log, NorneniaUnifyName, "");
         Nornenia.Unify.Common.Extensions.Debug(log, () => "IN: Count=" + Nornenia.Unify.Common.Extensions.ToStringEx(itemUris) + "; " + Nornenia.Unify.Common.Extensions.ToStringEx(new { caseId, caseName }) + "; ");
         try
         {
            // Requires a non-empty list with no null or empty entries, a non-zero caseId and a
            // non-empty caseName; for example, caseId 0 or caseName "" both lead to the "Invalid
            // argument." fault.
            if (itemUris == null || itemUris.Count == 0 || !(caseId != 0 && !string.IsNullOrEmpty(caseName)) || itemUris.Any(u => string.IsNullOrEmpty(u)))
            {
               throw inPointFault.CreateFault(inPointStatus.Faulted2, "Invalid argument.", "");
            }

            // The semicolon separates entries in the stored list, so a name containing one would
            // be split into an extra entry the next time the field is parsed. A comma is harmless,
            // because parsing splits only at the first comma.
            if (caseName.Contains(';'))
            {
               throw inPointFault.CreateFault(inPointStatus.Faulted2, "The argument caseName must not contain semicolon", "");
            }

            // A non-null caseName makes UpdateCaseIds add the entry, or replace the name if the id
            // is already present.
            UpdateCaseIds(itemUris, caseId, caseName);
         }
         catch (FaultException<inPointFault> fe)
         {
            // Faults that already carry a status are logged and rethrown unchanged. This includes
            // every fault raised inside UpdateCaseIds, so the general handler below does not wrap
            // them a second time.
            Nornenia.Unify.Common.Extensions.Exception(log, fe);
            throw;
         }
         catch (Exception ex)
         {
            // Any other exception, such as a FormatException from a non-numeric primary key in
            // UpdateCaseIds, is wrapped together with the call's arguments for context.
            throw BuildFaultException(ex, string.Format("Mit caseId='{0}', caseName='{1}' und itemUris='{2}'", caseId, caseName.ToStringEx(), itemUris.ToStringEx()), "");
         }
      }

      /// <summary>
      /// Entfernt die angegebenen Dokumente aus der Fallakte
      /// </summary>
      /// <param name="itemUris">Eine Liste von ItemUris der Dokumente</param>
      /// <param name="caseId">Die Id der Fallakte</param>
      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      public void Workflow_ClearCaseId(List<string> itemUris, int caseId)
      {
         Nornenia.Unify.Common.Extensions.MyInfo(log, NorneniaUnifyName, "");
         Nornenia.Unify.Common.Extensions.Debug(log, () => "IN: Count=" + Nornenia.Unify.Common.Extensions.ToStringEx(itemUris) + "; caseId=" + caseId + "; ");
         try
         {
            // caseId is not checked here. Clearing an id that is not in the list leaves the
            // entries unchanged, but the item is still written back with new modification data.
            if (itemUris == null || itemUris.Count == 0 || itemUris.Any(u => string.IsNullOrEmpty(u)))
            {
               throw inPointFault.CreateFault(inPointStatus.Faulted2, "Invalid argument.", "");
            }

            // Passing null as the name selects the removal branch in UpdateCaseIds.
            UpdateCaseIds(itemUris, caseId, null);
         }
         catch (FaultException<inPointFault> fe)
         {
            Nornenia.Unify.Common.Extensions.Exception(log, fe);
            throw;
         }
         catch (Exception ex)
         {
            throw BuildFaultException(ex, string.Format("Mit caseId='{0}' und itemUris='{1}'", caseId, Nornenia.Unify.Common.Extensions.ToStringEx(itemUris)), "");
         }
      }

      /// <summary>
      /// Every item is checked for existence and format before the user is resolved or anything is
      /// written. Only the rights checks and the writes happen per item in the final loop.
      /// </summary>
      private void UpdateCaseIds(List<string> itemUris, int caseId, string caseName = null)
      {
         // Each string is parsed into an ItemURI. Its ShortItemUrl is used as the key for caching
         // formats, and its ShortUrl is used for rights checks and writes.
         List<Nornenia.API.ItemURI> uris = itemUris.Select(u => new ItemURI(u)).ToList();
         
         Dictionary<string, Nornenia.Unify.Common.ElementFormat> formats = new Dictionary<string, Nornenia.Unify.Common.ElementFormat>();
         
         // Beschaffung der Datenobjekte und Prüfung auf deren Existens
         foreach (var uri in uris)
         {
            string shortItemUrl = uri.ShortItemUrl;
            // Items that share a ShortItemUrl trigger only one site-type check and one format
            // lookup.
            if (!formats.ContainsKey(shortItemUrl))
            {
               HierarchySiteType siteType = Extensions.GetSiteTypeById(norneniaWcf, uri.HierarchyID);
               // Only document and folder site types are accepted; any other type ends the whole
               // call with Faulted201.
               if (siteType != HierarchySiteType.Document && siteType != HierarchySiteType.Folder)
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted201, $"Der Rechtetyp='{siteType.ToStringEx()}' ist falsch für das Datenmodell-Objekt.", "");
               }

               // Convert.ToInt32 throws FormatException for a non-numeric key. That exception is
               // not an inPointFault, so the public caller wraps it through BuildFaultException.
               int hierarchyId = Convert.ToInt32(uri.FirstPrimaryKeyAsString);
               var format = GetElementFormatForFolder(uri.HierarchyID, hierarchyId);
               if (format == null)
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted107, $"Die '{siteType.ToStringEx()}' mit Id='{hierarchyId}' konnte nicht gelesen werden.", "");
               }

               formats[shortItemUrl] = format;
            }
         }
         
         // Prüfung: Format enthält das Feld der Fallakte
         foreach (var uri in uris)
         {
            ElementFormat format = null;
            // This always succeeds, because the first loop either stored a format for every
            // ShortItemUrl or threw.
            if (formats.TryGetValue(uri.ShortItemUrl, out format))
            {
               // HasEid marks a document, whose field is looked up in DocumentFieldViewSettings.
               // Without it the item is a folder, checked against ElementFieldViewSettings. The
               // same split chooses the branch in the write loop.
               if (uri.HasEid)
               {
                  if (format.DocumentFieldViewSettings.FirstOrDefault(d => d.NorneniaFieldID == inPointFields.FIELD_CaseID) == null)
                  {
                     throw inPointFault.CreateFault(inPointStatus.Faulted100, $"Das Dokument-Format Id='{format.Id}' mit Caption='{format.Caption.ToStringEx()}' enthält nicht das Feld '{inPointFields.FIELD_CaseID}'. Die Operation wird für das Dokument '{uri.ToStringEx()}' abgebrochen.", "");
                  }
               }
               else
               {
                  if (format.ElementFieldViewSettings.FirstOrDefault(d => d.NorneniaFieldID == inPointFields.FIELD_CaseID) == null)
                  {
                     throw inPointFault.CreateFault(inPointStatus.Faulted100, $"Das Ordner-Format Id='{format.Id}' mit Caption='{format.Caption.ToStringEx()}' enthält nicht das Feld '{inPointFields.FIELD_CaseID}'. Die Operation wird für das Ordner '{uri.ToStringEx()}' abgebrochen.", "");
                  }
               }
            }
         }
         
         // Ermittlung des Benutzers, der die Daten modifiziert.
         var modUser = GetCurrentUserInfo();
         // The user is resolved once and stamped on every item that is modified.
         if (modUser == null)
         {
            throw inPointFault.CreateFault(inPointStatus.Faulted106, inPointResources.NoUserContext, "");
         }
         
         // Prüfung: Rechte reichen für die Änderung aus
         foreach (var uri in uris)
         {
            string shortUrl = uri.ShortUrl;
            if (uri.HasEid)
            {
               // Both Update|Modify and ChangeFields must be granted; either refusal throws
               // Faulted200.
               if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.Update | DocumentRights.Modify, shortUrl, null))
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted200, $"Der Benutzer hat nicht die notwendigen Rechte um das Dokument '{shortUrl.ToStringEx()}' zu ändern.", "");
               }

               if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.ChangeFields, shortUrl, new List<NameValue>()))
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted200, $"Der Benutzer hat nicht die notwendigen Rechte um die Felder des Dokuments '{shortUrl.ToStringEx()}' zu ändern.", "");
               }

               var document = GetDocumentInternal(shortUrl, true, null, null);
               if (document == null)
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted102, $"Die angegebene ItemUri='{shortUrl.ToStringEx()}' des Dokuments existiert nicht.", "");
               }

               // This cannot be null, because the format check earlier made sure the case field
               // exists in this format.
               var settings = formats[uri.ShortItemUrl].DocumentFieldViewSettings.FirstOrDefault(d => d.NorneniaFieldID == inPointFields.FIELD_CaseID);

               object o = document[settings.Field];
               Dictionary<int, string> caseIds = new Dictionary<int, string>();
               // A value that is not a string, or an empty one, is treated as an empty case list.
               string value = o as string;
               if (!string.IsNullOrEmpty(value))
               {
                  foreach (string v in value.Split(';'))
                  {
                     // Example: "12,Alpha;7,Beta" parses to {12:"Alpha", 7:"Beta"}. If an id
                     // repeats, the later entry wins. An entry without a comma gives idx -1, and
                     // Substring then throws.
                     int idx = v.IndexOf(',');
                     string id = v.Substring(0, idx);
                     string name = v.Substring(idx + 1);
                     caseIds[Convert.ToInt32(id)] = name;
                  }
               }

               // Example: with {12:"Alpha", 7:"Beta"}, removing 7 leaves only 12, while adding 7
               // with "Gamma" replaces Beta with Gamma.
               if (caseName == null)
               {
                  caseIds.Remove(caseId);
               }
               else
               {
                  caseIds[caseId] = caseName;
               }

               // An empty dictionary is stored as an empty string.
               document[settings.Field] = string.Join(";", caseIds.Select(ci => ci.Key + "," + ci.Value));

               // The local time is used for the modification stamp.
               document.ModifiedDate = DateTime.Now;
               document.ModifiedId = modUser.Id;
               document.ModifiedName = modUser.DisplayName;

               try
               {
                  // The document is fetched again in raw mode, the edited field and modification
                  // data are applied to it, and the result is saved.
                  NorneniaDocument norneniaDocument = norneniaWcf.DocumentRetrieve(shortUrl, string.Empty, true, new RetrieveOptions { RawMode = true });

                  norneniaDocument.ChangeNorneniaDocument(document);
                  norneniaWcf.DocumentModify(shortUrl, norneniaDocument, new ArchiveOptions {RawMode = true});
               }
               catch (UnauthorizedAccessException ex)
               {
                  Nornenia.Unify.Common.Extensions.Exception(log, ex);
                  // Access denial while saving is reported with the same status as a failed rights
                  // check; any other save error becomes Faulted402.
                  throw inPointFault.CreateFault(inPointStatus.Faulted200, ex.Message, "");
               }
               catch (Exception ex)
               {
                  Nornenia.Unify.Common.Extensions.Exception(log, ex);
                  throw inPointFault.CreateFault(inPointStatus.Faulted402, ex.Message, "");
               }
            }
            else
            {
               if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.Update | FolderRights.Modify, shortUrl, null))
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted200, $"Der Benutzer hat nicht die notwendigen Rechte um den Ordner '{shortUrl.ToStringEx()}' zu ändern.", "");
               }

               if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.ChangeFields, shortUrl, new List<NameValue>()))
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted200, $"Der Benutzer hat nicht die notwendigen Rechte um die Felder des Ordners '{shortUrl.ToStringEx()}' zu ändern.", "");
               }

               // Folders are read as hierarchy elements and are saved as a list of name-value
               // pairs rather than as a document.
               var hierarchyItem = GetHierarchyElement(shortUrl);
               if (hierarchyItem == null)
               {
                  throw inPointFault.CreateFault(inPointStatus.Faulted101, $"Die angegebene ItemUri='{shortUrl.ToStringEx()}' des Ordners existiert nicht.", "");
               }

               var settings = formats[uri.ShortItemUrl].ElementFieldViewSettings.FirstOrDefault(d => d.NorneniaFieldID == inPointFields.FIELD_CaseID);
               
               object o = hierarchyItem[settings.Field];
               Dictionary<int, string> caseIds = new Dictionary<int, string>();
               string value = o as string;
               if (!string.IsNullOrEmpty(value))
               {
                  foreach (string v in value.Split(';'))
                  {
                     int idx = v.IndexOf(',');
                     string id = v.Substring(0, idx);
                     string name = v.Substring(idx + 1);
                     // The folder list is parsed in the same way as the document list above: ids
                     // are unique, the last duplicate wins, and an entry without a comma throws.
                     caseIds[Convert.ToInt32(id)] = name;
                  }
               }

               if (caseName == null)
               {
                  caseIds.Remove(caseId);
               }
               else
               {
                  caseIds[caseId] = caseName;
               }

               hierarchyItem[settings.Field] = string.Join(";", caseIds.Select(ci => ci.Key + "," + ci.Value));

               hierarchyItem.ModifiedDate = DateTime.Now;
               hierarchyItem.ModifiedId = modUser.Id;
               hierarchyItem.ModifiedName = modUser.DisplayName;

               var nameValues = hierarchyItem.ToNameValueList();

               try
               {
                  string newShortItemUrl = norneniaWcf.RepositoryModifyItem(shortUrl, nameValues);
               }
               catch (Exception ex)
               {
                  Nornenia.Unify.Common.Extensions.Exception(log, ex);
                  // Folder save failures use Faulted401, which keeps them separate from document
                  // save failures (Faulted402).
                  throw inPointFault.CreateFault(inPointStatus.Faulted401, ex.Message, "");
               }
            }
         }
         
         Nornenia.Unify.Common.Extensions.MyInfo(log, NorneniaUnifyName, "");
      }

      /// <summary>
      /// Löschen der angegebenen Dokumente
      /// </summary>
      /// <param name="itemUris">Eine Liste von ItemUris der zu löschenden Dokumente</param>
      [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
      public void Workflow_DeleteDocuments(List<string> itemUris)
      {
         Nornenia.Unify.Common.Extensions.MyInfo(log, NorneniaUnifyName, "");
         Nornenia.Unify.Common.Extensions.Debug(log, () => "IN: Count=" + Nornenia.Unify.Common.Extensions.ToStringEx(itemUris) + "; ");
         // A null or empty list is a silent no-op, unlike the case operations, which fault on it.
         if (itemUris != null)
         {
            if (itemUris.Count > 0)
            {
               try
               {
                  // The raw strings are handed over in a single call, without being parsed into
                  // ItemURI or checked one by one here.
                  norneniaWcf.DocumentDeleteLogical(itemUris);
               }
               catch (Exception ex)
               {
                  // Every failure, including an inPointFault from the call, is wrapped together
                  // with the full list of item strings.
                  throw BuildFaultException(ex, "Bei der Löschung trat eine Ausnahme auf. Liste der Dokumente: " + Nornenia.Unify.Common.Extensions.ToStringEx(itemUris), "");
               }
            }
         }
         Nornenia.Unify.Common.Extensions.MyInfo(log, NorneniaUnifyName, "");
      }
   }
}
