/*
 * Translates access rights between the repository's security model and the client-facing ItemRight
 * form, for the GUI's WCF calls. SecurityGetRights reads an item's assigned rights through
 * norneniaWcf.RepositoryGetSecurity and folds each entry's folder and document right sets into one
 * ItemAllowedRights flag value per user or group. SecuritySetRights runs the reverse direction and
 * hands the rebuilt sets to norneniaWcf.RepositorySetSecurity. The two mappings are not exact
 * mirrors, so a read followed by a write can change the stored sets. Any exception in either
 * method is rethrown as the fault built by BuildFaultException.
 */
using System;
using System.Collections.Generic;
using Nornenia.Unify.Common;
using log4net;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// WCF service providing support for client application GUI
    /// </summary>
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region WCF Query implementation - IUnifyWcf implementation

        /// <summary>
        /// WCF: Retrieve assigned rights
        /// </summary>
        public List<ItemRight> SecurityGetRights(string itemUri)
        {
            Extensions.MyInfo(log, "{cmethod} starting....", "SeccurityGetRights(itemUri)");
            Extensions.Debug(log, () => $"SecurityGetRights(itemUri='{itemUri}')");

            // Holds one ItemRight per repository entry, in the order the repository returns them;
            // an item with no assigned rights yields an empty list rather than null.
            var retval = new List<ItemRight>();
            try
            {
                // A null result or a null Rights, FolderRights or DocumentRights collection makes
                // the foreach loops below throw, and that exception ends up wrapped by the catch
                // block like any other.
                var rights = norneniaWcf.RepositoryGetSecurity(itemUri);
                foreach (var assignedRights in rights.Rights)
                {
                    // The user and group identifiers are copied unchanged; the flag value is built
                    // only by OR-ing below, so repeated enum values in a set have no further
                    // effect.
                    var right = new ItemRight
                    {
                        UserId = assignedRights.UserId,
                        GroupId = assignedRights.GroupId,
                    };
                    // Folder rights with no case here are skipped silently. Several pairs differ
                    // by name: ManageSettings becomes UpdateDelete, ChangeProperties becomes
                    // FilingDocument and SetDirectoryRights becomes ModifyRights.
                    // SecuritySetRights maps each pair back the other way.
                    foreach (var folderRight in assignedRights.FolderRights)
                    {
                        switch (folderRight)
                        {
                            case Security.FolderRights.BrowseDirectory:
                                right.Rights |= ItemAllowedRights.Browse;
                                break;
                            case Security.FolderRights.CreateDirectory:
                                right.Rights |= ItemAllowedRights.CreateFolder;
                                break;
                            case Security.FolderRights.DeleteDirectory:
                                right.Rights |= ItemAllowedRights.DeleteFolder;
                                break;
                            case Security.FolderRights.ModifyDirectoryName:
                                right.Rights |= ItemAllowedRights.Rename;
                                break;
                            case Security.FolderRights.SetDirectoryRights:
                                right.Rights |= ItemAllowedRights.ModifyRights;
                                break;
                            case Security.FolderRights.WriteToDirectory:
                                right.Rights |= ItemAllowedRights.Update;
                                break;
                            case Security.FolderRights.ReadFromDirectory:
                                right.Rights |= ItemAllowedRights.Read;
                                break;
                            case Security.FolderRights.SetInsertDocumentRights:
                                right.Rights |= ItemAllowedRights.SetInsertDocumentRights;
                                break;
                            case Security.FolderRights.ManageSettings:
                                right.Rights |= ItemAllowedRights.UpdateDelete;
                                break;
                            case Security.FolderRights.ChangeProperties:
                                right.Rights |= ItemAllowedRights.FilingDocument;
                                break;
                        }
                    }
                    // Only nine document rights are read back. SetProperties, SetCheckIn,
                    // DeleteDocument and ManageComments have no case, so they never appear in the
                    // result. Example: an entry with DocumentRights {ReadFromDocument,
                    // DeleteDocument} and FolderRights {BrowseDirectory} gives Rights = Browse |
                    // ReadDocument.
                    foreach (var documentRight in assignedRights.DocumentRights)
                    {
                        switch (documentRight)
                        {
                            case Security.DocumentRights.WriteToDocument:
                                right.Rights |= ItemAllowedRights.UpdateDocument;
                                break;
                            case Security.DocumentRights.ReadFromDocument:
                                right.Rights |= ItemAllowedRights.ReadDocument;
                                break;
                            case Security.DocumentRights.DeleteDocumentPart:
                                right.Rights |= ItemAllowedRights.DeleteDocumentPart;
                                break;
                            case Security.DocumentRights.CheckIn:
                                right.Rights |= ItemAllowedRights.CheckIn;
                                break;
                            case Security.DocumentRights.CheckOut:
                                right.Rights |= ItemAllowedRights.CheckOut;
                                break;
                            case Security.DocumentRights.Lock:
                                right.Rights |= ItemAllowedRights.Lock;
                                break;
                            case Security.DocumentRights.Unlock:
                                right.Rights |= ItemAllowedRights.Unlock;
                                break;
                            case Security.DocumentRights.SetDocumentRights:
                                right.Rights |= ItemAllowedRights.ModifyDocumentRights;
                                break;
                            case Security.DocumentRights.BrowseDocument:
                                right.Rights |= ItemAllowedRights.BrowseDocument;
                                break;
                        }
                    }
                    retval.Add(right);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a lookup failure in the repository call, reaches the
                // caller only as this fault, which carries the item URI in its message.
                throw BuildFaultException(ex, "Exception in security rights for " + itemUri.ToStringEx(), "SeccurityGetRights(itemUri)");
            }
            // Reached only on success, because the catch block always throws.
            Extensions.MyInfo(log, "{cmethod} finished.", "SeccurityGetRights(itemUri)");
            Extensions.Debug(log, () => $"SecurityGetRights(itemUri='{itemUri}') returns {retval.Count} rights");
            return retval;
        }

        /// <summary>
        /// WCF: Update rights
        /// </summary>
        public void SecuritySetRights(string itemUri, List<ItemRight> rights, bool removeChildrenRights)
        {
            Extensions.MyInfo(log, "{cmethod} starting....", "SecuritySetRights(itemUri)");
            Extensions.Debug(log, () => $"SecuritySetRights(itemUri='{itemUri}', removeChildrenRights={removeChildrenRights})");

            try
            {
                // Built completely before the single repository call, so an exception while
                // converting an entry means nothing is sent for any entry.
                var newRights = new List<Security.AssignedRights>();
                // A null rights list throws in this foreach and is wrapped by the catch like any
                // other error. An empty list still reaches RepositorySetSecurity with no entries.
                foreach (var right in rights)
                {
                    // Both sets start empty for each entry. An entry whose Rights has none of the
                    // tested flags is still sent, with empty folder and document sets.
                    var newRight = new Security.AssignedRights
                    {
                        UserId = right.UserId,
                        GroupId = right.GroupId,
                        FolderRights = new HashSet<Security.FolderRights>(),
                        DocumentRights = new HashSet<Security.DocumentRights>()
                    };
                    // HasFlag is true only when every bit of its argument is set in Rights. If an
                    // ItemAllowedRights member combines several bits, it therefore maps only when
                    // all of them are present.
                    if (right.Rights.HasFlag(ItemAllowedRights.CheckIn))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.CheckIn);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.UpdateDocument))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.WriteToDocument);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.BrowseDocument))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.BrowseDocument);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.Lock))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.Lock);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.ReadDocument))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.ReadFromDocument);
                    }
                    // DeleteDocumentPart is the one flag that expands into several repository
                    // rights. Example: Rights = Browse | DeleteDocumentPart produces FolderRights
                    // {BrowseDirectory} and DocumentRights {DeleteDocumentPart, SetProperties,
                    // SetCheckIn, DeleteDocument, ManageComments}. Reading that entry back gives
                    // only Browse | DeleteDocumentPart, since the four extra rights have no
                    // mapping in SecurityGetRights.
                    if (right.Rights.HasFlag(ItemAllowedRights.DeleteDocumentPart))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.DeleteDocumentPart);
                        newRight.DocumentRights.Add(Security.DocumentRights.SetProperties);
                        newRight.DocumentRights.Add(Security.DocumentRights.SetCheckIn);
                        newRight.DocumentRights.Add(Security.DocumentRights.DeleteDocument);
                        newRight.DocumentRights.Add(Security.DocumentRights.ManageComments);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.ModifyDocumentRights))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.SetDocumentRights);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.Unlock))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.Unlock);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.CheckOut))
                    {
                        newRight.DocumentRights.Add(Security.DocumentRights.CheckOut);
                    }
                    // UpdateDelete maps to the folder right ManageSettings, the reverse of the
                    // ManageSettings case when rights are read.
                    if (right.Rights.HasFlag(ItemAllowedRights.UpdateDelete))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.ManageSettings);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.Browse))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.BrowseDirectory);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.CreateFolder))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.CreateDirectory);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.Update))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.WriteToDirectory);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.Read))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.ReadFromDirectory);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.Rename))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.ModifyDirectoryName);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.SetInsertDocumentRights))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.SetInsertDocumentRights);
                    }
                    // FilingDocument maps to ChangeProperties, mirroring the read mapping.
                    if (right.Rights.HasFlag(ItemAllowedRights.FilingDocument))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.ChangeProperties);
                    }
                    if (right.Rights.HasFlag(ItemAllowedRights.DeleteFolder))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.DeleteDirectory);
                    }
                    // ModifyRights maps to SetDirectoryRights, mirroring the read mapping.
                    if (right.Rights.HasFlag(ItemAllowedRights.ModifyRights))
                    {
                        newRight.FolderRights.Add(Security.FolderRights.SetDirectoryRights);
                    }
                    // Entries keep the caller's order, one repository entry per ItemRight. Because
                    // these are HashSets, a flag mapped twice within one entry appears once.
                    newRights.Add(newRight);
                }

                // removeChildrenRights is passed through unchanged; this method does not handle
                // child items itself.
                norneniaWcf.RepositorySetSecurity(itemUri, newRights, removeChildrenRights);
            }
            catch (Exception ex)
            {
                // As in SecurityGetRights, failures from the conversion or from the repository
                // call reach the caller only as this fault.
                throw BuildFaultException(ex, "Exception in security rights for " + itemUri.ToStringEx(), "SecuritySetRights(itemUri)");
            }
            // Logged only when RepositorySetSecurity returned without throwing.
            Extensions.MyInfo(log, "{cmethod} finished.", "SecuritySetRights(itemUri)");
        }


        #endregion
    }
}
